using AlvaRen.Common;
using AlvaRen.Common.Config;
using UnityEngine;

/// <summary>
/// The boat on a boat prefab. Each frame it reads its user's displayed state and fans it out
/// through the BoatUpdater hooks to the animated parts (sails, heel, rudder, boards, spinnaker,
/// wake); BoatStatesManager moves the object itself. It also carries the boat's UI (markers,
/// priority and penalty signs), its trails and the occluder used by the camera.
/// </summary>
public class Boat : BoatUpdater
{
    /// <summary>
    /// Tag of the parts that keep their own colour (mast, boom).
    /// </summary>
    public const string NoColorTag = "NoColor";

    [SerializeField] public BoatSkeleton boatSkeleton = new BoatSkeleton();

    [Header("Geometry")]
    [Tooltip("Tip of the bow; without it the bow is half the visual hull length ahead")]
    [SerializeField] private Transform m_mostForwardPoint;

    [Header("UI")]
    [SerializeField] private BoatUIManager m_boatUIManager;
    [SerializeField] private BoatPenaltyMarker m_penaltyMarker;

    [Header("Trails")]
    [Tooltip("Wake trails drawn while sailing; without any, the WakeTrail and WakeTrailRenderer objects below the boat")]
    [SerializeField] private GameObject[] m_trails = new GameObject[0];
    [Tooltip("Wake shown on a boat that stands still, e.g. in the marina")]
    [SerializeField] private GameObject[] m_fakeTrails = new GameObject[0];

    [Header("Hull parts")]
    [Tooltip("Renderers below the waterline besides the keel and rudder")]
    [SerializeField] private Renderer[] m_underWaterRenderers = new Renderer[0];

    [Header("Animation")]
    [SerializeField] private float m_maxHeelDegrees = 20f;
    [Tooltip("True wind speed that gives the full heel")]
    [SerializeField] private float m_heelReferenceWindKnots = 20f;
    [SerializeField] private float m_maxRudderDegrees = 30f;
    [Tooltip("Value of the _Transparency material property while the boat hides the camera target")]
    [SerializeField] private float m_inTheWayTransparency = 0.35f;

    private User m_user;
    private bool m_isInTheWay;
    private bool m_wasPenaltyActive;
    private bool? m_wasInGennaker;
    private Color m_color = new Color(0.5f, 0.5f, 0.5f);

    public User User
    {
        get { return m_user; }
    }

    public Transform BoatTransform
    {
        get { return transform; }
    }

    /// <summary>
    /// Heading of the boat on the water plane. The hull's bow points along the object's local x:
    /// BoatStatesManager yaws the boat to the simulation heading minus 90 degrees.
    /// </summary>
    public Vector3 BoatForward
    {
        get
        {
            Vector3 forward = transform.right;
            forward.y = 0f;
            return forward.sqrMagnitude > 0f ? forward.normalized : Vector3.forward;
        }
    }

    /// <summary>
    /// Offset from the boat's position to the tip of its bow.
    /// </summary>
    public Vector3 BoatMostForwardPoint
    {
        get
        {
            if (m_mostForwardPoint != null)
            {
                return m_mostForwardPoint.position - transform.position;
            }
            BoatConfig setup = m_user != null && m_user.BoatData != null ? m_user.BoatData.Setup : null;
            float hullLength = setup != null && setup.General != null ? setup.General.VisualHullLengthMeters : 0f;
            return BoatForward * (hullLength * 0.5f);
        }
    }

    /// <summary>
    /// Foiling: the displayed speed has reached the boat's flying threshold. Boats without one
    /// never fly.
    /// </summary>
    public bool IsFlying
    {
        get
        {
            BoatData boatData = m_user != null ? m_user.BoatData : null;
            if (boatData == null || boatData.Setup == null || boatData.Setup.Fly == null || boatData.DisplayedState == null)
            {
                return false;
            }
            float threshold = boatData.Setup.Fly.SpeedKnotsThreshold;
            return threshold > 0f && boatData.DisplayedState.Advance.SpeedKnots >= threshold;
        }
    }

