/*
 * Defines an axis by two world-space points and lines the GameObject up with it. Init and Reset
 * place the points two units above and below the current position. SetAxis moves the object to
 * their midpoint and aims its up vector from bottom to top. It returns an error message for
 * unusable points, and null on success or when interactable is off.
 */
using UnityEngine;

public class AxisSetup : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_TopPosition = new Vector3(0f, 2f, 0f);

    [SerializeField]
    private Vector3 m_BottomPosition = new Vector3(0f, -2f, 0f);

    public bool interactable = true;

    public Vector3 topPosition
    {
        set
        {
            m_TopPosition = value;
        }
        get
        {
            return m_TopPosition;
        }
    }

    public Vector3 bottomPosition
    {
        set
        {
            m_BottomPosition = value;
        }
        get
        {
            return m_BottomPosition;
        }
    }

    public void Init()
    {
        m_TopPosition = transform.position + new Vector3(0f, 2f, 0f);
        m_BottomPosition = transform.position + new Vector3(0f, -2f, 0f);
    }

    /// <summary>
    /// Local position and rotation are zeroed first, so the points are taken from the resulting
    /// world position, which still includes any parent offset.
    /// </summary>
    private void Reset()
    {
        transform.localPosition = Vector3.zero;
        transform.rotation = Quaternion.identity;
        m_TopPosition = transform.position + new Vector3(0f, 2f, 0f);
        m_BottomPosition = transform.position + new Vector3(0f, -2f, 0f);
    }

    public string SetAxis()
    {
        if(interactable == false)
        { 
            return null;
        }

        // A NaN in any component counts as an unset marker and yields the setup message.
        if (!float.IsNaN(topPosition.x) && !float.IsNaN(topPosition.y) && !float.IsNaN(topPosition.z)
            && !float.IsNaN(bottomPosition.x) && !float.IsNaN(bottomPosition.y) && !float.IsNaN(bottomPosition.z))
        {
            if (topPosition == bottomPosition)
            {
                return "Top and bottom positions should be different";
            }

            // With top (0,2,0) and bottom (0,-2,0), the object moves to the origin. Its up vector
            // becomes (0,4,0), which Unity normalises to world up.
            transform.position = Vector3.Lerp(topPosition, bottomPosition, 0.5f);
            transform.up = topPosition - bottomPosition;
        }
        else
        {
            return "Top and bottom markers should be setup";
        }

        return null;
    }

}
