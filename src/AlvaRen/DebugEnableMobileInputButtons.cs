/*
 * Ties a debug toggle to the on-screen input component. The toggle reads that component's active
 * state as its own value and writes the value back on each switch.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugEnableMobileInputButtons : DebugOption
    {
        private OnScreenInput input;

        /// <summary>
        /// The input lookup is cached after it is first found. If none exists, IsOn keeps its
        /// previous value.
        /// </summary>
        protected override void Load()
        {
            if (this.input == null)
            {
                this.input = GameObject.FindObjectOfType<OnScreenInput>();
            }

            if (this.input)
            {
                this.IsOn = this.input.InputsActive;
            }
        }

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            if (this.input)
            {
                this.input.InputsActive = on;
            }
        }
    }
}
