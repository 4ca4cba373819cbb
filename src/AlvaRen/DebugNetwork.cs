/*
 * When called, toggles Photon stats on the network manager, doing nothing if no network manager
 * exists.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugNetwork : MonoBehaviour
    {
        public void OnDebugNetworkToggle()
        {
            if (Singleton<NetworkManager>.Instance != null)
            {
                Singleton<NetworkManager>.Instance.TogglePhotonStats();
            }
        }
    }
}
