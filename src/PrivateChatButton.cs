using TMPro;
using UnityEngine;

/// <summary>
/// Lobby button of the private chat with its unread messages badge. The count is asked from the
/// server when the button shows, when a friend message is pushed and when the chat closes; only a
/// registered player has a private chat.
/// </summary>
public class PrivateChatButton : Singleton<PrivateChatButton>
{
	[SerializeField]
	private GameObject m_notif = null;
	[SerializeField]
	private TextMeshProUGUI m_labelCount = null;

	private bool m_isRequesting = false;
	private bool m_shouldRequestAgain = false;

	private void OnEnable()
	{
		FriendManager.OnFriendMessagePush += _OnFriendMessagePush;
		RefreshNotif();
	}

	private void OnDisable()
	{
		FriendManager.OnFriendMessagePush -= _OnFriendMessagePush;
	}

	/// <summary>
	/// One request at a time; a refresh asked meanwhile is sent once the pending one answers.
	/// </summary>
	public void RefreshNotif()
	{
		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		if (gameSparksManager == null || !gameSparksManager.IsPlayerRegistered || !GameSparks.Core.GS.Authenticated)
		{
			_SetCount(0);
			return;
		}

		if (m_isRequesting)
		{
			m_shouldRequestAgain = true;
			return;
		}

		m_isRequesting = true;
		gameSparksManager.GetNewPrivateMessagesCount(_OnNewPrivateMessagesCount);
	}

	private void _OnNewPrivateMessagesCount(Services.GameSparks.ResponseGetNewPrivateMessagesCount response)
	{
		m_isRequesting = false;
		if (this == null)
		{
			return;
		}

		// A failed request keeps the badge as it is.
		if (response != null && response.IsValid)
		{
			_SetCount(response.Count);
		}

		if (m_shouldRequestAgain)
		{
			m_shouldRequestAgain = false;
			RefreshNotif();
		}
	}

	private void _OnFriendMessagePush(string senderId, string displayName, string message)
	{
		RefreshNotif();
	}

	private void _SetCount(int count)
	{
		if (m_notif != null)
		{
			m_notif.SetActive(count > 0);
		}
		if (m_labelCount != null)
		{
			m_labelCount.text = count.ToString();
		}
	}
}
