/*
 * Gives a scene object an off-screen marker: it spawns one marker from markerPrefab, links the
 * marker back to this component, and keeps the marker's color, visibility and lifetime in step
 * with its own. The color comes from the Color setter or, if none was set before Start, from a
 * BoatDecoration on the same object or a default grey. An object with a Boat among its parents or
 * children switches this component off when enabled, and a boat of the local user removes it.
 */
using UnityEngine;
using UnityEngine.Events;
using Cinemachine;

//class used to update the off screen marker
public class OffscreenTarget : MonoBehaviour
{
    [SerializeField]
    private OffscreenTargetMarker markerPrefab;

    public Color Color
    {
        get
        {
            return m_color;
        }

        set
        {
            m_color = value;
            // Marks the color as chosen so Start does not replace it with the decoration or grey
            // default.
            m_isColorSet = true;

            if (marker != null)
            {
                marker.UpdateColor();
            }
        }
    }

    private Color m_color;
    private bool m_isColorSet;

    Boat m_boatComp;

    OffscreenTargetMarker marker;

    void Start()
    {
        var gameMgr = Singleton<GameManager>.Instance;
        var sceneCtrl = gameMgr != null ? gameMgr.SceneController : null;

        // Outside a gameplay scene the component switches itself off and spawns no marker; with no
        // scene controller it carries on.
        if (sceneCtrl != null && !sceneCtrl.IsInGameplayScene)
        {
            enabled = false;
            return;
        }

        if (!m_isColorSet)
        {
            // The parent boat is looked up only on this path, so a color set before Start leaves
            // m_boatComp null and skips the user checks in Update.
            m_boatComp = gameObject.GetComponentInParent<Boat>();

            BoatDecoration boatDecoration = GetComponent<BoatDecoration>();
            if (boatDecoration != null)
            {
                m_color = boatDecoration.ProperColor1;
            }
            else
            {
                m_color = new Color(0.5f, 0.5f, 0.5f); // grey
            }
        }

        if (marker != null)
        {
            marker.UpdateColor();
        }
    }

    void OnDestroy()
    {
        if (marker)
        {
            Destroy(marker.gameObject);
            marker = null;
        }

        m_isColorSet = false;
    }

    void OnEnable()
    {
        // A Boat in the children or parents removes any existing marker and turns the component
        // off.
        var isView3P = (GetComponentInChildren<Boat>() != null || GetComponentInParent<Boat>() != null);

        if (marker)
        {
            if (isView3P)
            {
                Destroy(marker.gameObject);
                marker = null;
            }
            else
            {
                marker.gameObject.SetActive(true);
            }
        }

        enabled = !isView3P;
    }

    void OnDisable()
    {
        if (marker)
        {
            marker.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        //OffscreenTarget is handling boat markers for now
        if (m_boatComp != null)
        {
            // Waits for the boat's user to be assigned before spawning anything.
            if (m_boatComp.User == null)
            {
                return;
            }
            else if (m_boatComp.User.IsLocal)
            {
                // Destroying the component also destroys its marker through OnDestroy.
                Destroy(this);
                return;
            }
        }

        // The marker is created on the first eligible frame and given this component as its
        // target.
        if (marker == null && markerPrefab)
        {
            marker = Instantiate<OffscreenTargetMarker>(markerPrefab);

            if (marker)
            {
                marker.target = this;
            }
        }
    }
}
