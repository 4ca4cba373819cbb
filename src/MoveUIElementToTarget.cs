/*
 * Tweens this element from the local position it had when first read to the local position of
 * m_target, playing on enable by default and snapping back to the origin on disable. Both
 * endpoints are cached on first access, so moving either object later does not change the path.
 * Update advances the tween until it finishes and then clears it, which is what allows another
 * Play.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MoveUIElementToTarget : MonoBehaviour
{
    [SerializeField] private RectTransform m_target = null;
    [SerializeField] private Transitions.Type m_transitionType = Transitions.Type.easeInBack;
    [SerializeField] [Range(0.0f, 10.0f)] private float m_animationTimeS = 1.0f;
    [SerializeField] [Range(0.0f, 10.0f)] private float m_delayTimeS = 0.5f;

    [SerializeField] private bool m_autoPlay = true;

    private Tween m_tween = null;

    // Positions
    private Vector3? m_positionFrom = null;
    private Vector3? m_positionTo = null;

    private RectTransform m_rectTransform = null;

    /// <summary>
    /// Caches the GetComponent lookup; a missing RectTransform makes later accesses fail.
    /// </summary>
    private RectTransform _RectTransform
    {
        get
        {
            if(m_rectTransform == null)
            {
                m_rectTransform = GetComponent<RectTransform>();
            }

            return m_rectTransform;
        }
    }

    private Vector3 _PositionFrom
    {
        get
        {
            if (!m_positionFrom.HasValue)
            {
                m_positionFrom = _RectTransform.localPosition;
            }

            return m_positionFrom.Value;
        }
    }

    private Vector3 _PositionTo
    {
        get
        {
            if (!m_positionTo.HasValue)
            {
                // localPosition is relative to m_target's own parent, and it is cached on first
                // read.
                m_positionTo = m_target.localPosition;
            }
            return m_positionTo.Value;
        }
    }

    private void OnEnable()
    {
        if(m_autoPlay)
        {
            Play();
        }
    }

    private void OnDisable()
    {
        _Reset();
    }

    private void Update()
    {
        if(m_tween != null)
        {
            if(!m_tween.Update())
            {
                m_tween = null;
            }
        }
    }

    // public
    public void Play()
    {
        Play(_PositionFrom);
    }

    public void Play(Vector3 from)
    {
        // Ignored while a tween is running; nothing is queued.
        if(m_tween != null)
        {
            return;
        }

        Vector3 to = _PositionTo;
        
        // Assigning the Vector3 to the Vector2 anchoredPosition drops z.
        _RectTransform.anchoredPosition = from;

        m_tween = new Tween(gameObject);
        m_tween.TweenPos(from, to, m_transitionType, m_animationTimeS, m_delayTimeS, false);
    }

    // private
    private void _Reset()
    {
        m_tween = null;

        // Nothing is restored if the start position was never read.
        if(m_positionFrom.HasValue)
        {
            _RectTransform.anchoredPosition = m_positionFrom.Value;
        }
    }
}
