/*
 * Only the base option behaviour runs when this is switched.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugDisableWaterHexes : DebugOption
    {
        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);
        }
    }
}
