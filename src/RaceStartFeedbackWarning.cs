/*
 * Shows a race-start warning driven by the race state from GameplayManager. Before the target
 * state the widget stays at zero scale and zero alpha. Once the target state is reached, Update
 * scales and fades it in at its original parent, moves it under a target RectTransform toward a
 * corner while shrinking it, holds it for a countdown, then fades it out and deactivates it. The
 * three tween fields act as the state machine: at most one of scale or move exists at a time, and
 * a fade cancels both. MovedCallback fires once after the move ends.
 */
using UnityEngine;
using System;
using AlvaRen.Common.Protocol;
using TMPro;

public class RaceStartFeedbackWarning : MonoBehaviour
{
    /// <summary>
    /// Corner of the target rect the widget moves toward; Middle leaves the target offset at zero.
    /// </summary>
    public enum ReferencePosition : byte
    {
        Middle,
        TopLeft,
        TopRight,
        BotLeft,
        BotRight
    }

    /// <summary>
    /// Invoked on the first frame after the move tween reports finished, then cleared, so it fires
    /// at most once per assignment.
    /// </summary>
    public Action MovedCallback;

    /// <summary>
    /// Earlier race states keep the widget reset every frame. Later states fade it out, and
    /// OnEnable deactivates it if the race is already past this state.
    /// </summary>
    [SerializeField]
    private RaceStateIDs m_targetRaceID = RaceStateIDs.Warning;

    [SerializeField]
    private ReferencePosition m_targetReferencePosition = ReferencePosition.TopLeft;

    [SerializeField]
    private RectTransform m_targetRectTransform;

    /// <summary>
    /// Countdown that starts only after the move finishes; Reset restores it.
    /// </summary>
    [SerializeField]
    private float m_maxDisplayTimeS = 10f;
    private float m_currentDisplayTimeRemainingS;

    [SerializeField]
    private TextAlignmentOptions m_startTextAnchor = TextAlignmentOptions.Center;

    [SerializeField]
    private TextAlignmentOptions m_endTextAnchor = TextAlignmentOptions.Center;

    /// <summary>
    /// Offsets by half the widget's own sizeDelta toward the chosen corner, then applies the factor
    /// the move shrinks the widget to. For example, size (200,100), TopLeft and scale 0.5 give
    /// (100,-50)*0.5 = (50,-25).
    /// </summary>
    private Vector2 _TargetPos
    {
        get
        {
            var targetPos = Vector2.zero;
            if (m_targetReferencePosition == ReferencePosition.TopLeft || m_targetReferencePosition == ReferencePosition.BotLeft)
            {
                targetPos.x += m_rectTransform.sizeDelta.x * 0.5f;
            }
            else if (m_targetReferencePosition == ReferencePosition.TopRight || m_targetReferencePosition == ReferencePosition.BotRight)
            {
                targetPos.x -= m_rectTransform.sizeDelta.x * 0.5f;
            }

            if (m_targetReferencePosition == ReferencePosition.TopLeft || m_targetReferencePosition == ReferencePosition.TopRight)
            {
                targetPos.y -= m_rectTransform.sizeDelta.y * 0.5f;
            }
            else if (m_targetReferencePosition == ReferencePosition.BotLeft || m_targetReferencePosition == ReferencePosition.BotRight)
            {
                targetPos.y += m_rectTransform.sizeDelta.y * 0.5f;
            }

            targetPos *= m_moveTargetScale;
            return targetPos;
        }
    }

    /// <summary>
    /// Parent captured in Awake; scale-in and reset always re-centre the widget under it.
    /// </summary>
    private RectTransform m_origRectTransform = null;
    private RectTransform m_rectTransform = null;
    private UnityEngine.UI.Image[] m_images = null;
    private TextMeshProUGUI[] m_texts = null;

    /// <summary>
    /// Null means the tween is not running.
    /// </summary>
    private Tween m_scaleTween = null;
    private Tween m_moveTween = null;
    private Tween m_fadeTween = null;

