/*
 * Positions, rotates, scales and recenters a basin decor container around the course. Start
 * applies the serialized values. Update then polls GameplayManager until the level config has
 * course and wind, derives distance and angle from them, applies again and optionally disables
 * itself. _Apply runs move, scale, rotate and recenter in that order, and scale and recenter act
 * only after that initialisation.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DecorPlacement : MonoBehaviour
{

    #region Enum

    public enum PlacementMode
    {
        None   = 0,
        Move   = 1,
        Scale  = 2
    }

    public enum AnchorH
    {
        Center = 0,
        Left   = 1,
        Right  = 2
    }

    public enum AnchorV
    {
        Center = 0,
        Bottom = 1,
        Top    = 2
    }

    #endregion

    #region Properties

    [SerializeField]
    private float m_angleDegrees = 50;

    [SerializeField]
    private float m_distanceMeters = 1500;

    [SerializeField]
    [Range(1, 100)]
    private float m_distanceMultiplier = 1;

    [SerializeField]
    private float m_angleOffsetDegrees;

    [SerializeField]
    private float m_positionOffsetYMeters;

    [SerializeField]
    private bool m_shouldDisableOnInit = true;

    [SerializeField]
    private Transform m_container;

    private bool m_isInit;

    [SerializeField]
    private PlacementMode m_placementMode;

    [SerializeField]
    private AnchorH m_anchorH;

    [SerializeField]
    private AnchorV m_anchorV;

    [Header("Marina")]
    [SerializeField]
    private Vector3 marinaLocalPosition = Vector3.zero;

    [SerializeField]
    private float marinaLocalRotationY = 0;

    #endregion

    #region Scaling

    [SerializeField]
    private Vector3 m_baseScale = Vector3.one;

    [SerializeField]
    private float m_maxBasinSizeForScale = 1100;

    /// <summary>
    /// Stays NaN until Update copies the course size in.
    /// </summary>
    private float m_basinSize = float.NaN;

    #endregion

    #region Unity API

    void Awake()
    {
        if (m_container == null) {
            m_container = transform;
        }
    }

    void Start()
    {
        _Apply ();
    }

    #endregion

    #region Methods

    /// <summary>
    /// NaN arguments mean keep the current value, so Set(angleDegrees: 90f) changes only the angle
    /// before reapplying.
    /// </summary>
    public void Set(float distanceMeters = float.NaN, float angleDegrees = float.NaN, float angleOffsetDegrees = float.NaN) {

        if (!float.IsNaN (distanceMeters))
            m_distanceMeters = distanceMeters;

        if (!float.IsNaN (angleDegrees))
            m_angleDegrees = angleDegrees;

        if (!float.IsNaN (angleOffsetDegrees))
            m_angleOffsetDegrees = angleOffsetDegrees;

        _Apply ();
    }

    public void SetForMarina() {

        transform.localPosition = marinaLocalPosition;
        transform.localRotation = Quaternion.Euler (0, marinaLocalRotationY, 0);

        // Disabling stops Update from later initialising and overwriting this pose; it moves this
        // transform, not m_container.
        enabled = false;
    }

    #endregion

    #region Unity API

    void Update()
    {
        if (!m_isInit) {

            var gpManager = Singleton<GameplayManager>.Instance;
            if (gpManager != null) {

                var gameConfig = gpManager.LevelConfig;
                if (gameConfig != null) {

                    var courseConfig = gameConfig.Course;
                    if (courseConfig != null) {

                        var windConfig = gameConfig.Wind;
                        if (windConfig != null) {

                            // Half the diagonal of a square course: a size of 1000 gives about
                            // 707.1 metres.
                            m_distanceMeters = 
                                (m_basinSize = courseConfig.Size) * 1f * Mathf.Sqrt(2)/2;
                            
                            float angleDeg = windConfig.Seed;
                            // The wind seed is added to the serialized angle, so 50 + 330 = 380
                            // becomes 20; C# % keeps the sign, so a negative sum stays negative.
                            m_angleDegrees = (m_angleDegrees + angleDeg) % 360;

                            // Set before _Apply so that _ScaleBasin and _RecenterBasin no longer
                            // return early.
                            m_isInit = true;

                            _Apply ();

                            if (m_shouldDisableOnInit)
                                enabled = false;
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Methods

    void _Apply()
    {
        _MoveBasin ();
        _ScaleBasin ();
        _RotateBasin ();
        _RecenterBasin ();
    }

    void _MoveBasin()
    {
        Vector3 position = new Vector3 (0f, m_positionOffsetYMeters, 0f);

        if (m_placementMode == PlacementMode.Move) {

            float angleRad = m_angleDegrees * Mathf.Deg2Rad;
            float distanceMeters = m_distanceMultiplier * m_distanceMeters;

            // Polar placement on the XZ plane: angle 0 at distance 707 puts the container at x
            // 707, z 0. In other modes x and z stay 0 and only the Y offset applies.
            position.x = Mathf.Cos (angleRad) * distanceMeters;
            position.z = Mathf.Sin (angleRad) * distanceMeters;
        }

        m_container.localPosition = position;
    }

    void _RotateBasin()
    {
        // The angle is negated because Unity's Y rotation turns the opposite way from the cos/sin
        // sweep in _MoveBasin; the offset is added afterwards.
        m_container.localEulerAngles = new Vector3(0f, -m_angleDegrees + m_angleOffsetDegrees, 0f);
    }

    void _ScaleBasin()
    {
        if (!m_isInit)
            return;

        Vector3 scale = m_baseScale;

        // Scaling only grows: a 2200 m basin with the 1100 limit doubles m_baseScale, while
        // smaller basins keep it as it is.
        if (m_placementMode == PlacementMode.Scale && m_basinSize > m_maxBasinSizeForScale) {
            scale *= m_basinSize / m_maxBasinSizeForScale;
        }

        m_container.localScale = scale;
    }

    void _RecenterBasin()
    {
        if (!m_isInit)
            return;

        // Sets the parent's world position from the anchors. Left gives x 0, Right the basin size
        // and Center half of it, and Bottom, Top and Center do the same for z; size 1000 with Left
        // and Center gives (0, y, 500), keeping the parent's height.
        var position = Vector3.zero;
        if (m_container != null && m_container.parent != null) {
            position.y = m_container.parent.position.y;

            position.x = 
                m_anchorH == AnchorH.Left  ? 0 :
                m_anchorH == AnchorH.Right ? m_basinSize :
                m_basinSize * 0.5f;

            position.z =
                m_anchorV == AnchorV.Bottom ? 0 :
                m_anchorV == AnchorV.Top    ? m_basinSize :
                m_basinSize * 0.5f;

            m_container.parent.transform.position = position;

        } else {
            Debug.LogWarning ("Recenter basin failed because the container isn't set properly");
        }
    }
    #endregion
}
