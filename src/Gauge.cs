/*
 * Animates the width of a bar image from a 0..1 PercentageValue set by other code. Update notices
 * when the value differs from the last one applied and starts a tween from the old width to the
 * new one, which calls _SetWidth each step. OnEnable and Reset snap the width instead of animating
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

//========================================
//ProgressionBar client that takes percentage input
public class Gauge : MonoBehaviour
{
    private float m_prevPCValue;
    private Vector2 m_sizeDelta;
    private RectTransform m_rectTransform;
    private Tween m_tween;

    [SerializeField] private Image m_progressionBarImage;
    /// <summary>
    /// These are the bar widths at 0 and at 1, and the value maps linearly between them. With these
    /// defaults, 0.5 gives a width of 177.
    /// </summary>
    [SerializeField] private Vector2 m_progressionBarSizeRange = new Vector2(42f, 312f);
    [SerializeField] private Transitions.Type m_animationTransitionType = Transitions.Type.easeOut;
    [SerializeField] private float m_animationTimeS = 0.5f;
    [SerializeField] private float m_animationDelayS = 0.0f;

    public float PercentageValue;
    private bool m_isInit;

    //=========================================
    void OnEnable()
    {
        _Init();
        _UpdateBar(true);
    }

    //=========================================
    void Update()
    {
        if (m_prevPCValue != PercentageValue)
        {
            _UpdateBar(false);
        }

        m_tween.Update();
    }

    //=========================================
    public void Reset()
    {
        // On the very first call, _Init already zeroes the values. After that they are zeroed here
        // and the bar is snapped.
        if (!_Init())
        {
            m_prevPCValue = PercentageValue = 0f;
            _UpdateBar(true);
        }
    }

    //=========================================
    private bool _Init()
    {
        if (m_isInit) return false;
        m_tween = new Tween(this);
        m_prevPCValue = PercentageValue = 0f;

        m_rectTransform = m_progressionBarImage.GetComponent<RectTransform>();
        m_sizeDelta = m_rectTransform.sizeDelta;
        m_isInit = true;
        return true;
    }

    private void _UpdateBar(bool shouldForce)
    {
        // Clamping both keeps out-of-range input on the bar. For example, 1.4 is treated as 1,
        // which gives a width of 312.
        m_prevPCValue = Mathf.Clamp01(m_prevPCValue);
        PercentageValue = Mathf.Clamp01(PercentageValue);

        var width = Mathf.Lerp(m_progressionBarSizeRange.x, m_progressionBarSizeRange.y, PercentageValue);
        if (shouldForce)
        {
            _SetWidth(width);
            m_prevPCValue = PercentageValue;
            return;
        }

        m_tween.TweenFunctionFloat(_SetWidth, Mathf.Lerp(m_progressionBarSizeRange.x, m_progressionBarSizeRange.y, m_prevPCValue), width, m_animationTransitionType, m_animationTimeS, m_animationDelayS);

        // Recording the applied value stops Update from starting another tween on the next frame.
        m_prevPCValue = PercentageValue;
    }

    //=========================================
    private void _SetWidth(float width)
    {
        // Only x changes; the height cached in _Init is written back with it.
        m_sizeDelta.x = width;
        m_rectTransform.sizeDelta = m_sizeDelta;
    }
}
