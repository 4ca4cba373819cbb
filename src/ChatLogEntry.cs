/*
 * One line of the chat log: a sender name with a colour icon and either a text or an emoji sprite.
 * ChatLogsManager sets it up, reuses it through Clear and drives its Alpha; OnCreate and
 * OnForceHide run timed fades, each stopping any fade already running.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatLogEntry : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_labelName;
	[SerializeField]
	private TextMeshProUGUI m_labelContent;
	[SerializeField]
	private Image m_emojiImage;
	[SerializeField]
	private Image m_colorIcon;

	[SerializeField]
	private Color m_contentColor = Color.white;
	[SerializeField]
	private Color m_nameColor = Color.white;

	/// <summary>
	/// Longer names are cut to 9 characters plus an ellipsis; a 15-character name becomes its first
	/// 9 characters followed by "...", 12 in total.
	/// </summary>
	private readonly int m_maxNameNumChars = 12;

	private RectTransform _rect;
	public RectTransform Rect
	{
		get
		{
			if (_rect == null)
			{
				_rect = GetComponent<RectTransform>();
			}
			return _rect;
		}
	}

	private Color m_iconColor = Color.white;
	private float m_alpha = 1f;
	public float Alpha
	{
		set
		{
			m_alpha = value;

			Color color = m_contentColor;
			color.a = value;
			m_labelContent.color = color;

			color = m_iconColor;
			color.a = value;
			m_colorIcon.color = color;

			color = m_nameColor;
			color.a = value;
			m_labelName.color = color;

			// Kept white so the sprite's own colours show and only the alpha changes.
			m_emojiImage.color = new Color(1f, 1f, 1f, value);
		}
	}

	public void SetRect(Vector2 position, Vector2 scale)
	{
		Rect.anchoredPosition = position;
	}

	public void ForceMeshUpdate()
	{
		m_labelName.ForceMeshUpdate();
		m_labelContent.ForceMeshUpdate();
	}

	public void Setup(string name, string localizedMessage, Sprite emojiSprite, Color color)
	{
		gameObject.SetActive(false);

		if (name != null && name.Length > m_maxNameNumChars)
		{
			name = string.Format("{0}...", name.Substring(0, m_maxNameNumChars - 3));
		}

		m_labelName.text = string.Format("{0} :", name);
		// Name label and colour icon are hidden for a null or empty name.
		m_labelName.gameObject.SetActive(!string.IsNullOrEmpty(name));
		m_colorIcon.gameObject.SetActive(!string.IsNullOrEmpty(name));

		if (emojiSprite == null)
		{
			m_labelContent.gameObject.SetActive(true);
			m_emojiImage.gameObject.SetActive(false);
			m_emojiImage.sprite = null;
			m_labelContent.text = localizedMessage;
		}
		else
		{
			m_labelContent.gameObject.SetActive(false);
			m_emojiImage.gameObject.SetActive(true);
			m_emojiImage.sprite = emojiSprite;
			m_labelContent.text = null;
		}

		m_iconColor = color;
		// Reapplies the current alpha so the new icon colour takes it.
		Alpha = m_alpha;

		gameObject.SetActive(true);
	}

	public void Clear()
	{
		m_labelContent.gameObject.SetActive(false);
		m_emojiImage.gameObject.SetActive(false);
		m_emojiImage.sprite = null;
		m_labelName.text = null;
		m_labelContent.text = null;
		Alpha = 1f;
		gameObject.SetActive(false);
	}

	public void OnCreate(float lifeS)
	{
		StopAllCoroutines();
		StartCoroutine(HandleAlpha(lifeS));
	}

	public void OnForceHide()
	{
		StopAllCoroutines();
		StartCoroutine(ForceHide());
	}

	/// <summary>
	/// Fades in on an ease-in curve over about half a second, since the timer runs at twice real
	/// time, holds full for lifeS seconds, then fades out linearly over about another half second.
	/// </summary>
	private IEnumerator HandleAlpha(float lifeS)
	{
		float timer = 0f;
		while (timer < 1f)
		{
			float ratio = Transitions.getTransition(Transitions.Type.easeIn, timer);
			Alpha = ratio;
			timer += Time.deltaTime * 2f;
			yield return null;
		}
		Alpha = 1f;

		yield return new WaitForSeconds(lifeS);

		timer = 0f;
		while (timer < 1f)
		{
			Alpha = 1f - timer;
			timer += Time.deltaTime * 2f;
			yield return null;
		}

		Alpha = 0f;
		yield return null;
	}

	private IEnumerator ForceHide()
	{
		if (m_alpha > 0f)
		{
			// Starts the fade-out from the current alpha: an entry at 0.6 begins at timer 0.4 and
			// reaches zero in about 0.3 seconds.
			float timer = 1f - m_alpha;
			while (timer < 1f)
			{
				Alpha = 1f - timer;
				timer += Time.deltaTime * 2f;
				yield return null;
			}

			Alpha = 0f;
		}

		yield return null;
	}
}