    public BoatUIManager BoatUIManager
    {
        get
        {
            if (m_boatUIManager == null)
            {
                m_boatUIManager = GetComponentInChildren<BoatUIManager>(true);
            }
            return m_boatUIManager;
        }
    }

    /// <summary>
    /// The boat stands between the camera and its target: it is drawn see-through.
    /// </summary>
    public bool IsInTheWay
    {
        get { return m_isInTheWay; }
        set
        {
            if (value == m_isInTheWay)
            {
                return;
            }
            m_isInTheWay = value;
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Material material = renderers[i] != null ? renderers[i].material : null;
                if (material != null && material.HasProperty("_Transparency"))
                {
                    material.SetFloat("_Transparency", value ? m_inTheWayTransparency : 1f);
                }
            }
        }
    }

    public bool IsTrailEnabled
    {
        set
        {
            GameObject[] trails = m_trails;
            if (trails == null || trails.Length == 0)
            {
                trails = _FindTrails();
            }
            _SetActive(trails, value);
        }
    }

    public bool IsFakeTrailEnabled
    {
        set { _SetActive(m_fakeTrails, value); }
    }

    /// <summary>
    /// Draws or hides the occluder's renderers.
    /// </summary>
    public bool IsOccluderEnabled
    {
        set
        {
            if (boatSkeleton == null || boatSkeleton.occluder == null)
            {
                return;
            }
            Renderer[] renderers = boatSkeleton.occluder.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = value;
            }
        }
    }

    /// <summary>
    /// The renderer is part of the occluder, the mesh that hides the water inside the hull.
    /// </summary>
    public bool IsOccluder(Renderer renderer)
    {
        return renderer != null && boatSkeleton != null && boatSkeleton.occluder != null
            && renderer.transform.IsChildOf(boatSkeleton.occluder);
    }

    /// <summary>
    /// The renderer is below the waterline: keel, rudder, or one of the listed under-water parts.
    /// </summary>
    public bool IsUnderWater(Renderer renderer)
    {
        if (renderer == null)
        {
            return false;
        }
        Transform rendererTransform = renderer.transform;
        if (boatSkeleton != null
            && ((boatSkeleton.keel != null && rendererTransform.IsChildOf(boatSkeleton.keel))
            || (boatSkeleton.rudder != null && rendererTransform.IsChildOf(boatSkeleton.rudder))))
        {
            return true;
        }
        return System.Array.IndexOf(m_underWaterRenderers, renderer) >= 0;
    }

    public void SetEulerRotation(Vector3 eulerAngles)
    {
        transform.localEulerAngles = eulerAngles;
    }

    /// <summary>
    /// Null leaves the boat without a racer: it stops animating and its markers are hidden.
    /// </summary>
    public void SetUser(User user)
    {
        m_user = user;
        m_wasInGennaker = null;

        BoatUIManager boatUIManager = BoatUIManager;
        if (boatUIManager != null)
        {
            boatUIManager.gameObject.SetActive(user != null);
            boatUIManager.SetUser(user);
            if (user != null && user.BoatData != null && user.BoatData.Setup != null && user.BoatData.Setup.General != null)
            {
                boatUIManager.ScaleTo(user.BoatData.Setup.General.VisualHullLengthMeters);
            }
        }

        BoatDecoration decoration = GetComponent<BoatDecoration>();
        _UpdateColor(decoration != null ? decoration.ProperColor1 : (user != null ? user.Color : m_color));
    }

    /// <summary>
    /// hide: this boat is not the nearest one in its sector around the local boat, so its marker
    /// is hidden. Outside a match only boats on the local user's leg show one.
    /// </summary>
    public void UpdatePriorityMarker(bool hide, bool showInTimeTrial)
    {
        BoatUIManager boatUIManager = BoatUIManager;
        if (boatUIManager == null)
        {
            return;
        }

        User localUser = Singleton<UsersManager>.Instance != null ? Singleton<UsersManager>.Instance.LocalUser : null;
        bool isOnOtherLeg = !showInTimeTrial && localUser != null && m_user != null && localUser.LegIndex != m_user.LegIndex;
        boatUIManager.UpdatePriorities(hide || isOnOtherLeg ? null : m_user);
    }

    /// <summary>
    /// Called by BoatDecoration when colour 1 changes: recolours the coloured parts and markers.
    /// </summary>
    internal void _UpdateColor(Color color)
    {
        m_color = color;
        OnColorUpdate(color);
        BoatUIManager boatUIManager = BoatUIManager;
        if (boatUIManager != null && boatUIManager.RadarMarkers != null)
        {
            boatUIManager.UpdateColor(color);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Parts subscribed again start from the current colour and sail.
        OnColorUpdate(m_color);
        m_wasInGennaker = null;
    }

    private void Update()
    {
        BoatData boatData = m_user != null ? m_user.BoatData : null;
        BoatState state = boatData != null ? boatData.DisplayedState : null;
        if (state == null)
        {
            return;
        }

        float twa = state.Wind.TwaDegrees;
        OnWindUpdate(twa, state.Action.Trim, state.Wind.TwdDegrees);
        OnBoardsUpdate(twa);
        OnSpeedUpdate(state.Advance.SpeedKnots);
        OnHeelUpdate(_GetHeelDegrees(state), IsFlying);
        OnRudderUpdate(_GetRudderDegrees(state, boatData.Setup));

        bool isInGennaker = state.Sails.IsInGennaker;
        if (m_wasInGennaker != isInGennaker)
        {
            m_wasInGennaker = isInGennaker;
            OnSpiChange(isInGennaker);
        }

        bool isPenaltyActive = state.Penalty.IsActive;
        if (m_penaltyMarker != null && isPenaltyActive != m_wasPenaltyActive)
        {
            m_wasPenaltyActive = isPenaltyActive;
            m_penaltyMarker.gameObject.SetActive(isPenaltyActive);
            if (isPenaltyActive)
            {
                m_penaltyMarker.DisplayMode = BoatPenaltyMarker.Mode.Arrows;
            }
        }
    }

    /// <summary>
    /// Heel from the wind's pressure on the sails: strongest on a beam reach and none head to wind
    /// or dead downwind, growing with the true wind up to the reference speed. Eased sails heel
    /// half as much. The sign follows the side the wind comes from.
    /// </summary>
    private float _GetHeelDegrees(BoatState state)
    {
        float pressure = m_heelReferenceWindKnots > 0f ? Mathf.Clamp01(state.Wind.TwsKnots / m_heelReferenceWindKnots) : 0f;
        float angleFactor = Mathf.Abs(Mathf.Sin(state.Wind.TwaDegrees * Mathf.Deg2Rad));
        float heel = m_maxHeelDegrees * pressure * angleFactor * (state.Action.Trim ? 0.5f : 1f);
        return state.Wind.TwaDegrees < 0f ? -heel : heel;
    }

    /// <summary>
    /// Rudder opposite to the turn, full over at the boat's base rotation speed.
    /// </summary>
    private float _GetRudderDegrees(BoatState state, BoatConfig setup)
    {
        float baseSpeed = setup != null && setup.Rotation != null ? setup.Rotation.BaseSpeed : 0f;
        if (baseSpeed <= 0f)
        {
            return 0f;
        }
        return -Mathf.Clamp(state.Rotation.Speed / baseSpeed, -1f, 1f) * m_maxRudderDegrees;
    }

    private GameObject[] _FindTrails()
    {
        System.Collections.Generic.List<GameObject> trails = new System.Collections.Generic.List<GameObject>();
        foreach (WakeTrail trail in GetComponentsInChildren<WakeTrail>(true))
        {
            trails.Add(trail.gameObject);
        }
        foreach (WakeTrailRenderer trail in GetComponentsInChildren<WakeTrailRenderer>(true))
        {
            trails.Add(trail.gameObject);
        }
        return trails.ToArray();
    }

    private static void _SetActive(GameObject[] objects, bool isActive)
    {
        if (objects == null)
        {
            return;
        }
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i] != null)
            {
                objects[i].SetActive(isActive);
            }
        }
    }
}
