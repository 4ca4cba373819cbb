/// <summary>
/// Options for the type of lobby that is joined on the Master Server.
/// </summary>
public enum LobbyType : byte
{
    /// <summary>
    /// The default lobby that is always present and keeps a list of room-counts.
    /// </summary>
    Default = 0,

    /// <summary>
    /// Value 1 is not defined, so the values are not contiguous.
    /// </summary>
    SqlLobby = 2,

    AsyncRandomLobby = 3
}
