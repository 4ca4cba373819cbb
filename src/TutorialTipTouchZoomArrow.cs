/*
 * Fades an arrow Image in and out in an endless loop, with a Tween driven from Update. OnEnable
 * sets alpha to zero and starts a fade-in. When a tween ends, Update starts a fade-out if the
 * image is still visible, or calls OnEnable again to restart once it has faded. Alpha is scaled
 * against the colour alpha captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class TutorialTipTouchZoomArrow : MonoBehaviour
{
    [SerializeField] float m_delayS = 0.1f;
    [SerializeField] float m_timeSWithoutDelay = 1f;
    [SerializeField] Transitions.Type m_transitionType = Transitions.Type.easeOut;

    Image m_image;
    float m_targetAlpha;
    Tween m_fadeTween;


    void Awake()
    {
        m_image = GetComponent<Image>();
        m_targetAlpha = m_image.color.a;
        m_fadeTween = new Tween(gameObject);
    }


    void OnEnable()
    {
        _UpdateAlphaRatio(0f);
        m_fadeTween = new Tween(gameObject);
        // With the defaults the two timing arguments are 1 - 0.1 = 0.9 and 0.1.
        m_fadeTween.TweenFunctionFloat(_UpdateAlphaRatio, 0f, 1f, m_transitionType, m_timeSWithoutDelay - m_delayS, m_delayS);
    }


    void Update()
    {
        if (!m_fadeTween.Update())
        {
            // The 0.001 threshold tells which phase just ended: a visible image means the fade-in
            // finished, a near-zero alpha means the fade-out did.
            if (m_image.color.a > .001f)
            {
                // With the defaults the last argument is 0.1 + 1 = 1.1, against 0.1 for the
                // fade-in.
                m_fadeTween.TweenFunctionFloat(_UpdateAlphaRatio, 1f, 0f, m_transitionType,
                    m_timeSWithoutDelay - m_delayS, m_delayS + m_timeSWithoutDelay);
            }
            else
            {
                OnEnable();
            }
        }
    }


    /// <summary>
    /// Scales a 0 to 1 ratio by the alpha stored in Awake; a stored alpha of 0.8 and a ratio of 0.5
    /// give 0.4.
    /// </summary>
    void _UpdateAlphaRatio(float ratio)
    {
        var newColor = m_image.color;
        newColor.a = ratio * m_targetAlpha;
        m_image.color = newColor;
    }
}
