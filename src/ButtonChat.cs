/*
 * Drives an in-race chat button: pressing it opens a panel of prefilled text and emoji buttons
 * plus mute and log toggles, and releasing a drag over one of them acts on it. Fill must run first
 * to bind tags from ChatMessageInterpreter to the m_messages and m_emojis templates, centred in
 * each row. The pointer handlers and Update share the drag flags, and Update also closes the panel
 * when a touch ends outside every part of it. Global mute state lives here and is mirrored into
 * ChatLogsManager, whose previous mute state is saved on mute and restored on unmute.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonChat : SpriteSwapButton
{
	/// <summary>
	/// Localization tags looked up in Fill; their order decides the order of the filled buttons
	/// within each row.
	/// </summary>
	public string[] Tags;

	[Header("Misc")]
	[SerializeField]
	private GameObject m_actionTogglesContainer;
	[SerializeField]
	private GameObject m_conditionsPanelContainer;
	[SerializeField]
	private RectTransform m_pointerTransform;
	private RectTransform m_selfTransform;
	[SerializeField]
	private Camera m_uiCamera;

	[Header("Mute")]
	[SerializeField]
	private ButtonScaleOnMouse m_buttonMute;
	[SerializeField]
	private UnityEngine.UI.Image m_iconMute;

	[Header("Display")]
	[SerializeField]
	private GameObject m_chatSelectionContainer;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonLog;

	[Header("Messages")]
	[SerializeField]
	private ChatMessageButton[] m_messages;
	[SerializeField]
	private ChatMessageButton[] m_emojis;

	[Header("Logs")]
	[SerializeField]
	private GameObject m_chatLogsRoot;
	[SerializeField]
	private bool m_canDeactivateLogs;

	private bool m_isDragging;
	/// <summary>
	/// Whether the panel was already open when the current press started; a release over the button
	/// then closes it, so a tap toggles the panel.
	/// </summary>
	private bool m_wasOpenOnDown;

	/// <summary>
	/// Log mute state saved when global mute turns on and restored when it turns off; stays true if
	/// unmuted before any mute.
	/// </summary>
	private bool m_previousLogMuteStatus = true;

	private bool m_isMute;
	private bool m_isContentOpen;
	/// <summary>
	/// Screen position of the first touch last frame, or null when there was none; lets Update see
	/// the frame in which a touch ends.
	/// </summary>
	private Vector2? m_previousTouchPosition;

	// ***********************************************************************************
	// METHODS
	// ***********************************************************************************

	public bool IsMute
	{
		get { return m_isMute; }
		// Shows or hides the first child of the object tagged FloatingChatMessages, the mute icon
		// and the chat log root together; a missing tagged object or one with no children is
		// skipped.
		set
		{
			m_isMute = value;

			GameObject floatingMessage = GameObject.FindGameObjectWithTag("FloatingChatMessages");

			if (!value)
			{
				// Unmute
				if (floatingMessage != null && floatingMessage.transform.childCount > 0)
				{
					floatingMessage.transform.GetChild(0).gameObject.SetActive(true);
				}
				m_iconMute.gameObject.SetActive(false);
				m_chatLogsRoot.SetActive(true);
			}
			else
			{
				// Mute
				if (floatingMessage != null && floatingMessage.transform.childCount > 0)
				{
					floatingMessage.transform.GetChild(0).gameObject.SetActive(false);
				}
				m_iconMute.gameObject.SetActive(true);
				m_chatLogsRoot.SetActive(false);
			}
		}
	}

	private void Start()
	{
		m_chatSelectionContainer.SetActive(false);
		m_buttonMute.gameObject.SetActive(false);
		m_buttonLog.gameObject.SetActive(false);
		m_iconMute.gameObject.SetActive(m_isMute);

		// Runs the setter so the floating message and log visibility match the starting mute
		// state.
		IsMute = m_isMute;

		m_selfTransform = GetComponent<RectTransform>();
		m_isContentOpen = false;

		ChatLogsManager.Instance.IsMute = m_canDeactivateLogs;
	}

	protected override void Update()
	{
		base.Update();

		// Read before overwriting: a value last frame and none now means the touch was released
		// this frame, at the old position.
		Vector2? previousTouchPosition = m_previousTouchPosition;
		m_previousTouchPosition = Input.touchCount > 0 ? (Vector2?)Input.GetTouch(0).position : null;

		// A touch release outside the button, the mute and log buttons and every message button
		// closes the panel even when no drag is active.
		if (previousTouchPosition.HasValue && !m_previousTouchPosition.HasValue && !_IsOverContent(previousTouchPosition.Value))
		{
			CloseChatContent();
			return;
		}

		if (!m_isDragging)
		{
			return;
		}


		// While dragging, the pointer graphic aims at the finger; it rests at zero rotation while
		// over the button or when no touch exists.
		if (m_pointerStatus.Over)
		{
			m_pointerTransform.localEulerAngles = Vector3.zero;
		}
		else
		{
			if (Input.touchCount == 0)
			{
				m_pointerTransform.localEulerAngles = Vector3.zero;
				return;
			}

			Vector2 position = Input.GetTouch(0).position;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(m_selfTransform, position, m_uiCamera, out position);

			// The angle is measured from a point one unit right of the local origin; for example
			// local (1, 1) becomes (0, 1), giving 90 degrees.
			position -= Vector2.right;
			m_pointerTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg);
		}
	}

	/// <summary>
	/// Clears all templates and drag state, then sorts interpreted tags into texts and sprites,
	/// each paired with the index of the tag it came from; tags the interpreter rejects are
	/// skipped. A missing interpreter or a null or empty Tags array leaves every template cleared
	/// and hidden.
	/// </summary>
	public void Fill()
	{
		_Clear();

		ChatMessageInterpreter chatMessageInterpreter = ChatMessageInterpreter.Instance;
		if (chatMessageInterpreter == null)
		{
			Debug.LogWarning("Could not fill chat as message interpreter could not be found");
			return;
		}

		List<string> localizationTags = Tags != null ? new List<string>(Tags) : new List<string>();
		int numTags = localizationTags.Count;
		if (numTags == 0)
		{
			Debug.LogWarning("Could not fill chat as we have no tag");
			return;
		}

		List<string> localizedTexts = new List<string>();
		List<Sprite> sprites = new List<Sprite>();

		List<int> textIndexesTags = new List<int>();
		List<int> spriteIndexesTags = new List<int>();

		Sprite sprite;
		string text;
		for (int i = 0; i < numTags; i++)
		{
			if (!chatMessageInterpreter.Get(localizationTags[i], out sprite, out text))
			{
				continue;
			}

			if (sprite != null)
			{
				sprites.Add(sprite);
				spriteIndexesTags.Add(i);
			}
			else
			{
				localizedTexts.Add(text);
				textIndexesTags.Add(i);
			}
		}

		int min, max;

		// Messages
		int numMessageTemplates = m_messages != null ? m_messages.Length : 0;
		int numTexts = localizedTexts.Count;
		// Centres the filled run among the templates. Example: 6 templates and 3 texts leave 3
		// empty, so min is 1 and max 4, filling templates 1 to 3. With more texts than templates,
		// min is 0 and the extra texts are dropped.
		int numEmptyMessageTemplates = numMessageTemplates - numTexts;
		if (numEmptyMessageTemplates < 0) numEmptyMessageTemplates = 0;
		min = Mathf.FloorToInt(numEmptyMessageTemplates / 2f);
		max = Mathf.Min(min + numTexts, numMessageTemplates);

		_FillMessagesTexts(min, max, localizedTexts, textIndexesTags, localizationTags, m_messages);

		// Emojis
		numMessageTemplates = m_emojis != null ? m_emojis.Length : 0;
		int numSprites = sprites.Count;
		numEmptyMessageTemplates = numMessageTemplates - numSprites;
		if (numEmptyMessageTemplates < 0) numEmptyMessageTemplates = 0;
		min = Mathf.FloorToInt(numEmptyMessageTemplates / 2f);
		max = Mathf.Min(min + numSprites, numMessageTemplates);

		_FillMessagesSprites(min, max, sprites, spriteIndexesTags, localizationTags, m_emojis);
	}

	// ***********************************************************************************
	// CONTENT
	// ***********************************************************************************

	public void OpenChatContent()
	{
		// Hides the action toggles and conditions panel, shows the mute button and, only if logs
		// can be deactivated, the log button; the selection panel stays hidden while muted.
		m_isContentOpen = true;

		m_actionTogglesContainer.SetActive(false);
		m_conditionsPanelContainer.SetActive(false);

		m_buttonMute.gameObject.SetActive(true);
		m_buttonLog.gameObject.SetActive(m_canDeactivateLogs);

		m_chatSelectionContainer.SetActive(!m_isMute);

		// The log is hidden while the panel is open and shown again on close unless muted.
		m_chatLogsRoot.SetActive(false);
	}

	public void CloseChatContent()
	{
		m_isContentOpen = false;

		m_actionTogglesContainer.SetActive(true);
		m_conditionsPanelContainer.SetActive(true);

		m_buttonMute.gameObject.SetActive(false);
		m_buttonLog.gameObject.SetActive(false);

		m_chatSelectionContainer.SetActive(false);

		m_chatLogsRoot.SetActive(!m_isMute);
	}

	/// <summary>
	/// Sends the tag as a chat message for the current room and the player's last challenge;
	/// returns false without sending if GameSparksManager, the Photon room or PlayerManager is
	/// missing, otherwise the send result.
	/// </summary>
	public bool SelectTag(string tag)
	{
		GameSparksManager gameSparksManager = GameSparksManager.Instance;
		if (gameSparksManager == null)
		{
			return false;
		}

		if (PhotonNetwork.room == null)
		{
			return false;
		}

		PlayerManager playerManager = PlayerManager.Instance;
		if (playerManager == null)
		{
			return false;
		}

		return gameSparksManager.SendChatMessage(
			m_serverEventCallback: null,
			m_challengeInstanceId: playerManager.LastChallengeId,
			m_roomName: PhotonNetwork.room.name,
			m_tag: tag,
			m_isPrivateRace: playerManager.LastIsPrivateRace,
			m_avatarCharacter: null,
			m_analyticsDetails: null
		);
	}

	/// <summary>
	/// Muting saves the current log mute and forces logs muted; unmuting restores the saved value
	/// rather than simply unmuting logs.
	/// </summary>
	public void ToggleGlobalMute()
	{
		if (!m_isMute)
		{
			IsMute = true;
			m_previousLogMuteStatus = ChatLogsManager.Instance.IsMute;
			ChatLogsManager.Instance.IsMute = true;
		}
		else
		{
			IsMute = false;
			ChatLogsManager.Instance.IsMute = m_previousLogMuteStatus;
		}
	}

	public void ToggleLogMute()
	{
		ChatLogsManager.Instance.ToggleMute();
	}

	// ***********************************************************************************
	// FILL
	// ***********************************************************************************

	private int _FillMessagesTexts(int minIndex, int maxIndex, List<string> texts, List<int> indexesTags, List<string> tags, ChatMessageButton[] chatMessageButtons)
	{
		// Templates outside [minIndex, maxIndex) are hidden; template i uses entry i - minIndex,
		// and indexesTags maps that entry back to its position in tags so the button keeps the tag
		// that produced its text. Returns how many were shown.
		int max = chatMessageButtons != null ? chatMessageButtons.Length : 0;

		ChatMessageButton chatMessageButton;
		int newIndex;

		int numFilled = 0;
		for (int i = 0; i < max; i++)
		{
			chatMessageButton = chatMessageButtons[i];
			if (i < minIndex || i >= maxIndex)
			{
				chatMessageButton.gameObject.SetActive(false);
				continue;
			}

			newIndex = i - minIndex;
			chatMessageButton.Setup(tags[indexesTags[newIndex]], texts[newIndex], this);
			chatMessageButton.SetOrigAnimPosition(Vector2.zero, 0f, 20f);
			chatMessageButton.gameObject.SetActive(true);
			numFilled++;
		}

		return numFilled;
	}

	/// <summary>
	/// Same layout as _FillMessagesTexts, binding sprites instead of texts.
	/// </summary>
	private int _FillMessagesSprites(int minIndex, int maxIndex, List<Sprite> sprites, List<int> indexesTags, List<string> tags, ChatMessageButton[] chatMessageButtons)
	{
		int max = chatMessageButtons != null ? chatMessageButtons.Length : 0;

		ChatMessageButton chatMessageButton;
		int newIndex;

		int numFilled = 0;
		for (int i = 0; i < max; i++)
		{
			chatMessageButton = chatMessageButtons[i];
			if (i < minIndex || i >= maxIndex)
			{
				chatMessageButton.gameObject.SetActive(false);
				continue;
			}

			newIndex = i - minIndex;
			chatMessageButton.Setup(tags[indexesTags[newIndex]], sprites[newIndex], this);
			chatMessageButton.SetOrigAnimPosition(Vector2.zero, 0f, 20f);
			chatMessageButton.gameObject.SetActive(true);
			numFilled++;
		}

		return numFilled;
	}

	private void _Clear()
	{
		_ClearMessages(m_messages);
		_ClearMessages(m_emojis);

		// Reset so a drag or last-frame touch from before the refill cannot trigger an action or a
		// close.
		m_isDragging = false;
		m_wasOpenOnDown = false;
		m_previousTouchPosition = null;
	}

	private void _ClearMessages(ChatMessageButton[] messages)
	{
		int numTemplates = messages != null ? messages.Length : 0;
		ChatMessageButton chatMessageButton;
		for (int i = 0; i < numTemplates; i++)
		{
			if ((chatMessageButton = messages[i]) == null)
			{
				continue;
			}

			chatMessageButton.Clear();
			chatMessageButton.gameObject.SetActive(false);
		}
	}

	// ***********************************************************************************
	// POINTER CONTROL
	// ***********************************************************************************

	protected override void _OnUp(BaseEventData eventData)
	{
		base._OnUp(eventData);

		// Release inside the button's own rect: no action is taken, and a panel that was open
		// before this press closes.
		if (RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), ((PointerEventData)eventData).position, m_uiCamera))
		{
			// We released over self, close if opened on pointer down
			if (m_wasOpenOnDown)
			{
				CloseChatContent();
			}

			m_wasOpenOnDown = false;
			m_isDragging = false;
		}
		else
		{
			// Released outside once the pointer is no longer down: if dragging, the first target
			// under the pointer wins, checked mute, then log, then message and emoji buttons; the
			// panel closes in every case.
			if (!m_pointerStatus.Down)
			{
				if (m_isDragging)
				{

					m_isDragging = false;

					if (m_buttonMute.IsOver)
					{
						ToggleGlobalMute();
					}
					else if (m_buttonLog.IsOver)
					{
						ToggleLogMute();
					}
					else
					{
						SelectTag(_CheckTagSelection());
					}
				}

				CloseChatContent();
			}
		}
	}

	protected override void _OnDown(BaseEventData eventData)
	{
		base._OnDown(eventData);

		// Active on down state
		if (IsEnabled && m_pointerStatus.Down)
		{
			// Recorded before OpenChatContent sets the open flag, so it reflects the state prior
			// to this press.
			m_wasOpenOnDown = m_isContentOpen;
			m_isDragging = true;
			OpenChatContent();
		}
	}

	private bool _IsOverContent(Vector2 pointerPosition)
	{
		// Hit-tests the button and the mute and log buttons by rect, and the message buttons by
		// their own raycast check.
		if (RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), pointerPosition, m_uiCamera))
		{
			return true;
		}

		if (RectTransformUtility.RectangleContainsScreenPoint(m_buttonMute.GetComponent<RectTransform>(), pointerPosition, m_uiCamera))
		{
			return true;
		}

		if (RectTransformUtility.RectangleContainsScreenPoint(m_buttonLog.GetComponent<RectTransform>(), pointerPosition, m_uiCamera))
		{
			return true;
		}

		if (_CheckTagSelection(pointerPosition) != null)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Tag of the first message button reporting IsOver, else of the first emoji button; an empty
	/// tag counts as no match and gives null.
	/// </summary>
	private string _CheckTagSelection()
	{
		string tag = _CheckTagSelection(m_messages);
		if (!string.IsNullOrEmpty(tag))
		{
			return tag;
		}

		tag = _CheckTagSelection(m_emojis);
		if (!string.IsNullOrEmpty(tag))
		{
			return tag;
		}

		return null;
	}

	private string _CheckTagSelection(ChatMessageButton[] messages)
	{
		ChatMessageButton chatMessageButton = null;
		int max = messages != null ? messages.Length : 0;
		for (int i = 0; i < max; i++)
		{
			if (messages[i].IsOver)
			{
				chatMessageButton = messages[i];
				break;
			}
		}

		return chatMessageButton != null ? chatMessageButton.Tag : null;
	}

	/// <summary>
	/// Same search as the parameterless overload but by screen position through
	/// IsRaycastLocationValid, used by Update after a touch has ended.
	/// </summary>
	private string _CheckTagSelection(Vector2 pointerPosition)
	{
		string tag = _CheckTagSelection(pointerPosition, m_messages);
		if (!string.IsNullOrEmpty(tag))
		{
			return tag;
		}

		tag = _CheckTagSelection(pointerPosition, m_emojis);
		if (!string.IsNullOrEmpty(tag))
		{
			return tag;
		}

		return null;
	}

	private string _CheckTagSelection(Vector2 pointerPosition, ChatMessageButton[] messages)
	{
		ChatMessageButton chatMessageButton = null;
		int max = messages != null ? messages.Length : 0;
		for (int i = 0; i < max; i++)
		{
			if (messages[i].IsRaycastLocationValid(pointerPosition, m_uiCamera))
			{
				chatMessageButton = messages[i];
				break;
			}
		}

		return chatMessageButton != null ? chatMessageButton.Tag : null;
	}
}
