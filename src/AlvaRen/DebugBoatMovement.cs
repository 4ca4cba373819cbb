/*
 * Moves a debug boat along its own right axis at a speed shaped by a looping animation curve.
 * Every frame it also feeds a fixed true wind direction to a wind-rotation component.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugBoatMovement : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve speedCurve;

        [SerializeField]
        private Transform markerTransform;

        [Range(-180.0f, 180.0f)]
        [SerializeField]
        private float trueWindDirection;

        [SerializeField]
        private RotateOnWindUpdate rotateOnWindTransform;
        
        [SerializeField]
        private GameObject boat;

        [SerializeField]
        private float boatSpeed = 5.0f;

        [SerializeField]
        private float animationLength = 5.0f;

        private Transform cameraTransform;
        private Transform boatTransform;
        /// <summary>
        /// Keeps the inspector speed as the curve's multiplier, because boatSpeed is overwritten
        /// each frame while a curve is set.
        /// </summary>
        private float originalBoatSpeed;

        private void Start()
        {
            this.boatTransform = this.boat.transform;
            this.originalBoatSpeed = this.boatSpeed;
        }

        private void Update()
        {
            if (this.speedCurve != null)
            {
                // Time.time wraps every animationLength seconds into the 0–1 range. With a length
                // of 5 at time 12, the curve is sampled at 0.4.
                this.boatSpeed = this.speedCurve.Evaluate((Time.time % this.animationLength) / this.animationLength) * this.originalBoatSpeed;
            }

            if (this.boatSpeed != 0.0f)
            {
                // Moves in world space along the boat's current right vector, scaled by frame time
                // so that speed is in units per second.
                this.boatTransform.Translate(this.boatTransform.right * Time.deltaTime * this.boatSpeed, Space.World);
            }

            if (this.rotateOnWindTransform)
            {
                this.rotateOnWindTransform.OnWindUpdate(0.0f, true, this.trueWindDirection);
            }
        }
    }
}
