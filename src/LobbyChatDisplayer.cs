/*
 * Lists lobby chat lines in a container and sends the messages the player types. On enable it
 * rebuilds the list from LobbyChatManager's history, subscribes to new messages and starts a
 * once-a-minute refresh of the relative times. On disable it undoes all three. Each line is
 * instantiated from a prefab, and the oldest is destroyed once the count passes maxLinesDisplayed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class LobbyChatDisplayer : MonoBehaviour
{
	[SerializeField] Transform chatMessageContainer;
	[SerializeField] TMP_InputField chatMessageInputField;
	private SocialManager socialManager;

    private List<LobbyChatLine> chatMessages = new List<LobbyChatLine>();
	[SerializeField] private int maxLinesDisplayed = 50;

	private void Awake()
	{
		chatMessages = new List<LobbyChatLine>();
		socialManager = GetComponentInParent<SocialManager>();
	}

	private void OnEnable()
	{
		ClearChat();
		if (Singleton<LobbyChatManager>.Instance != null)
		{
			var history = Singleton<LobbyChatManager>.Instance.ChatHistory;

			for (int i = 0; i < history.Length; i++)
			{
				AddChatEntry(history[i]);
			}
			Singleton<LobbyChatManager>.Instance.OnChatMessageReceived += OnChatMessageReceived;
		}

		// The first refresh comes after 60 seconds and then every 60 seconds, keeping the
		// elapsed-time labels current.
		InvokeRepeating("RefreshMessageTime", 60, 60);
	}

	private void OnDisable()
	{
		ClearChat();

		if (Singleton<LobbyChatManager>.Instance != null)
		{
			Singleton<LobbyChatManager>.Instance.OnChatMessageReceived -= OnChatMessageReceived;
		}
		CancelInvoke("RefreshMessageTime");
	}

	void Update()
	{
		// Return sends only while the field holds text; WriteChatEntry also rejects input that is
		// only whitespace.
		if (chatMessageInputField.text.Length > 0 && Input.GetKeyUp(KeyCode.Return))
		{
			WriteChatEntry();
		}
	}

	public void WriteChatEntry()
	{
		// Unregistered players see the register invitation popup, with the social panels hidden,
		// instead of sending.
		if (!Singleton<GameSparksManager>.Instance.IsPlayerRegistered)
		{
			if (socialManager != null)
				socialManager.HideAll();

			LobbyPopupsOverlayManager.Instance.ShowPopupRegisterInvite(GameSparks.Core.GS.GSPlatform.UserId);
			return;
		}

		if (Singleton<LobbyChatManager>.Instance == null)
			return;

		var text = chatMessageInputField.text;

		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		text = text.Trim();
		if (text.Length == 0)
			return;

		ChatMessage chatMessage = new ChatMessage
		{
			text = chatMessageInputField.text,
			author = Singleton<PlayerManager>.Instance.Nickname,
			timeSent = TimeUtils.UnixTimeStampNow,
			authorId = GameSparks.Core.GS.GSPlatform.UserId
		};
		
		// After a successful send the manager raises OnChatMessageReceived with this message, and
		// that is how the player's own line appears in this list.
		Singleton<LobbyChatManager>.Instance.SendChatMessage(chatMessage);
		chatMessageInputField.text = string.Empty;
		// The field is cleared and refocused so the player can keep typing.
		chatMessageInputField.ActivateInputField();
	}

	void OnChatMessageReceived(ChatMessage chatMessage)
	{
		if (gameObject.activeInHierarchy)
		{
			AddChatEntry(chatMessage);
		}
	}

	private void AddChatEntry(ChatMessage chatMessage)
	{
		var go = Instantiate(Resources.Load("Prefabs/Chat/ChatLine"), chatMessageContainer) as GameObject;
		var lcl = go.GetComponent<LobbyChatLine>();
		
		lcl.Init(chatMessage.author, chatMessage.text, chatMessage.timeSentInSec, chatMessage.authorId, chatMessage.isCertified == 1);

		chatMessages.Add(lcl);

		// With the default of 50, adding the 51st line destroys the first, so the list always
		// holds the newest lines.
		if (chatMessages.Count > maxLinesDisplayed)
		{
			Destroy(chatMessages[0].gameObject);
			chatMessages.RemoveAt(0);
		}

		// Refreshes the time text and separator of every line, not just the new one.
		RefreshMessageTime();
	}

	public void ClearChat()
	{
		for (int i = 0; i < chatMessages.Count; i++)
		{
			Destroy(chatMessages[i].gameObject);
		}

		chatMessages = new List<LobbyChatLine>();
	}

	public void RefreshMessageTime()
	{
		for (int i = 0; i < chatMessages.Count; i++)
		{
			chatMessages[i].RefreshTime();
		}
	}
}
