/*
 * Moves a free camera from scroll, drag and right-button input, or pins it above a followed
 * object. Each Update takes exactly one branch in priority order: follow, zoom, pan, rotate,
 * position drift, rotation drift. The two velocity fields keep the last frame's motion so that,
 * once input stops, the camera keeps drifting and slows by 10% per frame. Each input branch zeroes
 * the other kind of velocity, and position drift is checked before rotation drift, so only one
 * kind of drift plays at a time.
 */
using UnityEngine;
using AlvaRen.Common.Primitives;

public class CameraController : MonoBehaviour {

    #region fields

    /// <summary>
    /// Start and Update both do nothing while this is unset.
    /// </summary>
    [SerializeField]
    private Camera m_camera;

    /// <summary>
    /// Position change applied in the last input frame, reused as the per-frame drift once input
    /// ends.
    /// </summary>
    private Vector3 m_currCamPosVel;
    /// <summary>
    /// Euler-angle change of the last rotate frame, drifted the same way.
    /// </summary>
    private Vector3 m_currCamRotVel;

    /// <summary>
    /// Scales the lerp factors of zoom, pan and rotation.
    /// </summary>
    [SerializeField]
    private float m_touchSensibility = 1.0f;
    [SerializeField]
    private float m_minHeight = 5.0f;

    // Proper object: the parent
    public GameObject ObjectToFollow;

    // Allow rotation
    public bool IsRotationEnabled = true;
    #endregion

    #region function

    // Use this for initialization
    void Start () 
    {
        if (m_camera == null)
        {
            Debug.LogError("[Start] no proper camera set");
            return;
        }
        Input.multiTouchEnabled = true;

        m_currCamPosVel = Vector2.zero;

        // Any value set in the Inspector is replaced here, so the multiplier is 1 at runtime
        // unless changed later.
        m_touchSensibility = 1;
    }

