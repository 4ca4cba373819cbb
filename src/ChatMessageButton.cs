/*
 * Chat-picker button that shows either a localized text or an emoji sprite for a tag. Each time it
 * is enabled, it slides toward its stop position from a point a short distance back. On click it
 * passes its tag to the owning ButtonChat and asks it to close the chat content. Setup fills the
 * visuals, either by resolving the tag through the ChatMessageInterpreter singleton or from a
 * sprite or text passed in directly. SetOrigAnimPosition should run before the object is enabled,
 * because OnEnable reads the origin, distance and delay it stores.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class ChatMessageButton : ButtonScaleOnMousePixelPerfect
{
	[SerializeField] private TextMeshProUGUI m_label;
	[SerializeField] private Image m_emojiImage;
	[SerializeField] private MoveUIElementTo m_anim;
	
	private ButtonChat m_buttonChat;

	private Vector2 m_anchoredPositionOrig = Vector2.zero;
	private float m_animDistToTarget = 20f;
	private float m_animDelayS;
	

	public string Tag { get; private set; }
    
	protected override void Awake()
	{
		base.Awake();
		
		if (m_label == null)
		{
			m_label = GetComponentInChildren<TextMeshProUGUI>();
		}
		
		if (m_anim == null)
		{
			m_anim = GetComponent<MoveUIElementTo>();
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();

		if (m_anim != null)
		{
			// The slide starts the given distance back from the stop position, along the direction
			// from the stored origin toward it. For example, origin (0,0), stop (0,100) and
			// distance 20 give offset (0,20), so the button starts at (0,80). If origin equals
			// stop, normalized yields zero and the button starts already at its stop.
			var offset = (m_anim.StopPosition - m_anchoredPositionOrig).normalized * m_animDistToTarget;
			var originalPosition = m_anim.StopPosition - offset;

			var rectTransform = GetComponent<RectTransform>();
			// The position is set before playing so the button is already at its start point when
			// the animation begins.
			rectTransform.anchoredPosition = originalPosition;
			
			m_anim.PlayFromTo(originalPosition, null, float.NaN, m_animDelayS);
		}
	}
    
	/// <summary>
	/// The interpreter yields either a text or a sprite, not both, so exactly one of label or image
	/// is filled. On failure it returns false, the button stays cleared and m_buttonChat is already
	/// set. Failure happens when the interpreter is missing, nothing resolves, or the needed label
	/// or image field is absent. Tag is assigned only on success.
	/// </summary>
	public bool Setup(string tag, ButtonChat buttonChat, RectTransform parent = null)
	{
		Clear();

		m_buttonChat = buttonChat;

		var chatMessageInterpreter = Singleton<ChatMessageInterpreter>.Instance;
		if (chatMessageInterpreter == null)
		{
			return false;
		}

		chatMessageInterpreter.Get(tag, out var emojiSprite, out var localizedMessage);
		var isEmoji = emojiSprite != null;
		
		if (string.IsNullOrEmpty(localizedMessage) && !isEmoji)
		{
			return false;
		}
		
		if (!isEmoji)
		{
			if (m_label == null)
			{
				return false;
			}

			m_label.text = localizedMessage;
		}
		else
		{
			if (m_emojiImage == null)
			{
				return false;
			}

			m_emojiImage.overrideSprite = emojiSprite;
		}

		Tag = tag;

		if (parent != null)
		{
			// Passing false keeps the local layout values instead of preserving the current world
			// position.
			transform.SetParent(parent, false);
		}
        
		return true;
	}
    
	/// <summary>
	/// Uses the given sprite without the interpreter or Clear. It returns false without changing
	/// anything if the image field or the sprite is null.
	/// </summary>
	public bool Setup(string tag, Sprite emojiSprite, ButtonChat buttonChat, RectTransform parent = null)
	{
		if (m_emojiImage == null || emojiSprite == null)
		{
			return false;
		}
        
		m_emojiImage.overrideSprite = emojiSprite;
		m_buttonChat = buttonChat;
        
		Tag = tag;
        
		if (parent != null)
		{
			transform.SetParent(parent, false);
		}
        
		return true;
	}
    
	/// <summary>
	/// Uses the given text without the interpreter or Clear. It returns false without changing
	/// anything if the label field is missing or the text is null or empty.
	/// </summary>
	public bool Setup(string tag, string localizedMessage, ButtonChat buttonChat, RectTransform parent = null)
	{
		if (m_label == null || string.IsNullOrEmpty(localizedMessage))
		{
			return false;
		}
        
		m_label.text = localizedMessage;
		m_buttonChat = buttonChat;
        
		Tag = tag;

		if (parent != null)
		{
			transform.SetParent(parent, false);
		}
        
		return true;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);

		if (m_buttonChat != null)
		{
			// Tag is null here if no Setup has succeeded since the last Clear.
			m_buttonChat.SelectTag(Tag);
			m_buttonChat.CloseChatContent();
		}
	}

	/// <summary>
	/// Only stores the values; they take effect on the next OnEnable.
	/// </summary>
	public void SetOrigAnimPosition(Vector2 anchoredPositionOrig, float delayS = 0f, float distToTarget = 20f)
	{
		m_anchoredPositionOrig = anchoredPositionOrig;
		m_animDistToTarget = distToTarget;
		m_animDelayS = delayS;
	}
	
	public void Clear()
	{
		Tag = null;
		if (m_label != null)
		{
			m_label.text = null;
		}

		if (m_emojiImage != null)
		{
			m_emojiImage.overrideSprite = null;
		}
	}
}
