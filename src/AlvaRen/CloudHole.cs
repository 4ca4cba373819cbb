/*
 * Each late update, the cloud moves up and down with the main camera once the camera is above a
 * set height. Its mask texture scrolls so the mask follows the camera's horizontal position over
 * the course. While the camera is above that height, the camera-to-cloud gap is captured once and
 * then held. When the camera drops back, the cloud returns to its starting height. The mask is
 * cleared when the camera pitch falls below a threshold and restored when the pitch rises again.
 * Mask work only runs while the gameplay manager has a level config with a course.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class CloudHole : MonoBehaviour
    {
        [SerializeField]
        private float FollowFromHeight = 10.0f;

        [SerializeField]
        private float MaskHideAngleThresholdInDegrees = 20.0f;

        [SerializeField]
        private MeshRenderer MeshRenderer;

        [SerializeField]
        private Transform MainCameraTransform;

        [SerializeField]
        private Texture MaskTexture;

        [SerializeField]
        private Transform ContainerTransform;

        [SerializeField]
        private Vector2 MaskOffset = new Vector2(0.0f, 10.0f);

        /// <summary>
        /// Records whether _Mask is currently cleared, so the texture is set or cleared only when
        /// the state changes rather than every frame.
        /// </summary>
        private bool m_isMaskHidden;

        private Transform cloudTransform;
        /// <summary>
        /// Null while the camera is at or below FollowFromHeight. It is set on the first frame
        /// above that height to the camera-to-cloud height gap.
        /// </summary>
        private float? camOffset = null;
        private float originalHeight;

        private void Start()
        {
            this.cloudTransform = transform;
            // Starting height the cloud returns to whenever the camera is at or below
            // FollowFromHeight.
            this.originalHeight = this.cloudTransform.position.y;

            GameObject mainCameraGO = GameObject.FindGameObjectWithTag("MainCamera");
            if (mainCameraGO != null)
            {
                this.MainCameraTransform = mainCameraGO.transform;
            }
        }

        private void LateUpdate()
        {
            if (this.MainCameraTransform.position.y > this.FollowFromHeight)
            {
                if (this.camOffset == null)
                {
                    // Captured only once per climb, so the cloud keeps the same distance below the
                    // camera. For example, a camera at 12 and a cloud at 2 keeps the cloud 10
                    // units below.
                    this.camOffset = this.MainCameraTransform.position.y - this.cloudTransform.position.y;
                }

                this.cloudTransform.position = new Vector3(
                  this.cloudTransform.position.x,
                  this.MainCameraTransform.position.y - this.camOffset.Value,
                  this.cloudTransform.position.z);
            }
            else
            {
                this.cloudTransform.position = new Vector3(
                  this.cloudTransform.position.x,
                  this.originalHeight,
                  this.cloudTransform.position.z);

                // Cleared so that the next climb above FollowFromHeight captures a fresh gap.
                this.camOffset = null;
            }

            GameplayManager gameplayManager = Singleton<GameplayManager>.Instance;

            if (gameplayManager == null ||
                gameplayManager.LevelConfig == null ||
                gameplayManager.LevelConfig.Course == null)
            {
                return;
            }

            float courseSize = gameplayManager.LevelConfig.Course.Size;

            // eulerAngles.x lies in 0–360, so a pitch of -5 reads as 355 and does not count as
            // below the threshold.
            Vector3 rotation = this.MainCameraTransform.localRotation.eulerAngles;
            if (rotation.x < this.MaskHideAngleThresholdInDegrees)
            {
                if (this.m_isMaskHidden)
                {
                    return;
                }

                this.MeshRenderer.material.SetTexture("_Mask", null);

                this.m_isMaskHidden = true;

                return;
            }

            if (this.m_isMaskHidden)
            {
                this.MeshRenderer.material.SetTexture("_Mask", MaskTexture);
                this.m_isMaskHidden = false;
            }

            // Width and depth are localScale times 10. With scale 20 and a course size of 100,
            // offsetXInPercents is (100 - 50) / 200 = 0.25.
            float width = this.transform.localScale.x * 10.0f;
            float height = this.transform.localScale.z * 10.0f;

            float widthHalf = width * 0.5f;
            float heightHalf = height * 0.5f;
            float courseSizeHalf = courseSize * 0.5f;

            // The camera x/z is shifted by the container position and MaskOffset, minus half the
            // course size, and then divided by courseSize to give a fraction of the course.
            float offsetX = this.MaskOffset.x + this.ContainerTransform.position.x - courseSizeHalf;
            float offsetZ = this.MaskOffset.y + this.ContainerTransform.position.z - courseSizeHalf;

            Vector2 position = new Vector2(this.MainCameraTransform.position.x + offsetX, this.MainCameraTransform.position.z + offsetZ);

            Vector2 maskOffset = new Vector2(position.x / courseSize, position.y / courseSize);

            float offsetXInPercents = (widthHalf - courseSizeHalf) / width;
            float offsetZInPercents = (heightHalf - courseSizeHalf) / height;

            // Scales the course fraction by (0.5 - offsetPercent) * 2. With 0.25 that factor is
            // 0.5, so a camera fraction of 0.4 becomes 0.2.
            maskOffset.x = (0.5f - offsetXInPercents) * maskOffset.x * 2.0f;
            maskOffset.y = (0.5f - offsetZInPercents) * maskOffset.y * 2.0f;

            Vector2 scale = this.MeshRenderer.material.GetTextureScale("_Mask");
            // Folds in the material's current _Mask tiling, so changing that tiling changes how
            // far the mask scrolls for the same camera movement.
            Vector2 mask = new Vector2(scale.x * (maskOffset.x - 1.0f) + scale.x * offsetXInPercents + 0.5f, scale.y * (maskOffset.y - 1.0f) + scale.y * offsetZInPercents + 0.5f);

            this.MeshRenderer.material.SetTextureOffset("_Mask", mask);
        }
    }
}
