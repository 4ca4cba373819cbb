/*
 * Animates one object from a start point toward a target transform. Spawn picks a random ejection
 * point around the start. Each DoUpdate call, made by an outside caller once per frame, advances a
 * timer and blends two interpolations: the object moves from the start toward an ejection point,
 * while that ejection point itself slides toward the target, which gives a curved path. When the
 * normalized time reaches 1, the object plays the target's Bump if it has one, resets to Idle,
 * deactivates, and can destroy itself. With a start-position transform, the start follows that
 * transform every frame, and the object can be scaled by its distance to the camera.
 */
using UnityEngine;

public class AttractedObject : MonoBehaviour
{
    public enum State
    {
        Idle,
        Moving,
    }

    [SerializeField]
    private Transform m_targetTransform;
    [SerializeField]
    private SpriteRenderer m_targetSpriteRenderer;

    private Vector3 m_startPosition;
    private Vector3 m_currentTargetEjectPosition;
    private Vector3 m_startTargetEjectPosition;
    private float m_currTimeS;

    [SerializeField]
    private Transitions.Type m_transitionEjectionTarget = Transitions.Type.easeIn;
    [SerializeField]
    private Transitions.Type m_transitionAttraction = Transitions.Type.easeOut;
    [SerializeField]
    private Transitions.Type m_transitionFadeOut = Transitions.Type.easeIn;
    [SerializeField]
    private float m_animTimeS = 0.3f;
    [SerializeField]
    private bool m_shouldDestroyOnArrived;
    [SerializeField]
    private bool m_shouldFadeOut;

    private SpriteRenderer m_spriteRenderer;
    private State m_currentState;

    private Bump m_targetBump;

    [SerializeField]
    private string m_preferedCameraTag = "MainCamera";
    /// <summary>
    /// NaN means no camera-distance scaling. Otherwise this is the camera distance at which the
    /// local scale is exactly 1.
    /// </summary>
    private float m_distAtScale1 = float.NaN;

    private Transform m_startPositionTransform;
    private bool m_shouldApplyRelativeScale;
    private Camera m_camera;

    /// <summary>
    /// Stretches the Z part of the ejection offset in Spawn.
    /// </summary>
    public static float Sqrt2 = Mathf.Sqrt(2f);

    public State CurrentState
    {
        get
        {
            return m_currentState;
        }
    }

    public bool ShouldDestroyOnArrived
    {
        get
        {
            return m_shouldDestroyOnArrived;
        }
        set
        {
            m_shouldDestroyOnArrived = value;
        }
    }

    /// <summary>
    /// Looked up once among the children, then cached.
    /// </summary>
    public SpriteRenderer SpriteRenderer
    {
        get
        {
            if (m_spriteRenderer == null)
            {
                m_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            }
            return m_spriteRenderer;
        }
    }

    /// <summary>
    /// Re-queries CameraUtils whenever the cached camera is missing or no longer active and
    /// enabled.
    /// </summary>
    private Camera _Camera
    {
        get
        {
            if (m_camera != null && m_camera.isActiveAndEnabled)
            {
                return m_camera;
            }
            return m_camera = CameraUtils.GetCamera(m_preferedCameraTag);
        }
    }

    private void OnDisable()
    {
        _Reset();
    }

    /// <summary>
    /// Resolves the Bump to play on arrival, from the target or else from the target's parent.
    /// Spawn activates the object last, so this runs after the new target is assigned.
    /// </summary>
    private void OnEnable()
    {
        m_targetBump = m_targetTransform != null ? m_targetTransform.GetComponent<Bump>() : null;
        if (m_targetBump == null
            && m_targetTransform != null
            && m_targetTransform.parent != null)
        {
            m_targetBump = m_targetTransform.parent.GetComponent<Bump>();
        }
    }

