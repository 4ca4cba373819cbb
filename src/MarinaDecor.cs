/*
 * Replaces the marina's default decor with a prefab chosen by the player's last location. The
 * prefab is loaded asynchronously from that location's asset bundle and parented under this
 * object.
 */
using System.Collections;
using UnityEngine;
using Services.GameSparks;

public class MarinaDecor : Singleton<MarinaDecor>
{
	[SerializeField] private GameObject defaultDecor; 
	[SerializeField] private GameObject customDecor;
	ResponseGetListChallenges.Location marinaLocation;

	IEnumerator Start()
	{
        // Nothing loads and the default decor stays when either manager is missing or no last
        // location is recorded.
        if (Singleton<PlayerManager>.Instance != null && Singleton<BundleManager>.Instance != null && Singleton<PlayerManager>.Instance.LastLocation.HasValue)
        {
            BundleManager bundleManager = Singleton<BundleManager>.Instance;
            // Stored before the load starts because OnDecorLoaded names the new instance after it.
            marinaLocation = Singleton<PlayerManager>.Instance.LastLocation.Value;
            yield return bundleManager.LoadGameObjectAsync(marinaLocation.AssetBundleName, marinaLocation._id, OnDecorLoaded, true);
        }
    }

    void OnDecorLoaded(GameObject prefab)
    {
        if (prefab != null)
        {
            if (defaultDecor)
            {
                defaultDecor.SetActive(false);
            }
			customDecor = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
			customDecor.name = marinaLocation.name;
			if (customDecor.GetComponent<DecorPlacement>())
			{
				customDecor.GetComponent<DecorPlacement>().SetForMarina();
			}
		}
	}
}
