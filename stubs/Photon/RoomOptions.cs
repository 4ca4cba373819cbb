// Stand-in for Photon PUN classic (not rebuilt): options of room creation, lobby and event sending.
using ExitGames.Client.Photon;

public class RoomOptions
{
	public bool isVisible = true;
	public bool isOpen = true;
	public byte maxPlayers;
	/// <summary>Milliseconds an inactive (disconnected) player keeps its place: 0 none, -1 forever.</summary>
	public int PlayerTtl;
	public string[] plugins;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
}

public class RaiseEventOptions
{
	public ReceiverGroup Receivers;
	public int[] TargetActors;
}
