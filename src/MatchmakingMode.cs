/// <summary>Affects which rooms get into the list that the client receives. You can show full rooms as spectators or only get not-full rooms.</summary>
public enum MatchmakingMode:byte
{
    /// <summary>Rooms get filled as much as possible. Mostly used for PvP matches.</summary>
    FillRoom=0,
    /// <summary>
    /// Value 1 sits between FillRoom and RandomMatching and is sent as a byte, so the numbers must
    /// stay as they are.
    /// </summary>
    SerialMatching=1,
    /// <summary>Joins a (fully) random room. Expected properties must be defined in the matchmaking filter.</summary>
    RandomMatching=2
}
