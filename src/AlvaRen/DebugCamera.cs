/*
 * Forwards each post-render callback to the debug manager, and disables itself at start if no
 * debug manager exists.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugCamera : CameraHelper
    {
        private void Start()
        {
            if (Singleton<DebugManager>.Instance == null)
            {
                this.enabled = false;
                return;
            }
        }

        private void OnPostRender()
        {
            Singleton<DebugManager>.Instance.OnPostRenderDebug();
        }
    }
}
