// Stand-in for Photon PUN classic (not rebuilt): PhotonNetwork, the static front of the client. The client
// talks to the in-process server (Server/PhotonServer.cs); answers and callbacks arrive on later frames,
// pumped by UnityEngine.EngineLoop.OnFrame.
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	/// <summary>Receives the events of the room (RaiseEvent of others, server plugin events).</summary>
	public static EventCallback OnEventCall;

	/// <summary>Join the lobby on arrival at the master server (OnJoinedLobby) instead of OnConnectedToMaster.</summary>
	public static bool autoJoinLobby = true;

	public static ServerSettings PhotonServerSettings = new ServerSettings();

	public static NetworkingPeer networkingPeer = new NetworkingPeer();

	static PhotonNetwork()
	{
		EngineLoop.OnFrame += Pump;
		EngineLoop.OnReset += Reset;
	}

	/// <summary>Runs the static constructor, which hooks the pump to the engine loop.</summary>
	internal static void Init() { }

	static void Pump()
	{
		networkingPeer.Pump();
	}

	static void Reset()
	{
		networkingPeer = new NetworkingPeer();
		OnEventCall = null;
		autoJoinLobby = true;
		PhotonServerSettings = new ServerSettings();
		PhotonServer.Reset();
	}

	public static PhotonPlayer player { get { return networkingPeer.LocalPlayer; } }

	public static string playerName
	{
		get { return networkingPeer.LocalPlayer.name; }
		set { networkingPeer.LocalPlayer.name = value; }
	}

	public static PhotonPlayer[] playerList { get { return networkingPeer.PlayerList(); } }

	public static Room room { get { return networkingPeer.CurrentRoom; } }

	public static bool inRoom { get { return networkingPeer.State == PeerState.Joined; } }

	public static bool isMasterClient
	{
		get { return inRoom && networkingPeer.CurrentRoom.masterClientId == networkingPeer.LocalPlayer.ID; }
	}

	public static bool connected { get { return networkingPeer.IsConnected; } }

	public static ConnectionState connectionState { get { return networkingPeer.ConnectionState; } }

	public static PeerState connectionStateDetailed { get { return networkingPeer.State; } }

	public static string ServerAddress
	{
		get { return networkingPeer.ServerAddress != null ? networkingPeer.ServerAddress : "<not connected>"; }
	}

	public static bool NetworkStatisticsEnabled
	{
		get { return networkingPeer.TrafficStatsEnabled; }
		set { networkingPeer.TrafficStatsEnabled = value; }
	}

	public static void NetworkStatisticsReset()
	{
		networkingPeer.TrafficStatsReset();
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		// gameVersion is ignored, and the peer always goes to the address and port in the
		// settings. PUN sends the version so that only clients of the same version meet, and for
		// the Photon Cloud it first asks the name server for a region.
		return networkingPeer.Connect(PhotonServerSettings.ServerAddress, PhotonServerSettings.ServerPort, true, false);
	}

	public static bool Reconnect()
	{
		return networkingPeer.Reconnect(false);
	}

	public static bool ReconnectAndRejoin()
	{
		return networkingPeer.Reconnect(true);
	}

	public static void Disconnect()
	{
		networkingPeer.Disconnect();
	}

	public static bool JoinLobby()
	{
		return networkingPeer.JoinLobby();
	}

	public static RoomInfo[] GetRoomList()
	{
		return networkingPeer.RoomList;
	}

	/// <summary>
	/// typedLobby is ignored in this stub, so every room lands in the one lobby list, while PUN
	/// puts the room in the lobby it is given.
	/// </summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return networkingPeer.OpJoin(NetworkingPeer.JoinKind.Create, roomName, roomOptions != null ? roomOptions : new RoomOptions(), null, 0);
	}

	public static bool JoinRoom(string roomName)
	{
		return networkingPeer.OpJoin(NetworkingPeer.JoinKind.Join, roomName, null, null, 0);
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return networkingPeer.OpJoin(NetworkingPeer.JoinKind.JoinOrCreate, roomName, roomOptions != null ? roomOptions : new RoomOptions(), null, 0);
	}

	public static bool ReJoinRoom(string roomName)
	{
		return networkingPeer.OpJoin(NetworkingPeer.JoinKind.Rejoin, roomName, null, null, 0);
	}

	public static bool JoinRandomRoom()
	{
		return JoinRandomRoom(null, 0);
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		return networkingPeer.OpJoin(NetworkingPeer.JoinKind.Random, null, null, expectedCustomRoomProperties, expectedMaxPlayers);
	}

	public static bool LeaveRoom()
	{
		return networkingPeer.LeaveRoom();
	}

	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		return networkingPeer.RaiseEvent(eventCode, eventContent, sendReliable, options);
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		networkingPeer.SetLocalProperties(customProperties);
	}
}
