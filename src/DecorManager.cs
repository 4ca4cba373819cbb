/*
 * Spawns the location decor for the current match from an asset bundle. Start waits for
 * GameplayManager's level config and reads the bundle name and location id from its challenge
 * location, or polls GetCurrentChallenge when that chain is incomplete. It then asks BundleManager
 * to load the object, and _OnLoaded instantiates it under m_worldParent. IsLoaded becomes true
 * once loading ends, whether or not a prefab arrived.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common.Config;
using Services.GameSparks;

public class DecorManager : MonoBehaviour
{

    #region Properties

    [SerializeField] private Transform m_worldParent;
    
    #endregion

    #region Properties

    public bool IsLoaded { get; private set; }

    #endregion

    #region Unity API

    void Awake () {
        IsLoaded = false;
    }

    IEnumerator Start()
    {
        var bundleManager = Singleton<BundleManager>.Instance;
        if (bundleManager == null) {
            Debug.LogError ("Bundle manager not found".ColorTo("d8150a"), this);
            // Marks loading finished even on this failure, so IsLoaded still ends up true.
            IsLoaded = true;
            yield break;
        }

        yield return new WaitUntil (() => {

            var gpManager = Singleton<GameplayManager>.Instance;
            return gpManager != null && gpManager.LevelConfigLoaded;
        });

        var gameConfig = Singleton<GameplayManager>.Instance.LevelConfig;
        var challengeConfig = gameConfig != null ? gameConfig.Challenge : null;
        var locationConfig = challengeConfig != null ? challengeConfig.Location : null;

        string assetBundleName;
        string locationId;

        if (locationConfig != null) {
            assetBundleName = locationConfig.AssetBundleName;
            locationId      = locationConfig.Id;
        } else {
            // If the config isn't completely initialized we retrieve the challenge from the gameplay manager
            // because at the start of a match the gameplay manager can have the previous level config instance
            // which does not contain wind challenge.
            GameplayManager gameplayManager = null;
            // WaitUntil re-evaluates these lambdas every frame; the captured locals carry the
            // found manager and challenge out of them.
            yield return new WaitUntil (() => {

                gameplayManager = Singleton<GameplayManager>.Instance;
                return gameplayManager != null;
            });

            Challenge? challengeNullable = null;
            yield return new WaitUntil (() => {

                challengeNullable= gameplayManager.GetCurrentChallenge ();
                return challengeNullable.HasValue;
            });

            var challenge  = challengeNullable.Value;
            assetBundleName = challenge.location.AssetBundleName;
            locationId      = challenge.location._id;
        }

        yield return bundleManager.LoadGameObjectAsync (assetBundleName, locationId, _OnLoaded, true);
    }

    #endregion

    #region Methods

    void _OnLoaded(GameObject prefab)
    {
        // Placed at the origin with identity rotation under m_worldParent; a null prefab is
        // skipped, but IsLoaded is still set.
        if (prefab != null)
            Instantiate (prefab, Vector3.zero, Quaternion.identity, m_worldParent);

        IsLoaded = true;
    }

    #endregion
}
