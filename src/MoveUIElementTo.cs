/*
 * Slides the attached RectTransform's anchored position between a serialized start position and a
 * stop position using a Tween. Play and PlayFromTo move it forward, and PlayReverse moves it back.
 * While an animation runs, m_shouldUpdate is set and Update advances m_tween each frame until it
 * reports completion. Then _OnFinished clears the flag, calls FinishCallback with the direction,
 * and either destroys the component or plays a direction change that was queued while busy. The
 * stop position is taken from the element's anchored position the first time it is needed.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MoveUIElementTo : MonoBehaviour
{
    /// <summary>
    /// Called from _OnFinished with true when a reverse animation finished and false when a forward
    /// one did; null means no notification.
    /// </summary>
    public Action<bool> FinishCallback = null;

    [SerializeField] private float m_delayTimeS = 0.5f;
    [SerializeField] private float m_animationTimeS = 0.8f;

    /// <summary>
    /// Used by PlayReverse unless it is given a positive forced delay.
    /// </summary>
    [SerializeField] private float m_delayReverseTimeS = 0.5f;
    [SerializeField] private float m_animationReverseTimeS = 0.8f;

    /// <summary>
    /// Anchored position the forward animation starts from with a reset, and the reverse animation
    /// always returns to; PlayFromTo overwrites it.
    /// </summary>
    [SerializeField] private Vector2 m_startPosition = Vector2.zero;

    [SerializeField] private bool m_autoPlay = false;
    /// <summary>
    /// When true, the component destroys itself after any animation finishes, so a queued toggle
    /// never runs; OnDisable then also leaves the position where it is.
    /// </summary>
    [SerializeField] private bool m_shouldRemoveComponentOnFinished = true;
    [SerializeField] private bool m_shouldStopOnDisable = true;

    /// <summary>
    /// Running flag: Update advances m_tween only while it is set, and Play and PlayReverse queue a
    /// toggle instead of restarting while it is set.
    /// </summary>
    [SerializeField] private bool m_shouldUpdate = false;
    /// <summary>
    /// Direction of the current or last animation, passed to FinishCallback; OnEnable uses it to
    /// pick which end to snap to, and Stop clears it.
    /// </summary>
    [SerializeField] private bool m_isReversed = false;
    [SerializeField] private Transitions.Type m_transitionType = Transitions.Type.easeOutBounce;
    [SerializeField] private Transitions.Type m_transitionTypeReverse = Transitions.Type.easeInBack;

    private Tween m_tween = null;

    /// <summary>
    /// Set when Play is called during a reverse run, or PlayReverse during a forward run; after the
    /// run finishes, the opposite direction plays once, unless the component destroys itself.
    /// </summary>
    private bool m_hasPushedToggle = false;

    /// <summary>
    /// Null until first read by StopPosition or OnEnable; after that it changes only when
    /// PlayFromTo passes a new target.
    /// </summary>
    private Vector2? m_stopPosition = null;

    public bool IsPlaying => m_shouldUpdate;

    public float TotalAnimTimeS => m_delayTimeS + m_animationTimeS;
    public float TotalAnimTimeReverseS => m_delayReverseTimeS + m_animationReverseTimeS;

    /// <summary>
    /// The getter caches the anchored position on first access, so an element laid out at (0, 120)
    /// keeps returning to (0, 120) even after it has been moved.
    /// </summary>
    public Vector2 StopPosition
    {
        get
        {
            if(!m_stopPosition.HasValue)
            {
                m_stopPosition = GetComponent<RectTransform>().anchoredPosition;
            }

            return m_stopPosition.Value;
        }
        private set
        {
            m_stopPosition = value;
        }
    }

    private void OnEnable()
    {
        // A running animation is not snapped or restarted when the object is re-enabled.
        if(m_shouldUpdate)
        {
            return;
        }

        if(m_autoPlay)
        {
            Play(true);
        }
        else
        {
            // The stop position is captured before any reset, so the laid-out position becomes the
            // target rather than m_startPosition.
            RectTransform rt = GetComponent<RectTransform>();

            if(!m_stopPosition.HasValue)
            {
                m_stopPosition = rt.anchoredPosition;
            }

            if (m_isReversed)
            {
                ResetToStopPosition(rt);
            }
            else
            {
                ResetToStartPosition(rt);
            }
        }
    }

    private void OnDisable()
    {
        if(m_shouldStopOnDisable)
        {
            // With removal on finish enabled, the element stays where it is; otherwise it snaps to
            // the start position.
            Stop(!m_shouldRemoveComponentOnFinished);
        }
    }

    private void Update()
    {
        if(!m_shouldUpdate)
        {
            return;
        }

        // Tween.Update returns false once the tween is done, which ends the run through
        // _OnFinished.
        if(!m_tween.Update())
        {
            _OnFinished();
        }
    }

    public void Play()
    {
        Play(false);
    }

    public void Play(float overrideDelayS)
    {
        Play(false, overrideDelayS);
    }

    public void Play(bool shouldResetStartPosition)
    {
        Play(shouldResetStartPosition, float.NaN);
    }

    /// <summary>
    /// NaN in overrideDelayS means m_delayTimeS is used. If a run is active, a call during a
    /// reverse run only queues a forward replay, and a call during a forward run is ignored.
    /// </summary>
    public void Play(bool shouldResetStartPosition, float overrideDelayS)
    {
        if (m_shouldUpdate)
        {
            if (m_isReversed)
            {
                m_hasPushedToggle = true;
            }

            return;
        }

        m_tween = new Tween(this);

        Vector2 stopPosition = StopPosition;

        // True tweens from m_startPosition; false tweens from wherever the element currently is to
        // the stop position.
        if (shouldResetStartPosition)
        {
            m_tween.TweenPos(m_startPosition, stopPosition, m_transitionType, m_animationTimeS, float.IsNaN(overrideDelayS) ? m_delayTimeS : overrideDelayS, true);
        }
        else
        {
            m_tween.TweenPos(stopPosition, m_transitionType, m_animationTimeS, float.IsNaN(overrideDelayS) ? m_delayTimeS : overrideDelayS, true);
        }

        m_isReversed = false;
        m_shouldUpdate = true;
    }

    /// <summary>
    /// Snaps to fromPosition and optionally replaces the stop position, animation time and delay,
    /// with NaN keeping the current value; then it plays forward from the start. The overrides
    /// persist for later Play calls, and they still apply even if Play returns early because a run
    /// is active.
    /// </summary>
    public void PlayFromTo(Vector2 fromPosition, Vector2? toPosition = null, float animTimeS = float.NaN, float delayS = float.NaN)
    {
        RectTransform rt = GetComponent<RectTransform>();

        m_startPosition = fromPosition;
        ResetToStartPosition(rt);

        if (toPosition.HasValue)
        {
            StopPosition = toPosition.Value;
        }

        
        if (!float.IsNaN(animTimeS))
        {
            m_animationTimeS = animTimeS;
        }

        if (!float.IsNaN(delayS))
        {
            m_delayTimeS = delayS;
        }

        Play(true);
    }

    public void PlayReverse()
    {
        PlayReverse(-1.0f);
    }

    /// <summary>
    /// Sends the element back to m_startPosition from its current position. During a run, a call
    /// without shouldForce only queues a reverse after a forward run; with shouldForce, it replaces
    /// the running tween at once.
    /// </summary>
    public void PlayReverse(float forcedDelayS, bool shouldForce = false)
    {
        Vector2 startPosition;

        if (m_shouldUpdate)
        {
            if (!shouldForce)
            {
                if (m_isReversed == false)
                {
                    m_hasPushedToggle = true;
                }

                return;
            }
            else
            {
                startPosition = m_startPosition;
            }            
        }
        else
        {
            startPosition = m_startPosition;
        }

        // calc delay
        float delayS = (!float.IsNaN(forcedDelayS) && forcedDelayS > 0.0f) ? forcedDelayS : m_delayReverseTimeS;

        // init tween
        m_tween = new Tween(this);
        // The delay is forcedDelayS only when it is a positive number, so the -1 from
        // PlayReverse(), zero or NaN all fall back to m_delayReverseTimeS.
        m_tween.TweenPos(startPosition, m_transitionTypeReverse, m_animationReverseTimeS, delayS, true);

        m_isReversed = true;
        m_shouldUpdate = true;
    }

    /// <summary>
    /// Cancels without calling FinishCallback and leaves m_hasPushedToggle as it is; by default it
    /// snaps the element to the start position.
    /// </summary>
    public void Stop(bool shouldResetPosition = true)
    {
        m_shouldUpdate = false;
        m_isReversed = false;
        m_tween = null;

        if (shouldResetPosition)
        {
            ResetToStartPosition();
        }
    }

    public void ResetToStartPosition(RectTransform rectTransform = null)
    {
        if(rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        rectTransform.anchoredPosition = m_startPosition;
    }

    public void ResetToStopPosition(RectTransform rectTransform = null)
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        rectTransform.anchoredPosition = StopPosition;
    }

    // private methods
    private void _OnFinished()
    {
        // Cleared before the callback, so a callback can call Play or PlayReverse and start a new
        // run.
        m_shouldUpdate = false;

        if(FinishCallback != null)
        {
            FinishCallback(m_isReversed);
        }

        if(m_shouldRemoveComponentOnFinished)
        {
            // Destroy removes only this component, not its GameObject.
            Destroy(this);
        }
        else
        {
            if(m_hasPushedToggle)
            {
                m_hasPushedToggle = false;
                // m_isReversed still holds the finished direction, so the opposite one starts: a
                // finished reverse plays forward with the default delay, and a finished forward
                // plays reverse.
                _OnTogglePlayCommand(m_isReversed);
            }
        }
    }

    private void _OnTogglePlayCommand(bool wasReversed)
    {
        if(wasReversed)
        {
            Play();
        }
        else
        {
            PlayReverse();
        }
    }

}
