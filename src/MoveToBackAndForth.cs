/*
 * Moves the object back and forth between its starting position and a target, with separate easing
 * and delay per leg. It uses the anchored position for a RectTransform and the local position
 * otherwise. m_isRunning gates Update and m_forth tracks the current leg. Stop snaps back to the
 * start and primes the tween for a forth leg, which Play then starts.
 */
using UnityEngine;

public class MoveToBackAndForth : MonoBehaviour
{
    [System.Serializable]
    public struct MoveSettings
    {
        public Vector3 TargetPosition;
        public Transitions.Type TransitionTypeForth;
        public Transitions.Type TransitionTypeBack;
        [Range(0f, 10f)] public float MoveTimeS;
        [Range(0f, 100f)] public float DelaySForth;
        [Range(0f, 100f)] public float DelaySBack;
        public bool ShouldPlayOnce;
    }

    [SerializeField] bool m_autoPlay;
    [SerializeField] MoveSettings m_moveSettings;

    Tween m_tweenMove;
    Vector3 m_origPosition;
    RectTransform m_rectTransform;
    Transform m_transform;
    bool m_isRunning;
    bool m_forth;

    void Awake()
    {
        m_tweenMove = new Tween(gameObject);
        m_rectTransform = GetComponent<RectTransform>();
        m_transform = transform;
        // The Vector2 anchored position is widened to a Vector3 with z of 0.
        m_origPosition = m_rectTransform != null ? (Vector3) m_rectTransform.anchoredPosition : transform.localPosition;

        // Stop in Awake primes the first forth tween before OnEnable can autoplay.
        Stop();
    }

    void OnEnable()
    {
        if (m_autoPlay)
        {
            Play();
        }
    }

    void OnDisable()
    {
        Stop();
    }

    void Update()
    {
        if (!m_isRunning)
        {
            return;
        }

        if (!m_tweenMove.Update())
        {
            // ShouldPlayOnce ends the run only after a back leg, so one full forth-and-back cycle
            // plays before the object is reset.
            if (m_moveSettings.ShouldPlayOnce && !m_forth)
            {
                Stop();
                return;
            }

            m_forth = !m_forth;

            if (m_forth)
            {
                m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth,
                        m_moveSettings.MoveTimeS, m_moveSettings.DelaySForth, m_rectTransform != null);
            }
            else
            {
                m_tweenMove.TweenPos(m_origPosition, m_moveSettings.TransitionTypeBack,
                        m_moveSettings.MoveTimeS, m_moveSettings.DelaySBack, m_rectTransform != null);
            }
        }
    }

    public void Play()
    {
        // A second Play while running is ignored, so the current leg is not restarted.
        if (m_isRunning)
        {
            return;
        }

        m_isRunning = true;
        // Calling Update at once updates the primed tween within this same call.
        Update();
    }

    public void Stop()
    {
        m_isRunning = false;
        _Reset();
    }

    void _Reset()
    {
        if (m_rectTransform != null)
        {
            m_rectTransform.anchoredPosition = m_origPosition;
        }
        else if (m_transform != null)
        {
            m_transform.localPosition = m_origPosition;
        }
        m_forth = true;

        if (m_tweenMove != null)
        {
            m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth,
                    m_moveSettings.MoveTimeS, m_moveSettings.DelaySForth, m_rectTransform != null);
        }
    }
}
