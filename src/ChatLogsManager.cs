/*
 * Queues incoming chat messages and shows them one at a time as pooled log entries, keeping at
 * most m_maxNumMessages on screen. OnNewEntry queues and restarts the processing coroutine, which
 * waits out a minimum gap since the last shown entry, shows the next entry with a known emitter,
 * then schedules itself again. Entries dropped off the front return to the pool, and near the cap
 * the oldest lines fade. IsMute only hides the container; processing continues while muted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatLogsManager : Singleton<ChatLogsManager>
{
	[SerializeField]
	private GameObject m_container;

	[SerializeField]
	private FadeOutInSeconds m_fadeAnim;

	[SerializeField]
	private ChatLogEntry m_chatLogEntryModel;

	[SerializeField]
	private bool m_isMute;

	[SerializeField]
	private GameObject m_iconOff;
	[SerializeField]
	private GameObject m_iconOn;

	private List<ChatLogEntry> m_pool = new List<ChatLogEntry>();
	/// <summary>
	/// Visible entries, oldest first; index 0 is dropped first and faded most.
	/// </summary>
	private List<ChatLogEntry> m_messages = new List<ChatLogEntry>();

	[SerializeField]
	private List<PushedEntry> m_pushedMessages = new List<PushedEntry>();

	[SerializeField]
	private int m_maxNumMessages = 50;

	[SerializeField]
	private int m_numMaxMessageFaded = 5;

	[SerializeField]
	private int m_numMinMessageWithNoFade = 5;

	[SerializeField]
	private long m_minTimeBetweenTwoMessagesS = 1L;
	private long m_lastEntryTS = 0L;

	[System.Serializable]
	public struct PushedEntry
	{
		public int EmitterId;
		public string LocalizedMessage;
		public Sprite EmojiSprite;

		public PushedEntry(int emitterId, string localizedMessage, Sprite emojiSprite)
		{
			EmitterId = emitterId;
			LocalizedMessage = localizedMessage;
			EmojiSprite = emojiSprite;
		}
	}

	// ******************************************************************************
	// METHODS
	// ******************************************************************************

	public bool IsMute
	{
		get { return m_isMute; }
		set
		{
			m_isMute = value;

			m_container.SetActive(!value);
			m_iconOn.gameObject.SetActive(value);
			m_iconOff.gameObject.SetActive(!value);
		}
	}

	protected override void OnAwake()
	{
		m_chatLogEntryModel.gameObject.SetActive(false);
		IsMute = m_isMute;
		base.OnAwake();
	}

	private void OnEnable()
	{
		StartCoroutine(_CheckNextPushedEntry());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void OnNewEntry(int emitterId, string localizedMessage, Sprite emojiSprite)
	{
		m_pushedMessages.Add(new PushedEntry(emitterId, localizedMessage, emojiSprite));

		// While inactive the entry waits in the queue until OnEnable starts processing; restarting
		// here cuts any wait in progress, and the new run recomputes the remaining gap.
		if (isActiveAndEnabled)
		{
			StopAllCoroutines();
			StartCoroutine(_CheckNextPushedEntry());
		}
	}

	public void ToggleMute()
	{
		IsMute = !m_isMute;
	}

	// ******************************************************************************
	// INTERNAL
	// ******************************************************************************

	private ChatLogEntry _PullEntry(string name, string localizedMessage, Sprite emojiSprite, Color color)
	{
		ChatLogEntry chatLogEntry;

		if (m_pool.Count == 0)
		{
			// Entries go under the template's parent and last in sibling order, so the newest line
			// is last.
			GameObject chatEntryAsGameObject = Instantiate(m_chatLogEntryModel.gameObject);
			chatEntryAsGameObject.transform.SetParent(m_chatLogEntryModel.transform.parent, false);
			chatEntryAsGameObject.transform.SetAsLastSibling();
			chatLogEntry = chatEntryAsGameObject.GetComponent<ChatLogEntry>();
			chatLogEntry.Setup(name, localizedMessage, emojiSprite, color);
			return chatLogEntry;
		}

		chatLogEntry = m_pool[0];
		m_pool.RemoveAt(0);

		chatLogEntry.transform.SetAsLastSibling();
		chatLogEntry.Setup(name, localizedMessage, emojiSprite, color);
		return chatLogEntry;
	}

	private void _PushEntry(ChatLogEntry chatLogEntry)
	{
		chatLogEntry.Clear();
		m_pool.Add(chatLogEntry);
	}

	private void _UpdateAlphas()
	{
		int numMessages = m_messages.Count;

		int numEmptyMessages = m_maxNumMessages - numMessages;

		int index;
		// No fading until at most m_numMaxMessageFaded slots remain free and the count reaches
		// m_numMaxMessageFaded plus m_numMinMessageWithNoFade. With the defaults 50, 5 and 5 and a
		// full list, step is 1/6, so the oldest entries get 1/6, 2/6 and so on while below 1, and
		// the rest stay opaque.
		if (numEmptyMessages > m_numMaxMessageFaded || numMessages < m_numMaxMessageFaded + m_numMinMessageWithNoFade)
		{
			for (index = 0; index < numMessages; index++)
			{
				m_messages[index].Alpha = 1f;
			}
		}
		else
		{
			float step = 1f / (m_numMaxMessageFaded - numEmptyMessages + 1);
			float alpha = step;
			index = 0;
			while (alpha < 1f)
			{
				if (index >= numMessages)
				{
					break;
				}

				m_messages[index].Alpha = alpha;

				index++;
				alpha += step;
			}

			for (; index < numMessages; index++)
			{
				m_messages[index].Alpha = 1f;
			}
		}
	}

	private IEnumerator _CheckNextPushedEntry()
	{
		// The first entry is shown at once; later ones wait until m_minTimeBetweenTwoMessagesS has
		// passed since the last stamp from TimeUtils.UnixTimeStampNowByTicks.
		if (m_lastEntryTS > 0L)
		{
			long diff = TimeUtils.UnixTimeStampNowByTicks - m_lastEntryTS;
			if (diff < m_minTimeBetweenTwoMessagesS)
			{
				diff = m_minTimeBetweenTwoMessagesS - diff;
				yield return new WaitForSeconds(diff);
			}
		}

		// The loop only continues past entries with no known emitter; a shown entry ends it by
		// restarting this coroutine, which waits the gap again.
		m_lastEntryTS = TimeUtils.UnixTimeStampNowByTicks;

		while (_TreatNextEntry());
	}

	private bool _TreatNextEntry()
	{
		int numPushedMessages = m_pushedMessages.Count;
		if (numPushedMessages == 0)
		{
			return false;
		}

		PushedEntry pushedEntry = m_pushedMessages[0];
		m_pushedMessages.RemoveAt(0);

		UsersManager usersManager = UsersManager.Instance;
		User user = usersManager != null ? usersManager.GetUserById(pushedEntry.EmitterId) : null;
		// An unknown emitter, or no UsersManager, discards the entry and returns true so the next
		// one is tried at once.
		if (user == null)
		{
			return true;
		}

		// Each shown entry is also forwarded to QuickMessagesManager when one exists.
		if (QuickMessagesManager.Instance != null)
		{
			QuickMessagesManager.Instance.AddNewEntry(user.Name, pushedEntry.LocalizedMessage, pushedEntry.EmojiSprite, user.Color);
		}

		m_messages.Add(_PullEntry(user.Name, pushedEntry.LocalizedMessage, pushedEntry.EmojiSprite, user.Color));
		m_fadeAnim.Show();

		while (m_messages.Count > m_maxNumMessages)
		{
			_PushEntry(m_messages[0]);
			m_messages.RemoveAt(0);
		}

		_UpdateAlphas();

		StopAllCoroutines();
		StartCoroutine(_CheckNextPushedEntry());

		return false;
	}
}
