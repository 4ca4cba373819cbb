/*
 * Drives one gauge dot: filling shows it with a bump and a fade. In the extra state, its inner
 * color blends each frame from the base color toward the extra color by the extra animation's
 * ratio. Play and Stop share the filled and extra flags, and disabling settles the dot into its
 * final look.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarinaGaugeDot : MonoBehaviour
{
    [SerializeField]
    Bump m_bumpAnim;

    [SerializeField]
    FadeInOnEnable m_fadeAnim;

    [SerializeField]
    Image m_innerImage;

    [SerializeField]
    Bump m_extraAnim;

    Color m_extraColor;
    Color m_color;

    Color _InnerColor { get { return m_innerImage.color; } set { m_innerImage.color = value; } }

    bool m_isFilled;
    bool m_isExtra;

    void Start()
    {
        Reset();
    }

    void OnEnable()
    {
        if (m_isExtra && m_extraAnim != null)
        {
            m_extraAnim.Play();
        }
    }

    void Update()
    {
        if (!m_isExtra || m_extraAnim == null)
        {
            return;
        }

        // Ratio 0 gives the base color from SetColors and 1 gives the extra color.
        _InnerColor = Color.Lerp(m_color, m_extraColor, m_extraAnim.Ratio);
    }

    void OnDisable()
    {
        // Keeps the extra flag, so OnEnable restarts the extra animation when the dot reappears.
        Stop(false, false);
    }

    public void Reset()
    {
        m_bumpAnim.IsEnabled = false;
        m_fadeAnim.IsEnabled = false;
        m_fadeAnim.Hide(true);
        m_isFilled = false;
    }

    public void SetColors(Color baseColor, Color extraColor)
    {
        m_extraColor = extraColor;
        _InnerColor = m_color = baseColor;
    }

    public void Play(bool isFilled, bool shouldAnimate = true, bool isExtra = false)
    {
        m_isExtra = isExtra;

        // With no animation asked and no change in fill, only the extra animation is toggled and
        // the fill visuals stay.
        if (!shouldAnimate && isFilled == m_isFilled)
        {
            if (m_extraAnim != null)
            {
                m_extraAnim.IsEnabled = isExtra;
            }

            return;
        }

        // Settles the dot to its old fill first; passing false keeps the extra flag just set
        // above.
        Stop(false, false);

        if (m_extraAnim != null)
        {
            m_extraAnim.IsEnabled = isExtra;
        }

        m_isFilled = isFilled;

        if (!isFilled)
        {
            return;
        }

        if (!shouldAnimate)
        {
            m_bumpAnim.IsEnabled = false;
            m_fadeAnim.Show(true);
            m_fadeAnim.IsEnabled = false;
            return;
        }

        m_bumpAnim.Play();

        m_fadeAnim.IsEnabled = true;
        m_fadeAnim.Show(false);
    }

    public void Stop(bool shouldReset, bool shouldResetExtra = true)
    {
        if (shouldResetExtra)
        {
            m_isExtra = false;
            // The extra anim is optional, as in the uses above.
            if (m_extraAnim != null)
            {
                m_extraAnim.IsEnabled = false;
            }
        }

        // An unfilled dot is fully reset; a filled one snaps to its shown state with both
        // animations off.
        if (shouldReset || !m_isFilled)
        {
            Reset();
            return;
        }

        m_bumpAnim.IsEnabled = false;
        m_fadeAnim.Show(true);
        m_fadeAnim.IsEnabled = false;
    }
}
