/*
 * Stores matchmaking lobby ids and a group name. IsCompetition is true only when the group equals
 * the OfficialCompetitionGroup constant, and ToString lists each id on its own line followed by
 * the group.
 */
using UnityEngine;

public class MatchMakingInfos : ScriptableObject
{
	public string [] lobby_ids = new string [] { "1" };
    public string matchmaking_group;
    const string OfficialCompetitionGroup = "LaCompet";

    public bool IsCompetition { get { return matchmaking_group == OfficialCompetitionGroup; } }

    public override string ToString()
    {
        string str = "Lobby ids \n";
		foreach (var lobbyId in lobby_ids) {
			str += "-" + lobbyId;
			str += "\n";
		}
        str += "Group: " + matchmaking_group + "\n";
        return str;
    }
}