    /// <summary>
    /// Returns true while the object is still moving. It returns false when the object is idle, has
    /// no target, or has just arrived; the spawner uses false as its signal to stop updating the
    /// object and pool it.
    /// </summary>
    public bool DoUpdate()
    {
        if (m_targetTransform == null
            || m_currentState == State.Idle)
        {
            return false;
        }

        // Shifts both the start and the ejection point by however far the start transform moved,
        // so the whole path travels with it. The scale is recomputed because the camera distance
        // may have changed.
        if (m_startPositionTransform != null)
        {
            var newStartPosition = m_startPositionTransform.position;
            var deltaPos = newStartPosition - m_startPosition;
            m_startPosition = newStartPosition;
            m_startTargetEjectPosition += deltaPos;

            _UpdateScale();
        }

        m_currTimeS += Time.deltaTime;
        // t is not clamped, so on the last frame it can exceed 1. For example, with an animation
        // time of 0.3 s, t is 0.5 after 0.15 s.
        var t = m_currTimeS / m_animTimeS;
        // Lerping toward the target's current position each frame lets a moving target still be
        // reached.
        m_currentTargetEjectPosition = Vector3.Lerp(
            m_startTargetEjectPosition,
            m_targetTransform.position,
            Transitions.getTransition(m_transitionEjectionTarget, t)
        );
        transform.position = Vector3.Lerp(
            m_startPosition,
            m_currentTargetEjectPosition,
            Transitions.getTransition(m_transitionAttraction, t)
        );

        if (m_shouldFadeOut
            && m_targetSpriteRenderer != null)
        {
            var color = m_targetSpriteRenderer.color;
            // Alpha falls as the fade transition rises; the clamp keeps it within 0..1.
            color.a = Mathf.Clamp01(1f - Transitions.getTransition(m_transitionFadeOut, t));
            m_targetSpriteRenderer.color = color;
        }

        if (t >= 1f)
        {
            if (m_targetBump != null)
            {
                m_targetBump.Play();
            }

            // _Reset clears the target, puts the object back at its start position, and hides it,
            // so it is ready to be pooled.
            _Reset();

            if (m_shouldDestroyOnArrived)
            {
                Destroy(gameObject);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// A NaN animTimeS keeps the previous duration. A null target leaves the object without a
    /// target, so DoUpdate stops at once.
    /// </summary>
    public void Spawn(
        Transform targetTransform = null,
        Vector2? minMaxAngleEjectionXYNullable = null,
        Vector2? minMaxAngleEjectionZNullable = null,
        float animTimeS = float.NaN,
        float ejectionDist = 0.3f,
        Transform startPositionTransform = null,
        float distAtScale1 = float.NaN
    )
    {
        m_distAtScale1 = distAtScale1;
        m_shouldApplyRelativeScale = !float.IsNaN(m_distAtScale1);

        if (!float.IsNaN(animTimeS))
        {
            m_animTimeS = animTimeS;
        }
        // A negative duration falls back to 0.3 s.
        if (m_animTimeS < 0f)
        {
            m_animTimeS = 0.3f;
        }

        // By default the XY angle covers the full circle (±180°) and the Z angle covers ±80°.
        var minMaxAngleEjectionXY =
            minMaxAngleEjectionXYNullable != null ? minMaxAngleEjectionXYNullable.Value : new Vector2(-180f, 180f);
        var angleRadEjectionXY = Random.Range(minMaxAngleEjectionXY.x, minMaxAngleEjectionXY.y) * Mathf.Deg2Rad;
        var minMaxAngleEjectionZ =
            minMaxAngleEjectionZNullable != null ? minMaxAngleEjectionZNullable.Value : new Vector2(-80f, 80f);
        var angleRadEjectionZ = Random.Range(minMaxAngleEjectionZ.x, minMaxAngleEjectionZ.y) * Mathf.Deg2Rad;

        // The assignment also stores the follow transform that DoUpdate tracks. A null follow
        // transform keeps the current position as the start.
        m_startPosition =
            (m_startPositionTransform = startPositionTransform) != null ? m_startPositionTransform.position : transform.position;

        // This must run before the target is assigned, because _Reset sets the target to null and
        // moves the object to the start just recorded.
        _Reset();
        if (targetTransform != null)
        {
            m_targetTransform = targetTransform;
        }

        // For example, with the camera 20 away and distAtScale1 at 10, the scale is 2 and an
        // ejection distance of 0.3 becomes 0.6.
        var scale = _UpdateScale();
        ejectionDist *= scale;
        m_startTargetEjectPosition = transform.position;

        m_startTargetEjectPosition.x += Mathf.Cos(angleRadEjectionXY) * ejectionDist;
        m_startTargetEjectPosition.y += Mathf.Sin(angleRadEjectionXY) * ejectionDist;
        // The Z offset reaches about 1.39 times the distance at 80°, since sin 80° × √2 ≈ 1.39.
        m_startTargetEjectPosition.z += Mathf.Sin(angleRadEjectionZ) * ejectionDist * Sqrt2;

        m_currTimeS = 0f;
        m_currentState = State.Moving;
        // Spawn always deactivates the object first, so this activation fires OnEnable, which
        // resolves the target's Bump.
        gameObject.SetActive(true);
    }

    private void _Reset()
    {
        m_targetTransform = null;
        transform.position = m_startPosition;
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
        m_currentState = State.Idle;
    }

    /// <summary>
    /// Returns the applied scale. It returns 1 and leaves the scale unchanged when scaling is off,
    /// the distance is zero, or no camera is found.
    /// </summary>
    private float _UpdateScale()
    {
        if (!float.IsNaN(m_distAtScale1)
            && m_shouldApplyRelativeScale
            && m_distAtScale1 != 0f)
        {
            var cam = _Camera;
            if (cam != null)
            {
                var newScale = Vector3.Distance(m_startPosition, cam.transform.position) / m_distAtScale1;

                transform.localScale = Vector3.one * newScale;
                return newScale;
            }
        }
        return 1f;
    }
}
