/*
 * Reads as on when the debug manager's LOD mode equals this option's mode, and switching it on
 * sets that mode. Switching off leaves the mode unchanged.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugLod : DebugOption
    {
        [SerializeField]
        private BoatLodMode boatLodMode;

        protected override void Load()
        {
            this.IsOn = Singleton<DebugManager>.Instance.LodMode == this.boatLodMode;
        }

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            if (this.IsOn)
            {
                Singleton<DebugManager>.Instance.SetupLodMode(this.boatLodMode);
            }
        }
    }
}
