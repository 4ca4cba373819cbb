/// <summary>
/// Defines how a room is joined.
/// </summary>
public enum JoinMode:byte
{
    /// <summary>Regular join; the room must exist.</summary>
    Default=0,
    /// <summary>Joins the room or creates it if it does not exist.</summary>
    CreateIfNotExists=1,
    /// <summary>Joins the room or rejoins it if the user was in it before.</summary>
    JoinOrRejoin=2,
    /// <summary>Only a rejoin is allowed.</summary>
    RejoinOnly=3,
}
