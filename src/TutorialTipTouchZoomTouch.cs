/*
 * Animates a touch indicator that slides horizontally to its laid-out position while fading in,
 * then fades out and repeats. Awake keeps the laid-out x as the stop point and moves the element
 * m_courseX toward x = 0 to get the start point. Update runs the position tween and the alpha
 * tween together. When the slide ends it schedules a fade-out and drops the position tween; when
 * that fade ends, OnEnable restarts the loop.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTipTouchZoomTouch : MonoBehaviour
{
    [SerializeField] float m_courseX = 160f;
    [SerializeField] float m_timeS = 0.5f;
    [SerializeField] TutorialTipTouchZoomArrow[] m_arrows;

    float m_stopPositionX;
    float m_startPositionX;
    RectTransform m_rectTransform;
    Tween m_tweenPos;
    Tween m_tweenAlpha;
    Image m_image;


    void Awake()
    {
        m_image = GetComponent<Image>();
        m_rectTransform = GetComponent<RectTransform>();
        var pos = m_rectTransform.anchoredPosition;
        m_stopPositionX = pos.x;
        // A stop x of -200 with the default course of 160 gives a start of -40, and a stop of 200
        // gives 40. A stop of exactly 0 counts as non-negative and starts at -160.
        pos.x = m_startPositionX = m_stopPositionX < 0 ? m_stopPositionX + m_courseX : m_stopPositionX - m_courseX;
        m_rectTransform.anchoredPosition = pos;
    }


    void OnEnable()
    {
        m_rectTransform.anchoredPosition = new Vector2(m_startPositionX, m_rectTransform.anchoredPosition.y);
        m_tweenPos = new Tween(gameObject);
        m_tweenPos.TweenPos(new Vector2(m_stopPositionX, m_rectTransform.anchoredPosition.y), Transitions.Type.easeOut, m_timeS, 0f, true);
        m_tweenAlpha = new Tween(gameObject);
        // The fade-in takes half the slide time, 0.25 with the default 0.5.
        m_tweenAlpha.TweenFunctionFloat(_UpdateAlpha, 0f, 1f, Transitions.Type.easeOut, m_timeS * .5f, 0f);
    }


    void Update()
    {
        if (m_tweenPos != null)
        {
            // The alpha tween advances only while the slide is still running.
            if (m_tweenPos.Update())
            {
                m_tweenAlpha.Update();
            }
            else
            {
                m_tweenAlpha.TweenFunctionFloat(_UpdateAlpha, 1f, 0f, Transitions.Type.easeOut, m_timeS, m_timeS);
                // Clearing the position tween sends later frames to the fade-out branch below
                // until OnEnable creates a new one.
                m_tweenPos = null;
            }
            return;
        }
        if (!m_tweenAlpha.Update())
        {
            OnEnable();
        }
    }


    void _UpdateAlpha(float value)
    {
        var newColor = m_image.color;
        newColor.a = value;
        m_image.color = newColor;
    }
}
