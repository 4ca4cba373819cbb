/*
 * Animates an up/down key pair so the two keys take turns looking pressed every half second. A
 * pressed key gets the down sprite, its arrow shifts by the offset, and both shrink to 95%. Awake
 * records the arrows' home positions. OnEnable restores sprites and positions and restarts the
 * timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTipZoomKeys : MonoBehaviour
{
    [SerializeField]
    private Image m_imageKeyUp;

    [SerializeField]
    private Image m_imageKeyDown;

    [SerializeField]
    private RectTransform m_arrowKeyUp;

    [SerializeField]
    private RectTransform m_arrowKeyDown;

    [SerializeField]
    private Sprite m_downSprite;

    [SerializeField]
    private Vector2 m_arrowUpOffset;

    [SerializeField]
    private Vector2 m_arrowDownOffset;

    /// <summary>
    /// Seconds between alternations.
    /// </summary>
    private float m_alternanceTimeS = 0.5f;

    private Vector2 m_arrowUpOrigPos;

    private Vector2 m_arrowDownOrigPos;

    private float m_remainingTimeS;

    /// <summary>
    /// Chooses which key looks pressed on the next toggle; it flips after every toggle.
    /// </summary>
    private bool even;

    private void Awake()
    {
        // Home positions are read once here. The offsets are always applied relative to these.
        m_arrowUpOrigPos = m_arrowKeyUp.anchoredPosition;
        m_arrowDownOrigPos = m_arrowKeyDown.anchoredPosition;
    }

    private void OnEnable()
    {
        m_remainingTimeS = m_alternanceTimeS;

        // A null overrideSprite falls back to the image's normal sprite, so both keys show
        // released.
        m_imageKeyUp.overrideSprite = null;
        m_imageKeyDown.overrideSprite = null;

        m_arrowKeyUp.anchoredPosition = m_arrowUpOrigPos;
        m_arrowKeyDown.anchoredPosition = m_arrowDownOrigPos;
    }

    private void Update()
    {
        m_remainingTimeS -= Time.deltaTime;
        if (m_remainingTimeS > 0.0f)
            return;

        // Whole periods are added back so the phase is kept after a long frame, and only one
        // toggle happens per frame. Example: 0.5 - 1.2 gives -0.7, then -0.2, then 0.3.
        while (m_remainingTimeS < 0.0f)
        {
            m_remainingTimeS += m_alternanceTimeS;
        }

        if (!even)
        {
            m_imageKeyUp.overrideSprite = m_downSprite;
            m_arrowKeyUp.anchoredPosition = m_arrowUpOrigPos + m_arrowUpOffset;
            m_arrowKeyUp.localScale = Vector3.one * 0.95f;
            // The key image copies the arrow's scale, so the key and its arrow shrink together.
            m_imageKeyUp.transform.localScale = m_arrowKeyUp.localScale;

            m_imageKeyDown.overrideSprite = null;
            m_arrowKeyDown.anchoredPosition = m_arrowDownOrigPos;
            m_arrowKeyDown.localScale = Vector3.one;
            m_imageKeyDown.transform.localScale = m_arrowKeyDown.localScale;
        }
        else
        {
            m_imageKeyUp.overrideSprite = null;
            m_arrowKeyUp.anchoredPosition = m_arrowUpOrigPos;
            m_arrowKeyUp.localScale = Vector3.one;
            m_imageKeyUp.transform.localScale = m_arrowKeyUp.localScale;

            m_imageKeyDown.overrideSprite = m_downSprite;
            m_arrowKeyDown.anchoredPosition = m_arrowDownOrigPos + m_arrowDownOffset;
            m_arrowKeyDown.localScale = Vector3.one * 0.95f;
            m_imageKeyDown.transform.localScale = m_arrowKeyDown.localScale;
        }
        even = !even;
    }
}
