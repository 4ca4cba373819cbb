/*
 * Tied to one quality level from 0 to 2. It reads as on when the quality manager is at that level,
 * and switching it on applies that level. Switching off does nothing.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugQualityOption : DebugOption
    {
        [SerializeField]
        [Range(0, 2)]
        private int qualityLevel = 2;

        protected override void Load()
        {
            this.IsOn = Singleton<QualityManager>.Instance.Level == this.qualityLevel;
        }

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            if (this.IsOn)
            {
                Singleton<QualityManager>.Instance.SetQualityLevel(this.qualityLevel);
            }
        }
    }
}
