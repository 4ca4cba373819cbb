/*
 * While on, rendering moves to a freshly spawned free camera. When switched off, rendering returns
 * to the camera that was main when the toggle turned on.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugFreeCamera : DebugOption
    {
        [SerializeField]
        private Camera freeCameraPrefab;

        private Camera main;
        private Camera freeCamera;

        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            if (this.IsOn)
            {
                // Remembers the main camera even when no prefab is set, so switching off still
                // calls SetupCurrent on it.
                this.main = Camera.main;

                if (this.freeCameraPrefab != null)
                {
                    this.freeCamera = Instantiate(this.freeCameraPrefab);
                    Camera.SetupCurrent(this.freeCamera);
                }
            }
            else
            {
                if (this.main != null)
                {
                    Camera.SetupCurrent(this.main);
                    this.main = null;
                }

                // The spawned camera object is destroyed on off, so each on creates a new instance
                // from the prefab.
                if (this.freeCamera != null)
                {
                    Destroy(this.freeCamera.gameObject);
                    this.freeCamera = null;
                }
            }
        }
    }
}
