/*
 * Tweens the object from the position captured in Awake to m_targetPosition, in world or local
 * space, over m_timeS times TimeScale. OnEnable can autoplay and Update drives the tween,
 * restarting it when looping. OnDisable drops the tween and snaps the object back to the start.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
    [SerializeField]
    bool m_isAutoPlay = true;
    public float TimeScale
    {
        get
        {
            return m_timeScale;
        }
        set
        {
            if (m_timeScale == value)
            {
                return;
            }
            // A zero scale drops the running tween and leaves the object where it is. A later
            // non-zero scale does not resume it, because the resume branch needs a tween, so Play
            // must be called.
            if (value == 0f)
            {
                m_timeScale = 0f;
                if (m_tween != null)
                {
                    m_tween = null;
                }
                return;
            }
            m_timeScale = value;
            if (m_tween != null)
            {
                // Progress and delay are read before Play replaces m_tween, then reapplied, so
                // motion continues from the same point at the new speed. The scale multiplies the
                // duration: 10 s at scale 2 takes 20 s.
                float regularPercent = m_tween.RegularPercent;
                float delay = m_tween.Delay;
                Play();
                m_tween.AdvanceTo(regularPercent, delay);
            }
        }
    }
    [SerializeField]
    float m_timeS = 10f;
    [SerializeField]
    Vector3 m_targetPosition;

    Vector3 m_startPosition;
    Transform m_transform;
    [SerializeField]
    Transitions.Type m_transitionType;
    [SerializeField]
    float m_delayS;
    [SerializeField]
    bool m_isWorldSpace;
    [SerializeField]
    bool m_shouldLoop;

    Tween m_tween;
    bool m_isInit;

    float m_timeScale = 1f;

    void Awake()
    {
        m_transform = transform;
        // The start position is taken in Awake, which runs before OnEnable, so the first autoplay
        // tweens from the real start position.
        m_startPosition = m_isWorldSpace ? m_transform.position : m_transform.localPosition;
        m_isInit = true;
    }

    void OnEnable()
    {
        if (m_isAutoPlay)
        {
            Play();
        }
    }

    void OnDisable()
    {
        m_tween = null;

        // Restoring is skipped before Awake, because m_transform and m_startPosition are not yet
        // set.
        if (m_isInit)
        {
            if (m_isWorldSpace)
            {
                m_transform.position = m_startPosition;
            }
            else
            {
                m_transform.localPosition = m_startPosition;
            }
        }
    }

    void Update()
    {
        if (m_tween == null)
        {
            return;
        }
        // A false result ends the run. When looping, the tween restarts from m_startPosition;
        // otherwise it is dropped.
        if (!m_tween.Update())
        {
            if (m_shouldLoop)
            {
                Play();
                return;
            }
            m_tween = null;
        }
    }

    public void Play()
    {
        m_tween = new Tween(this);
        m_tween.TweenPos(m_startPosition, m_targetPosition, m_transitionType, m_timeS * m_timeScale, m_delayS,
                gameObject.GetComponent<RectTransform>() != null);
    }
}
