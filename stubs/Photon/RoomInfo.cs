// Stand-in for Photon PUN classic (not rebuilt): a room as listed in the lobby (RoomInfo) and the room the
// client is in (Room).
using ExitGames.Client.Photon;

public class RoomInfo
{
	public string name { get; internal set; }
	public int playerCount { get; internal set; }
	public byte maxPlayers { get; internal set; }
	public bool open { get; internal set; }
	public bool visible { get; internal set; }
	public Hashtable customProperties { get; internal set; }
	public bool isLocalClientInside { get; internal set; }

	internal RoomInfo(string roomName)
	{
		name = roomName;
		customProperties = new Hashtable();
	}

	public override string ToString()
	{
		return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", name, visible ? "visible" : "hidden", open ? "open" : "closed", playerCount, maxPlayers);
	}
}

public class Room : RoomInfo
{
	internal int masterClientId;

	internal Room(string roomName) : base(roomName) { }
}
