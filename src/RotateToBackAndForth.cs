/*
 * Rotates the object's local Euler angles forth and back between its original orientation and a
 * target, with separate easing per leg. m_isRunning gates Update, m_forth tracks the leg, and
 * m_shouldPlay tells looping apart from a requested stop. A stop lets the cycle end at the
 * original angles; then _OnStopped clears m_isRunning and calls StopCallback. OnDisable snaps back
 * through _Reset without calling it.
 */
using System;
using UnityEngine;

public class RotateToBackAndForth : MonoBehaviour
{
    [System.Serializable]
    public struct MoveSettings
    {
        public Vector3 TargetRotation;
        public Transitions.Type TransitionTypeForth;
        public Transitions.Type TransitionTypeBack;
        [Range(0f, 10f)] public float MoveTimeS;

        public MoveSettings(Vector3 targetPosition, Transitions.Type transitionTypeForth, Transitions.Type transitionTypeBack,
                float moveTimeS)
        {
            TargetRotation = targetPosition;
            TransitionTypeForth = transitionTypeForth;
            TransitionTypeBack = transitionTypeBack;
            MoveTimeS = moveTimeS;
        }
    }

    /// <summary>
    /// The callback is kept after it fires, so it runs again on later stops. Stop with no argument
    /// keeps the current one.
    /// </summary>
    public Action StopCallback;

    [SerializeField] bool m_autoPlay;
    [SerializeField] MoveSettings m_moveSettings;

    Tween m_tweenMove;
    Vector3 m_origRotation;
    Transform m_transform;
    bool m_isRunning;
    bool m_shouldPlay;
    bool m_forth;

    void Awake()
    {
        m_tweenMove = new Tween(gameObject);
        // A RectTransform is required on the same object, because its local Euler angles become
        // the original rotation.
        m_origRotation = (m_transform = GetComponent<RectTransform>()).localEulerAngles;

        _Reset();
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
        _Reset();
    }

    void Update()
    {
        if (!m_isRunning)
        {
            return;
        }

        if (!m_tweenMove.Update())
        {
            // m_forth being false means a back leg just ended. If a stop was requested, the run
            // ends at the original rotation; a stop made during a forth leg still plays the back
            // leg first.
            if (!m_shouldPlay && !m_forth)
            {
                _OnStopped();
                return;
            }

            m_forth = !m_forth;

            if (m_forth)
            {
                m_tweenMove.TweenRotation(m_origRotation, m_moveSettings.TargetRotation,
                        m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS);
            }
            else
            {
                m_tweenMove.TweenRotation(m_moveSettings.TargetRotation, m_origRotation,
                        m_moveSettings.TransitionTypeBack, m_moveSettings.MoveTimeS);
            }
        }
    }

    public void Play()
    {
        // Play during a pending stop clears the stop request, and the cycle keeps going.
        if (m_isRunning && m_shouldPlay)
        {
            return;
        }

        m_isRunning = true;
        m_shouldPlay = true;
        Update();
    }

    public void Stop(Action callback = null)
    {
        if (callback != null)
        {
            StopCallback = callback;
        }

        // Stop sets m_shouldPlay to false; Update then calls _OnStopped once the rotation has
        // returned to its original orientation.
        if (m_isRunning && !m_shouldPlay)
        {
            return;
        }

        // Stop on an idle, freshly reset component starts it, so a forth leg and a back leg play
        // before _OnStopped.
        m_isRunning = true;
        m_shouldPlay = false;
        Update();
    }

    void _Reset()
    {
        m_transform.localEulerAngles = m_origRotation;

        m_forth = true;
        m_tweenMove.TweenRotation(m_origRotation, m_moveSettings.TargetRotation, m_moveSettings.TransitionTypeForth,
                m_moveSettings.MoveTimeS);
    }

    void _OnStopped()
    {
        m_isRunning = false;

        if (StopCallback != null)
        {
            StopCallback();
        }
    }
}
