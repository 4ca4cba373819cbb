/*
 * Relays the debug manager's enable-debug-menu flag to an inspector event. It fires once with the
 * current value when enabled, then again on every change until disabled.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugMenu : MonoBehaviour
    {
        [SerializeField]
        private UnityEventBool onEnableDebugMenuChanged = new UnityEventBool();

        private void OnEnable()
        {
            // Pushes the current value before subscribing, so listeners start in sync without
            // waiting for a change.
            this.OnEnableDebugMenuChanged(Singleton<DebugManager>.Instance.EnableDebugMenu);
            Singleton<DebugManager>.Instance.EnableDebugMenuChanged += this.OnEnableDebugMenuChanged;
        }

        private void OnDisable()
        {
            Singleton<DebugManager>.Instance.EnableDebugMenuChanged -= this.OnEnableDebugMenuChanged;
        }

        private void OnEnableDebugMenuChanged(bool enable)
        {
            this.onEnableDebugMenuChanged.Invoke(enable);
        }
    }
}