    void Update()
    {
        if (m_camera == null)
            return;

        // While following, the camera sits 38 units above the object, and all input and drift are
        // ignored; rotation is left as it is.
        if (ObjectToFollow != null)
        {
            m_camera.transform.position = ObjectToFollow.transform.position + new Vector3(0, 38, 0);
            return;
        }
        float zoomAxis = Input.GetAxis("Mouse ScrollWheel");

        if(zoomAxis != 0.0f)
        {
          // Only the scroll direction is kept, so every zoom step aims one unit along the camera's
          // forward axis.
          zoomAxis = Mathf.Sign(zoomAxis);

          // Stop rotation
          m_currCamRotVel = Vector3.zero;
          // Example for the lerp below: with deltaTime 0.02 and sensitivity 1 the factor is 0.16,
          // so the camera covers 0.16 units of the one-unit step this frame.
          Vector3 srcPos = m_camera.transform.position;

          // At exactly the minimum height a positive scroll is ignored and drift is cleared.
          if(srcPos.y == m_minHeight && zoomAxis > 0)
          {
            m_currCamPosVel = Vector3.zero;
            return;
          }
          // Start animation
          Vector3 wantedPos = srcPos + m_camera.transform.forward * zoomAxis;

          // Move portion between touch events
          Vector3 newPos = Vector3.Lerp(srcPos, wantedPos, Time.deltaTime * m_touchSensibility * 8.0f);

          // Keep height superior or equals to Min height
          if(newPos.y < m_minHeight)
          {
            // Only y is clamped, so the horizontal part of the step still applies.
            newPos.y = m_minHeight;
          }
          m_currCamPosVel = newPos - srcPos;

          m_camera.transform.position = newPos;
        }
        else if (Input.GetMouseButton(0))
        {
			
            Vector3 srcPos = m_camera.transform.position;
            // Rotation according to camera
            float rot = m_camera.transform.rotation.eulerAngles.y;
          
            // Use the first touch when one exists, otherwise the mouse movement.
            Vector2 delta = Input.touchCount > 0 ? Input.GetTouch(0).deltaPosition : new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
            // Negated so the view follows the drag: dragging right moves the camera left.
            Vector3 wantedMovement = new Vector3(-delta.x, 0, -delta.y);
            // Rotating by the camera's yaw makes the drag relative to where the camera faces, not
            // to world axes.
            wantedMovement = Quaternion.AngleAxis(rot, Vector3.up) * wantedMovement;
            
            Vector3 wantedPos = srcPos + wantedMovement;

            // Move portion between touch events
            Vector3 newPos = Vector3.Lerp(srcPos, wantedPos, Time.deltaTime * srcPos.y / 5 * m_touchSensibility);

            // The pan factor grows with height: at y 10 and deltaTime 0.02 it is 0.04, at y 40 it
            // is 0.16, so a higher camera covers more ground per drag; Vector3.Lerp clamps the
            // factor at 1.
            m_currCamPosVel = newPos - srcPos;
            // Stop rotation animation
            m_currCamRotVel = Vector3.zero;

            m_camera.transform.position = newPos;
        }
		 // Rotation
        else if (IsRotationEnabled && Input.GetMouseButton(1))
        {

          // Mouse Y tilts (x angle) and Mouse X turns (y angle); z stays 0.
          Vector3 camRot = new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0);;
          Vector3 wantedRot = m_camera.transform.eulerAngles;
          wantedRot += camRot;
          // The factor is deltaTime*10, e.g. 0.2 at 50 fps, so only a fifth of the mouse delta is
          // applied this frame.
          Vector3 newRot = Vector3.Lerp(m_camera.transform.eulerAngles, wantedRot, Time.deltaTime * 10 * m_touchSensibility);

          m_currCamRotVel = newRot - m_camera.transform.eulerAngles;

		  // Stop Translation animation
		  m_currCamPosVel = Vector3.zero;

          m_camera.transform.rotation = Quaternion.Euler(newRot);
        }
        else if (m_currCamPosVel.x != 0 || m_currCamPosVel.y != 0 || m_currCamPosVel.z != 0)
        {
            // Friction: a drift of 0.1 units per frame falls below the 0.01 cutoff after 22 frames
            // (0.1*0.9^22 ≈ 0.0098).
            m_currCamPosVel *= 0.9f;
          
            // If height is leeser than min height
            Vector3 curPos = m_camera.transform.position;
            // If drift has carried the camera below the minimum height, it is set back to that
            // height and all drift stops.
            if(curPos.y < m_minHeight)
            {
              curPos.y = m_minHeight;
              m_camera.transform.position = curPos;
              m_currCamPosVel.x = 0;
              m_currCamPosVel.y = 0;
              m_currCamPosVel.z = 0;
              return;
            }
            // Don't update below threshold
            if (Mathf.Abs(m_currCamPosVel.x) < 0.01f &&
                Mathf.Abs(m_currCamPosVel.y) < 0.01f &&
                Mathf.Abs(m_currCamPosVel.z) < 0.01f)
            {
              m_currCamPosVel.x = 0;
              m_currCamPosVel.y = 0;
              m_currCamPosVel.z = 0;
              return;
            }

            // Update camera according to offset and force
            m_camera.transform.position += m_currCamPosVel;
        }
        else if (m_currCamRotVel.x != 0 || m_currCamRotVel.y != 0)
        {
          // Friction
          m_currCamRotVel *= 0.9f;

          // Don't go under threshold
          if(Mathf.Abs(m_currCamRotVel.x) < 0.01f &&
             Mathf.Abs(m_currCamRotVel.y) < 0.01f )
          {
            // Rotation drift ends once both x and y fall below 0.01.
            m_currCamRotVel.x = 0;
            m_currCamRotVel.y = 0;
            return;
          }

          // Update camera according to offset and force
          m_camera.transform.rotation = Quaternion.Euler(m_camera.transform.rotation.eulerAngles + m_currCamRotVel);
        }
    }
    #endregion

}
