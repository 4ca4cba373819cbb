/*
 * One line of the lobby chat: author name, message text, optional certified badge, a relative time
 * label, and a separator on every line after the first in its container. Init fills these once.
 * The owner calls RefreshTime again to update the elapsed time. SetAlpha fades the whole line
 * through a CanvasGroup that is added on demand.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyChatLine : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI pseudo = null;
    [SerializeField] private GameObject imageCertified = null;
    [SerializeField] private TextMeshProUGUI text = null;
    [SerializeField] private TextMeshProUGUI date = null;
    [SerializeField] private GameObject separator = null;
    [SerializeField] private Color ownPseudoColor;
    [SerializeField] private Color otherPseudoColor;
    [SerializeField] private CanvasGroup m_canvasGroup;
    
    private long? m_date = null;
    private string authorId;
    [SerializeField] private float m_overallAlpha = 1f;

    /// <summary>
    /// Adds a CanvasGroup lazily if none was assigned in the inspector.
    /// </summary>
    private CanvasGroup _CanvasGroup
    {
	    get
	    {
		    if (m_canvasGroup == null && gameObject != null)
		    {
			    m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
		    }

		    return m_canvasGroup;
	    }
    }

    public void Init(string _pseudo, string _text, long? _date = null, string authorId = "", bool isCertified = false)
    {
        bool isOwnChat = false;
        this.authorId = authorId;
        
        if (Singleton<PlayerManager>.Instance != null)
        {
	        // The player's own messages are recognized by matching nickname and shown with the
	        // translated ChatMyNickname label and the own colour.
	        isOwnChat = Singleton<PlayerManager>.Instance.Nickname == _pseudo;
	        if (isOwnChat)
	        {
		        _pseudo = Singleton<TranslationManager>.Instance.Get("ChatMyNickname", "Me", string.Empty);
	        }
        }

        if (pseudo != null)
        {
	        // Rich text is on only for the player's own name, which comes from the translation. It
	        // is off for message bodies, so markup typed by players shows as plain text.
	        pseudo.richText = isOwnChat;
	        pseudo.text = _pseudo;
	        pseudo.color = isOwnChat ? ownPseudoColor : otherPseudoColor;
        }
        
        if (text != null)
        {
            text.richText = false;
            text.text = _text;
        }
        
        if (imageCertified != null)
        {
	        imageCertified.SetActive(isCertified);
        }

        m_date = _date;
        RefreshTime();
        SetAlpha(1f);
    }

    public void RefreshTime()
    {
        if (m_date != null && date != null)
        {
            date.text = FormatTimestampToDelayNow((long)m_date);
        }

        if (separator != null)
        {
	        // Only lines that are not the first sibling show a separator.
	        separator.SetActive(transform.GetSiblingIndex() > 0);
        }
    }

    public void SetAlpha(float value)
    {
	    CanvasGroup cg = _CanvasGroup;
	    if (cg != null)
	    {
		    // The input is clamped to 0..1 and then multiplied by m_overallAlpha; for example, 0.5
		    // with an overall alpha of 0.8 gives 0.4.
		    cg.alpha = Mathf.Clamp01(value) * m_overallAlpha;
	    }
    }
    
    public void OnNicknameClicked()
    {
        if (!string.IsNullOrEmpty(authorId))
        {
            if (Singleton<PlayerInfoCardManager>.Instance != null)
            {
                Singleton<PlayerInfoCardManager>.Instance.Show(authorId);
            }
        }
    }
    
    /// <summary>
    /// The timestamp is in seconds, since the displayer passes timeSentInSec. An age under one
    /// minute shows the lowercased ChatJustNow text. Otherwise the age is passed as whole seconds
    /// (90 seconds ago gives 90) to FormatDuration.
    /// </summary>
    private string FormatTimestampToDelayNow(long valueTimestamp)
    {
        System.DateTime dateTimeValue = TimeUtils.UnixTimeToDateTime(valueTimestamp);
        var time = System.DateTime.UtcNow - dateTimeValue;

        if (time.TotalMinutes < 1)
        {
            return Singleton<TranslationManager>.Instance.Get("ChatJustNow", string.Empty, string.Empty).ToLower();
        }
        
        return TimeUtils.FormatDuration(time.Ticks / System.TimeSpan.TicksPerSecond, Singleton<TranslationManager>.Instance, 1, false, true, true);
    }
}