    [Header("Scale")]
    [SerializeField]
    private float m_scaleTweenTimeS = 0.5f;
    [SerializeField]
    private float m_scaleTweenDelayTimeS = 0f;
    [SerializeField]
    private Transitions.Type m_scaleTweenTransition = Transitions.Type.easeOut;

    [Header("Move")]
    [SerializeField]
    private float m_moveTweenTimeS = 0.5f;
    [SerializeField]
    private float m_moveTweenDelayTimeS = 1f;
    [SerializeField]
    private Transitions.Type m_moveTweenTransition = Transitions.Type.easeOut;
    [SerializeField]
    private float m_moveTargetScale = 0.5f;
    [SerializeField, Range(0f, 1f)]
    private float m_moveTargetAlpha = 1f;

    [Header("Fade")]
    [SerializeField]
    private float m_fadeTweenTimeS = 0.5f;
    [SerializeField]
    private float m_fadeTweenDelayTimeS = 0f;
    [SerializeField]
    private Transitions.Type m_fadeTweenTransition = Transitions.Type.easeIn;

    /// <summary>
    /// The child lookups run once, so images or texts added later are never faded.
    /// </summary>
    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_images = GetComponentsInChildren<UnityEngine.UI.Image>();
        m_texts = GetComponentsInChildren<TextMeshProUGUI>();
        m_origRectTransform = m_rectTransform.parent as RectTransform;
    }

    private void OnEnable()
    {
        // Resetting before the state check leaves an immediately deactivated widget already
        // hidden.
        _Reset();

        var manager = GameplayManager.Instance;
        // The ordering comparison relies on the declared order of RaceStateIDs values.
        if (manager == null || manager.RaceState > m_targetRaceID)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    private void Update()
    {
        var manager = GameplayManager.Instance;
        if (manager == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (manager.RaceState < m_targetRaceID)
        {
            _Reset();
            return;
        }

        // An existing fade keeps running to the end unless the race state drops back before the
        // target, which resets everything above.
        var doFadeOut = m_fadeTween != null || manager.RaceState > m_targetRaceID;
        // The display countdown only ticks after the move has finished and while no fade is
        // pending.
        if (!doFadeOut && m_moveTween != null && m_moveTween.IsFinished)
        {
            m_currentDisplayTimeRemainingS -= Time.deltaTime;
            if (m_currentDisplayTimeRemainingS <= 0f)
            {
                doFadeOut = true;
                m_currentDisplayTimeRemainingS = 0f;
            }
        }

        if (doFadeOut)
        {
            _CancelScaleTween();
            _CancelMoveTween();

            if (m_fadeTween == null)
            {
                _InitFadeTween();
            }

            if (!m_fadeTween.Update())
            {
                gameObject.SetActive(false);
            }

            return;
        }

        // Both tweens being null is the starting point after a reset.
        if (m_scaleTween == null && m_moveTween == null)
        {
            _InitScaleTween();
        }

        if (m_scaleTween != null)
        {
            // When the scale tween ends, the move starts in the same frame; until then alpha
            // follows the scale tween's Percent, so the widget fades in as it grows.
            if (!m_scaleTween.Update())
            {
                _CancelScaleTween();
                _InitMoveTween();
            }
            else
            {
                _SetAlpha(m_scaleTween.Percent);
            }
        }
        else if (m_moveTween != null)
        {
            if (m_moveTween.Update())
            {
                // With m_moveTargetScale 0.5 and Percent 0.5, the scale is 1 - 0.5*0.5 = 0.75;
                // alpha interpolates toward m_moveTargetAlpha the same way.
                var deltaScale = 1f - m_moveTargetScale;
                m_rectTransform.localScale = Vector3.one * (1f - deltaScale * m_moveTween.Percent);

                var deltaAlpha = 1f - m_moveTargetAlpha;
                _SetAlpha(1f - deltaAlpha * m_moveTween.Percent);
            }
            else if (MovedCallback != null)
            {
                MovedCallback();
                MovedCallback = null;
            }
        }
    }

    /// <summary>
    /// Snaps to the corner only when no scale tween exists and the move is finished or never
    /// started. The this == null test uses Unity's destroyed-object comparison.
    /// </summary>
    public void ForceTargetPos()
    {
        if (this == null)
        {
            return;
        }

        if (m_scaleTween != null)
        {
            return;
        }

        if (m_moveTween != null && !m_moveTween.IsFinished)
        {
            return;
        }

        m_rectTransform.anchoredPosition = _TargetPos;
    }

    private void _InitScaleTween()
    {
        _CancelScaleTween();

        m_rectTransform.SetParent(m_origRectTransform, false);
        m_rectTransform.anchoredPosition = Vector2.zero;

        m_rectTransform.localScale = Vector3.zero;
        _SetAlpha(0f);

        m_scaleTween = new Tween(this);
        m_scaleTween.TweenScale(Vector3.one, m_scaleTweenTransition, m_scaleTweenTimeS, m_scaleTweenDelayTimeS);
    }

    private void _InitMoveTween()
    {
        _CancelMoveTween();

        // Re-centring under the original parent first, then reparenting with world position kept,
        // makes the move start where the scale-in left the widget on screen.
        m_rectTransform.SetParent(m_origRectTransform, false);
        m_rectTransform.anchoredPosition = Vector2.zero;

        m_rectTransform.SetParent(m_targetRectTransform, true);
        m_rectTransform.localScale = Vector3.one;
        _SetAlpha(1f);

        m_moveTween = new Tween(this);
        m_moveTween.TweenPos(_TargetPos, m_moveTweenTransition, m_moveTweenTimeS, m_moveTweenDelayTimeS);
    }

    private void _InitFadeTween()
    {
        _CancelFadeTween();

        // The fade starts from the current alpha of the first image, else the first text, else 1.
        // This way it continues from m_moveTargetAlpha rather than jumping.
        var origAlpha = m_images == null || m_images.Length == 0 || m_images[0] == null ? m_texts == null || m_texts.Length == 0 || m_texts[0] == null ? 1f : m_texts[0].color.a : m_images[0].color.a;

        m_fadeTween = new Tween(this);
        m_fadeTween.TweenFunctionFloat(_SetAlpha, origAlpha, 0f, m_fadeTweenTransition, m_fadeTweenTimeS, m_fadeTweenDelayTimeS);
    }

    private void _CancelScaleTween()
    {
        if (m_scaleTween != null)
        {
            m_scaleTween.Destroy();
            m_scaleTween = null;
        }
    }
    private void _CancelMoveTween()
    {
        if (m_moveTween != null)
        {
            m_moveTween.Destroy();
            m_moveTween = null;
        }
    }
    private void _CancelFadeTween()
    {
        if (m_fadeTween != null)
        {
            m_fadeTween.Destroy();
            m_fadeTween = null;
        }
    }

    /// <summary>
    /// Restores the countdown, cancels all tweens, and hides the widget. Reparenting happens only
    /// while active and enabled; scale and alpha are cleared either way.
    /// </summary>
    private void _Reset()
    {
        m_currentDisplayTimeRemainingS = m_maxDisplayTimeS;

        _CancelScaleTween();
        _CancelMoveTween();
        _CancelFadeTween();

        if (isActiveAndEnabled)
        {
            m_rectTransform.SetParent(m_origRectTransform, false);
            m_rectTransform.anchoredPosition = Vector2.zero;
        }
        m_rectTransform.localScale = Vector3.zero;
        _SetAlpha(0f);
    }

    /// <summary>
    /// Replaces only the alpha channel on every cached image and text, skipping destroyed entries.
    /// </summary>
    private void _SetAlpha(float alpha)
    {
        var count = m_images != null ? m_images.Length : 0;
        for (var i = 0; i < count; ++i)
        {
            var image = m_images[i];
            if (image == null)
            {
                continue;
            }

            Color newColor = image.color;
            newColor.a = alpha;
            image.color = newColor;
        }

        count = m_texts != null ? m_texts.Length : 0;
        for (var i = 0; i < count; ++i)
        {
            var text = m_texts[i];
            if (text == null)
            {
                continue;
            }

            Color newColor = text.color;
            newColor.a = alpha;
            text.color = newColor;
        }
    }
}
