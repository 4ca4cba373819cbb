/*
 * Switches a boat between its LOD group and one of three fixed geometry objects whenever the debug
 * manager reports a new LOD mode. It subscribes on Start and unsubscribes on destroy, in both
 * cases only if the debug manager exists.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugBoat : MonoBehaviour
    {
        [SerializeField]
        private LODGroup lodGroup;

        [SerializeField]
        private GameObject geometry1k;

        [SerializeField]
        private GameObject geometry2k;

        [SerializeField]
        private GameObject geometry4k;

        private void Start()
        {
            if (Singleton<DebugManager>.Instance != null)
            {
                // Nothing is applied here, so the boat keeps its scene setup until the first
                // LodModeChanged event.
                Singleton<DebugManager>.Instance.LodModeChanged += this.OnLodModeChanged;
            }
        }

        private void OnDestroy()
        {
            if (Singleton<DebugManager>.Instance != null)
            {
                Singleton<DebugManager>.Instance.LodModeChanged -= this.OnLodModeChanged;
            }
        }

        /// <summary>
        /// All four flags start false, so a mode the switch does not match disables the LOD group
        /// and hides every geometry object. Lod, Lod1k, Lod2k and Lod4k each turn on exactly one of
        /// the four targets.
        /// </summary>
        private void OnLodModeChanged()
        {
            bool lodActive = false;
            bool lod1k = false;
            bool lod2k = false;
            bool lod4k = false;

            switch (Singleton<DebugManager>.Instance.LodMode)
            {
                case BoatLodMode.Lod:
                    lodActive = true;
                    break;

                case BoatLodMode.Lod1k:
                    lod1k = true;
                    break;

                case BoatLodMode.Lod2k:
                    lod2k = true;
                    break;

                case BoatLodMode.Lod4k:
                    lod4k = true;
                    break;
            }

            // Each target is checked with Unity's implicit bool, so an unassigned or destroyed
            // reference is skipped without affecting the others.
            if (this.lodGroup)
            {
                this.lodGroup.enabled = lodActive;
            }

            if (this.geometry1k)
            {
                this.geometry1k.SetActive(lod1k);
            }

            if (this.geometry2k)
            {
                this.geometry2k.SetActive(lod2k);
            }

            if (this.geometry4k)
            {
                this.geometry4k.SetActive(lod4k);
            }
        }
    }
}
