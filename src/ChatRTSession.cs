using System.Collections.Generic;
using GameSparks.Api.Messages;

/// <summary>
/// Connection details of the real-time match of the lobby chat, taken from the match found
/// message, and the ids of the players in that match.
/// </summary>
public class ChatRTSession
{
	private string m_matchId;
	private string m_hostURL;
	private string m_accessToken;
	private int m_portID;
	private List<string> m_playerIds = new List<string>();

	public ChatRTSession(MatchFoundMessage message)
	{
		m_matchId = message.MatchId;
		m_hostURL = message.Host;
		m_accessToken = message.AccessToken;
		m_portID = message.Port.HasValue ? (int)message.Port.Value : 0;

		foreach (var participant in message.Participants)
		{
			m_playerIds.Add(participant.Id);
		}
	}

	public int GetPortID()
	{
		return m_portID;
	}

	public string GetHostURL()
	{
		return m_hostURL;
	}

	public string GetAccessToken()
	{
		return m_accessToken;
	}

	/// <summary>
	/// Takes the players of an update of the same match; updates of another match are ignored.
	/// </summary>
	public void UpdateSession(MatchUpdatedMessage message)
	{
		if (message.MatchId != m_matchId)
		{
			return;
		}

		m_playerIds.Clear();
		foreach (var participant in message.Participants)
		{
			m_playerIds.Add(participant.Id);
		}
	}
}
