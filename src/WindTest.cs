/*
 * Shows the wind speed and direction at this object's position in a text mesh. In follow mode the
 * object tracks the mouse and samples wind at the current room time. Releasing the right mouse
 * button switches to manual mode, where the arrow keys move it and the sample time stays frozen at
 * the last room time.
 */
using UnityEngine;

using AlvaRen.Common;

public class WindTest : MonoBehaviour
{
    [SerializeField]
    private TextMesh m_textMesh;
    [SerializeField]
    private Camera m_camera;
    [SerializeField]
    private float m_currTimeS = float.NaN;
    [SerializeField]
    private float m_moveSpeed = 10f;
    [SerializeField]
    private bool m_isUpdateOn = true;

    void Update()
    {
        if (Input.GetMouseButtonUp(1))
        {
            m_isUpdateOn = !m_isUpdateOn;
        }

        Vector3 position;

        if (m_isUpdateOn)
        {
            position = Input.mousePosition;

            // Using the camera's height as the depth puts the point on the y = 0 plane when the
            // camera looks straight down.
            position.z = m_camera.transform.position.y;
            position = m_camera.ScreenToWorldPoint(position);

            transform.position = position;
        }
        else
        {
            Vector3 move = Vector3.zero;
            // Scaling by frame time keeps the arrow-key speed at m_moveSpeed units per second at
            // any frame rate.
            float m = Time.deltaTime * m_moveSpeed;

            if (Input.GetKey("left"))
            {
                move.x -= m;
            }
            if (Input.GetKey("right"))
            {
                move.x += m;
            }
            if (Input.GetKey("up"))
            {
                move.z += m;
            }
            if (Input.GetKey("down"))
            {
                move.z -= m;
            }

            position = transform.position;
            position += move;
            transform.position = position;
        }

        // Positioning runs first, so the object still moves when no boat states or wind are
        // available.
        var boatStatesManager = Singleton<BoatStatesManager>.Instance;
        if (boatStatesManager == null)
        {
            return;
        }
        
        var windManager = Singleton<WindManager>.Instance;
        Wind wind;
        
        if (windManager == null || (wind = windManager.Wind) == null)
        {
            return;
        }

        // NaN marks that no time was taken yet, so manual mode at start still gets a first room
        // time; after that the time only advances in follow mode.
        if (float.IsNaN(m_currTimeS) || m_isUpdateOn)
        {
            m_currTimeS = boatStatesManager.RoomTimeSeconds;
        }
        
        WindData windData = wind.Run(transform.position, m_currTimeS);
        
        m_textMesh.text = "wind speed : " + windData.Speed + " kts\n"
                          + "wind direction : " + windData.Direction + "°";
    }
}
