/*
 * Turns horizontal screen drags into yaw on the auto-rotating camera's transform, with momentum
 * after release. Drag callbacks pause auto-rotation and store a per-frame yaw step. Update applies
 * that step, and after release multiplies it by the deceleration factor each frame until it falls
 * below 0.01. A countdown of m_autoRotateDelayS then starts, and auto-rotation resumes when it
 * reaches zero. Reset runs on Start and OnDisable, clears the drag state and unpauses at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary> Used to allow camera panning and momentum when dragging the screen. </summary>
[RequireComponent(typeof(RectTransform))]
public class MarinaCameraPan : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

    [SerializeField] private float m_decelerationFactor = 0.95f;
    [SerializeField] private float m_autoRotateDelayS = 3f;
    [SerializeField] private float m_rotationSpeed = 10f;
    [SerializeField] private AutoRotate m_autoRotateCamera;
    [SerializeField] private Camera m_camera;
    private Transform m_rotationCameraTransform;
    private float m_currentAutoRotateDelayS;

    private float m_velRotY;
    private bool m_isDragging;
    private bool m_isMoving;

    //----------------------------------------------------------------------------------------------
    private void Start() {
        m_rotationCameraTransform = m_autoRotateCamera.transform;
        this.Reset();
    }

    //----------------------------------------------------------------------------------------------
    private void OnDisable() {
        this.Reset();
    }

    //----------------------------------------------------------------------------------------------
    private void Update() {
        if (!m_isDragging) {
            if (m_velRotY == 0) {
                // Zero means idle; a pending countdown comes either from OnEndDrag or from
                // momentum dying out.
                if (m_currentAutoRotateDelayS != 0f) {
                    if ((m_currentAutoRotateDelayS -= Time.deltaTime) <= 0f) {
                        m_currentAutoRotateDelayS = 0f;
                        m_autoRotateCamera.Unpause();
                    }
                }
                return;
            }
            else {
                // Decay is per frame, not per second: at 0.95, a 4.32-degree step falls under 0.01
                // after about 119 frames.
                m_velRotY *= this.m_decelerationFactor;
                if (Mathf.Abs(m_velRotY) < 0.01f) {
                    m_velRotY = 0;
                    m_currentAutoRotateDelayS = m_autoRotateDelayS;
                    return;
                }
            }
        }

        // While dragging, yaw is applied only on frames where OnDrag fired, so a held but still
        // pointer stops turning the camera.
        if (m_isDragging == false || m_isMoving == true) {
            Vector3 rotation = this.m_rotationCameraTransform.localEulerAngles;
            rotation.y += m_velRotY;
            this.m_rotationCameraTransform.localEulerAngles = rotation;
        }
        m_isMoving = false;

    }

    //----------------------------------------------------------------------------------------------
    public void OnBeginDrag(PointerEventData eventData) {
        m_isDragging = true;
        m_autoRotateCamera.Pause();
    }

    //----------------------------------------------------------------------------------------------
    public void OnDrag(PointerEventData eventData) {
        // Dividing by Screen.height and scaling by 1080 makes the turn independent of screen size:
        // 54 px on a 2160-pixel-tall screen gives 27, and times 0.016 s and speed 10 that is 4.32
        // degrees per frame.
        m_velRotY = eventData.delta.x / Screen.height * 1080f * Time.deltaTime * this.m_rotationSpeed;
        m_isMoving = true;
    }

    //----------------------------------------------------------------------------------------------
    public void OnEndDrag(PointerEventData eventData) {
        m_isDragging = false;
        m_isMoving = false;
        m_currentAutoRotateDelayS = m_autoRotateDelayS;
    }

    //----------------------------------------------------------------------------------------------
    public void Reset() {
        m_isDragging = false;
        m_isMoving = false;
        m_currentAutoRotateDelayS = m_autoRotateDelayS;
        m_velRotY = 0;
        m_autoRotateCamera.Unpause();
    }

}  // class
