/*
 * UpdateDisplay rebuilds the popup on each call. It destroys the old rows, fills the header from
 * its arguments and from the challenge found by id, then adds one row per user in the response.
 * The certified-name set is static and is replaced only when a response with a user list arrives.
 * IsNameInListNameCertified therefore answers from the last such list, even after the popup
 * closes.
 */
using System.Collections.Generic;
using Services.GameSparks;
using TMPro;
using UnityEngine;

/// <summary>
/// Popup listing the players of one race room of the lobby: challenge title, room label, player
/// count and one row per player (rank once the race is finished, name, country). The names of the
/// certified players of the last list are kept, so race boards can mark them too.
/// </summary>
public class PlayersInRoom : Singleton<PlayersInRoom>
{
	private static HashSet<string> s_certifiedNames = new HashSet<string>();

	[SerializeField]
	private TextMeshProUGUI m_labelChallenge = null;
	[SerializeField]
	private TextMeshProUGUI m_labelRoom = null;
	[SerializeField]
	private TextMeshProUGUI m_labelPlayerCount = null;
	[SerializeField]
	private TextMeshProUGUI m_labelError = null;
	[SerializeField]
	private GameObject m_finishedIcon = null;
	[SerializeField]
	private TextMeshProUGUI m_rowPrefab = null;
	[SerializeField]
	private Transform m_listContent = null;
	[SerializeField]
	private SpriteSwapButton m_buttonClose = null;

	private List<TextMeshProUGUI> m_rows = new List<TextMeshProUGUI>();

	public static bool IsNameInListNameCertified(string nickname)
	{
		// A null or empty nickname gives false. Otherwise the match is exact and case-sensitive on
		// the display name.
		return !string.IsNullOrEmpty(nickname) && s_certifiedNames.Contains(nickname);
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		if (m_buttonClose != null)
		{
			// Closing only deactivates the popup; its rows remain until the next UpdateDisplay.
			m_buttonClose.Button.onClick.AddListener(delegate { gameObject.SetActive(false); });
		}
	}

	public void UpdateDisplay(ResponseGetUsersInRoom response, string roomLabel, int playerCount, bool isFinished, int challengeId)
	{
		_ClearRows();

		PlayerManager playerManager = Singleton<PlayerManager>.Instance;
		// Without a PlayerManager, default(Challenge) is used. The title shows only when the
		// challenge reports IsValid.
		Challenge challenge = playerManager != null ? playerManager.GetChallenge(challengeId) : default(Challenge);
		_SetText(m_labelChallenge, challenge.IsValid ? challenge.title : null);
		_SetText(m_labelRoom, roomLabel);
		_SetText(m_labelPlayerCount, playerCount.ToString());
		if (m_finishedIcon != null)
		{
			m_finishedIcon.SetActive(isFinished);
		}

		if (response == null || response.activeUsers == null)
		{
			// In this case the certified-name set from the previous list is kept.
			_SetText(m_labelError, response != null ? response.errorMessage : null);
			return;
		}
		_SetText(m_labelError, response.errorMessage);

		s_certifiedNames.Clear();
		List<ResponseGetUsersInRoom.UserInRoom> users = new List<ResponseGetUsersInRoom.UserInRoom>(response.activeUsers);
		// For example, ranks 2, 0, 1 sort to 1, 2, 0. List.Sort is not stable, so unranked players
		// may come in any order.
		if (isFinished)
		{
			// Ranked players first, in rank order; rank 0 means no rank.
			users.Sort((a, b) => (a.rank > 0 ? a.rank : int.MaxValue).CompareTo(b.rank > 0 ? b.rank : int.MaxValue));
		}

		for (int i = 0; i < users.Count; i++)
		{
			ResponseGetUsersInRoom.UserInRoom user = users[i];
			// Certified names are collected even when rows cannot be built, because the prefab
			// check comes after this step.
			if (user.isCertified && !string.IsNullOrEmpty(user.displayName))
			{
				s_certifiedNames.Add(user.displayName);
			}

			if (m_rowPrefab == null || m_listContent == null)
			{
				continue;
			}

			TextMeshProUGUI row = Instantiate(m_rowPrefab, m_listContent);
			row.gameObject.SetActive(true);
			// A row reads as rank, name, then country in parentheses. The rank part appears only
			// for a finished race and a rank above 0, and the country part only when the country
			// is not empty.
			string rank = isFinished && user.rank > 0 ? user.rank + ". " : string.Empty;
			string country = !string.IsNullOrEmpty(user.country) ? " (" + user.country + ")" : string.Empty;
			row.text = rank + user.displayName + country;
			m_rows.Add(row);
		}
	}

	private void _ClearRows()
	{
		for (int i = 0; i < m_rows.Count; i++)
		{
			if (m_rows[i] != null)
			{
				Destroy(m_rows[i].gameObject);
			}
		}
		m_rows.Clear();
	}

	private static void _SetText(TextMeshProUGUI label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}
}
