/*
 * Frames a boat from its bounds by placing this camera and a look target, then aiming the camera
 * at the target. Setting BoatBounds repositions both at once. Update repeats this whenever the
 * screen size changes, because the target distance scales with the aspect ratio.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MarinaCustomerCamera : MonoBehaviour {
    public Bounds BoatBounds {
        get { return m_boatBounds; }
        set {
            this.m_boatBounds = value;
            this.m_areBoundsSet = true;
            _RefreshCameraPosition();
        }
    }

    private Bounds m_boatBounds;
    private bool m_areBoundsSet = false;
    [SerializeField] private Transform m_lookTargetTransform;
    [SerializeField] private Camera m_camera;

    [SerializeField] private Vector3 m_lookTargetOffset = Vector3.zero;
    [SerializeField] private Vector3 m_factorsCameraPos = new Vector3(2.2f, 0.6f, 0f);
    [SerializeField] private Vector3 m_factorsTargetPos = new Vector3(0f, 0.5f, 1f);

    private Vector2 m_lastScreenSize = Vector2.zero;

    private void Update() {
        if (!m_areBoundsSet) {
            return;
        }

        // m_lastScreenSize starts at zero, so the first frame after the bounds are set refreshes
        // once more and records the size.
        if (m_lastScreenSize.x == Screen.width && m_lastScreenSize.y == Screen.height) {
            return;
        }

        m_lastScreenSize.x = Screen.width;
        m_lastScreenSize.y = Screen.height;
        _RefreshCameraPosition();
    }


    private void _RefreshCameraPosition() {
        if (!m_areBoundsSet) { return; }

        // Camera position
        Vector3 newPos;
        {
            newPos = new Vector3();

            var bsY = m_boatBounds.size.y;
            newPos.y = bsY * this.m_factorsCameraPos.y;

            // The larger horizontal extent drives the distance, so with the default factors a boat
            // of size (4, 2, 10) puts the camera at (22, 1.2, 0).
            var bsXZ = Mathf.Max(m_boatBounds.size.x, m_boatBounds.size.z);
            newPos.x = bsXZ * this.m_factorsCameraPos.x;
            newPos.z = bsXZ * this.m_factorsCameraPos.z;
        }
        m_camera.transform.localPosition = newPos;

        // Look Target position
        var ratio = (float)Screen.width / (float)Screen.height / (16f / 9f);
        Vector3 newTargetPos;
        {
            newTargetPos = new Vector3();
            
            var bsXZ = Mathf.Max(m_boatBounds.size.x, m_boatBounds.size.z);
            newTargetPos.x = this.m_lookTargetOffset.x + bsXZ * this.m_factorsTargetPos.x * ratio;
            newTargetPos.z = this.m_lookTargetOffset.z + bsXZ * this.m_factorsTargetPos.z * ratio;

            var bsY = m_boatBounds.size.y;
            newTargetPos.y = this.m_lookTargetOffset.y + bsY * this.m_factorsTargetPos.y;
        }
        m_lookTargetTransform.localPosition = newTargetPos;
        
        m_camera.transform.LookAt(m_lookTargetTransform);
    }
}
