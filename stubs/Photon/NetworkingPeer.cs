// Stand-in for Photon PUN classic (not rebuilt): NetworkingPeer, the client's state machine (master server,
// lobby, rooms) over the in-process server, and PUN's callbacks sent by name to the MonoBehaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkingPeer : PhotonPeer
{
	internal enum JoinKind { Create, Join, JoinOrCreate, Rejoin, Random }

	const byte OpJoinLobby = 229, OpCreateGame = 227, OpJoinGame = 226, OpJoinRandomGame = 225, OpAuthenticate = 230;

	public PeerState State { get; internal set; }

	/// <summary>True until the first arrival at the master server: a failure then is OnFailedToConnectToPhoton.</summary>
	public bool IsInitialConnect;

	internal readonly PhotonPlayer LocalPlayer = new PhotonPlayer(true, -1, string.Empty);
	internal Room CurrentRoom;
	internal RoomInfo[] RoomList = new RoomInfo[0];
	internal string ServerAddress;
	internal string UserId;

	readonly Dictionary<int, PhotonPlayer> m_players = new Dictionary<int, PhotonPlayer>();
	readonly List<Action> m_queue = new List<Action>();
	int m_epoch;
	string m_host;
	int m_port;
	string m_lastRoomName;

	public NetworkingPeer()
	{
		State = PeerState.PeerCreated;
	}

	internal bool IsConnected
	{
		get
		{
			switch (State)
			{
				case PeerState.Uninitialized:
				case PeerState.PeerCreated:
				case PeerState.Disconnected:
				case PeerState.Disconnecting:
				case PeerState.ConnectingToMasterserver:
				case PeerState.ConnectingToGameserver:
					return false;
				default:
					return true;
			}
		}
	}

	internal ConnectionState ConnectionState
	{
		get
		{
			switch (State)
			{
				case PeerState.Uninitialized:
				case PeerState.PeerCreated:
				case PeerState.Disconnected:
					return global::ConnectionState.Disconnected;
				case PeerState.ConnectingToMasterserver:
				case PeerState.ConnectingToGameserver:
					return global::ConnectionState.Connecting;
				case PeerState.Disconnecting:
					return global::ConnectionState.Disconnecting;
				default:
					return global::ConnectionState.Connected;
			}
		}
	}

	bool OnMaster
	{
		get { return State == PeerState.ConnectedToMaster || State == PeerState.Authenticated || State == PeerState.JoinedLobby; }
	}

	internal PhotonPlayer[] PlayerList()
	{
		return m_players.Values.OrderBy(p => p.ID).ToArray();
	}

	internal PhotonPlayer GetPlayer(int actorID)
	{
		PhotonPlayer player;
		return m_players.TryGetValue(actorID, out player) ? player : null;
	}

	// ---- frames ----

	void Enqueue(Action action)
	{
		int epoch = m_epoch;
		m_queue.Add(() => { if (epoch == m_epoch) action(); });
	}

	/// <summary>One frame: what arrived since the last frame is dispatched, then the server does its timed work.</summary>
	internal void Pump()
	{
		CountDispatch();
		// Queued work runs on the next pump with no added delay. The lag and jitter in
		// NetworkSimulationSettings never hold anything back in this stub, while Photon delays
		// messages by them when simulation is on.
		Action[] due = m_queue.ToArray();
		m_queue.Clear();
		foreach (Action action in due)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		PhotonServer.Tick();
	}

	// ---- connection ----

	internal bool Connect(string host, int port, bool initial, bool rejoin)
	{
		if (State != PeerState.PeerCreated && State != PeerState.Disconnected)
		{
			Debug.LogWarning("Connect() failed. Can only connect while disconnected. Current state: " + State);
			return false;
		}
		m_host = host;
		m_port = port;
		IsInitialConnect = initial;
		State = rejoin ? PeerState.ConnectingToGameserver : PeerState.ConnectingToMasterserver;
		CountOperation();
		Enqueue(() => Connected(rejoin));
		return true;
	}

	internal bool Reconnect(bool rejoin)
	{
		if (m_host == null || (rejoin && m_lastRoomName == null))
		{
			Debug.LogWarning("Reconnect" + (rejoin ? "AndRejoin" : string.Empty) + "() failed. It seems the client wasn't connected before.");
			return false;
		}
		return Connect(m_host, m_port, false, rejoin);
	}

	void Connected(bool rejoin)
	{
		if (!PhotonServer.Serves(m_host))
		{
			Debug.LogWarning("Connect to " + m_host + ":" + m_port + " failed: no server there.");
			Fail(DisconnectCause.ExceptionOnConnect);
			return;
		}
		ServerAddress = m_host + ":" + m_port;
		if (UserId == null) UserId = Guid.NewGuid().ToString();
		if (rejoin)
		{
			State = PeerState.Joining;
			Enqueue(() => Join(JoinKind.Rejoin, m_lastRoomName, null, null, 0, PeerState.Uninitialized));
		}
		else
		{
			State = PeerState.Authenticating;
			Enqueue(ArriveAtMaster);
		}
		SendMonoMessage("OnConnectedToPhoton");
	}

	void ArriveAtMaster()
	{
		IsInitialConnect = false;
		var watch = Stopwatch.StartNew();
		if (PhotonNetwork.autoJoinLobby)
		{
			State = PeerState.Authenticated;
			CountOperation();
			Enqueue(EnterLobby);
		}
		else
		{
			State = PeerState.ConnectedToMaster;
			SendMonoMessage("OnConnectedToMaster");
		}
		CountResult(OpAuthenticate, watch);
	}

	internal bool JoinLobby()
	{
		if (State != PeerState.ConnectedToMaster) return false;
		State = PeerState.Authenticated;
		CountOperation();
		Enqueue(EnterLobby);
		return true;
	}

	void EnterLobby()
	{
		if (State != PeerState.Authenticated) return;
		var watch = Stopwatch.StartNew();
		State = PeerState.JoinedLobby;
		RoomList = PhotonServer.LobbyList();
		SendMonoMessage("OnJoinedLobby");
		SendMonoMessage("OnReceivedRoomListUpdate");
		CountResult(OpJoinLobby, watch);
	}

	internal void Disconnect()
	{
		if (State == PeerState.PeerCreated || State == PeerState.Disconnected)
		{
			Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + State);
			return;
		}
		m_epoch++;
		m_queue.Clear();
		State = PeerState.Disconnecting;
		CountOperation();
		Enqueue(() =>
		{
			PhotonServer.ClientDisconnected();
			Closed();
			SendMonoMessage("OnDisconnectedFromPhoton");
		});
	}

	/// <summary>The link is gone (a test's drop): what was under way is lost, the callbacks come next frame.</summary>
	internal void ConnectionLost(DisconnectCause cause)
	{
		if (State == PeerState.PeerCreated || State == PeerState.Disconnected) return;
		m_epoch++;
		m_queue.Clear();
		PhotonServer.ClientDisconnected();
		State = PeerState.Disconnected;
		CurrentRoom = null;
		Enqueue(() => Fail(cause));
	}

	void Fail(DisconnectCause cause)
	{
		bool initial = IsInitialConnect;
		Closed();
		SendMonoMessage(initial ? "OnFailedToConnectToPhoton" : "OnConnectionFail", cause);
		SendMonoMessage("OnDisconnectedFromPhoton");
	}

	void Closed()
	{
		LeftRoom();
		RoomList = new RoomInfo[0];
		ServerAddress = null;
		State = PeerState.PeerCreated;
	}

	// ---- rooms ----

	internal bool OpJoin(JoinKind kind, string roomName, RoomOptions options, Hashtable expected, byte expectedMaxPlayers)
	{
		if (!OnMaster)
		{
			Debug.LogWarning(kind + " room failed. Client is not on Master Server or not yet ready to call operations. State: " + State);
			return false;
		}
		if (kind != JoinKind.Create && kind != JoinKind.Random && string.IsNullOrEmpty(roomName))
		{
			Debug.LogError(kind + " room failed. A roomname is required.");
			return false;
		}
		PeerState back = State;
		State = PeerState.Joining;
		CountOperation();
		Enqueue(() => Join(kind, roomName, options, expected, expectedMaxPlayers, back));
		return true;
	}

	void Join(JoinKind kind, string roomName, RoomOptions options, Hashtable expected, byte expectedMaxPlayers, PeerState back)
	{
		var watch = Stopwatch.StartNew();
		ServerRoom room;
		bool created = false;
		string message;
		short code = kind == JoinKind.Random
			? PhotonServer.ClientJoinRandom(expected, expectedMaxPlayers, UserId, LocalPlayer, out room, out message)
			: PhotonServer.ClientJoin(roomName, options, kind == JoinKind.Create, kind == JoinKind.Rejoin, UserId, LocalPlayer, out room, out created, out message);
		byte opCode = kind == JoinKind.Create ? OpCreateGame : kind == JoinKind.Random ? OpJoinRandomGame : OpJoinGame;

		if (code != 0)
		{
			// Back where the client was: in the lobby, or on the master (after a rejoin from a fresh connection).
			if (back == PeerState.Uninitialized)
			{
				State = PeerState.Authenticating;
				Enqueue(ArriveAtMaster);
			}
			else
			{
				State = back;
				if (back == PeerState.Authenticated) Enqueue(EnterLobby);
				else if (back == PeerState.JoinedLobby) RoomList = PhotonServer.LobbyList();
			}
			string callback = kind == JoinKind.Create ? "OnPhotonCreateRoomFailed" : kind == JoinKind.Random ? "OnPhotonRandomJoinFailed" : "OnPhotonJoinRoomFailed";
			SendMonoMessage(callback, new object[] { code, message });
			if (code == PhotonServer.PluginReportedError && NetworkManager.Instance != null)
			{
				NetworkManager.Instance.OnServerPluginReportedError(new OperationResponse { DebugMessage = message });
			}
			CountResult(opCode, watch);
			return;
		}

		RoomList = new RoomInfo[0];
		m_players.Clear();
		LocalPlayer.ID = room.ClientActor.ActorNr;
		foreach (ServerActor actor in room.Actors)
		{
			if (actor.IsInactive) continue;
			if (actor == room.ClientActor) m_players[actor.ActorNr] = LocalPlayer;
			else m_players[actor.ActorNr] = NewPlayer(actor.ActorNr, actor.Name, actor.Properties);
		}
		CurrentRoom = new Room(room.Name);
		CurrentRoom.maxPlayers = room.MaxPlayers;
		CurrentRoom.open = room.IsOpen;
		CurrentRoom.visible = room.IsVisible;
		CurrentRoom.customProperties = (Hashtable)room.Properties.Clone();
		CurrentRoom.masterClientId = room.MasterClientId;
		CurrentRoom.isLocalClientInside = true;
		CurrentRoom.playerCount = m_players.Count;
		m_lastRoomName = room.Name;
		State = PeerState.Joined;
		if (created) SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
		CountResult(opCode, watch);
	}

	static PhotonPlayer NewPlayer(int actorNr, string name, Hashtable properties)
	{
		var player = new PhotonPlayer(false, actorNr, name);
		player.customProperties = (Hashtable)properties.Clone();
		return player;
	}

	internal bool LeaveRoom()
	{
		if (State != PeerState.Joined)
		{
			Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: not in a room. State: " + State);
			return false;
		}
		State = PeerState.Leaving;
		CountOperation();
		Enqueue(() =>
		{
			PhotonServer.ClientLeave(false);
			LeftRoom();
			Enqueue(ArriveAtMaster);
			SendMonoMessage("OnLeftRoom");
		});
		return true;
	}

	void LeftRoom()
	{
		if (CurrentRoom != null) CurrentRoom.isLocalClientInside = false;
		CurrentRoom = null;
		m_players.Clear();
		LocalPlayer.ID = -1;
	}

	internal bool RaiseEvent(byte eventCode, object content, bool reliable, RaiseEventOptions options)
	{
		if (State != PeerState.Joined || eventCode >= 200)
		{
			Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
			return false;
		}
		int sender = LocalPlayer.ID;
		if (options == null) options = new RaiseEventOptions();
		CountOperation();
		object sent = Serialized(content);
		// reliable is passed to the server, which delivers every event the same way in this stub,
		// while Photon may lose an unreliable event on the way.
		Enqueue(() => PhotonServer.ClientRaiseEvent(eventCode, sent, reliable, options, sender));
		return true;
	}

	/// <summary>The content as it goes on the wire at the call: later changes to the caller's
	/// dictionaries and arrays don't reach what was sent.</summary>
	static object Serialized(object content)
	{
		if (content is System.Collections.IDictionary d)
		{
			var copy = (System.Collections.IDictionary)Activator.CreateInstance(content.GetType());
			foreach (System.Collections.DictionaryEntry e in d) copy[e.Key] = Serialized(e.Value);
			return copy;
		}
		if (content is Array a)
		{
			var copy = (Array)a.Clone();
			for (int i = 0; i < copy.Length; i++) copy.SetValue(Serialized(copy.GetValue(i)), i);
			return copy;
		}
		// Any other object goes on by reference, so later changes to it still reach the receivers
		// in this stub, while Photon serializes the whole content when the call is made.
		return content;
	}

	internal void SetLocalProperties(Hashtable properties)
	{
		if (properties == null)
		{
			properties = new Hashtable();
			foreach (object key in LocalPlayer.customProperties.Keys) properties[key] = null;
		}
		Hashtable changes = PhotonServer.StringKeys(properties);
		PhotonServer.Merge(LocalPlayer.customProperties, changes);
		if (State != PeerState.Joined) return;
		CountOperation();
		Enqueue(() =>
		{
			PhotonServer.ClientSetProperties(changes);
			SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { LocalPlayer, changes });
		});
	}

	// ---- from the server (delivered next frame, if the client is still where the server saw it) ----

	bool IsIn(string roomName)
	{
		return State == PeerState.Joined && CurrentRoom != null && CurrentRoom.name == roomName;
	}

	internal void ServerPlayerJoined(string roomName, int actorNr, string name, Hashtable properties)
	{
		Enqueue(() =>
		{
			if (!IsIn(roomName) || m_players.ContainsKey(actorNr)) return;
			PhotonPlayer player = NewPlayer(actorNr, name, properties);
			m_players[actorNr] = player;
			CurrentRoom.playerCount = m_players.Count;
			SendMonoMessage("OnPhotonPlayerConnected", player);
		});
	}

	internal void ServerPlayerLeft(string roomName, int actorNr)
	{
		Enqueue(() =>
		{
			PhotonPlayer player;
			if (!IsIn(roomName) || !m_players.TryGetValue(actorNr, out player) || player.isLocal) return;
			m_players.Remove(actorNr);
			CurrentRoom.playerCount = m_players.Count;
			SendMonoMessage("OnPhotonPlayerDisconnected", player);
		});
	}

	internal void ServerMasterClientSwitched(string roomName, int actorNr)
	{
		Enqueue(() =>
		{
			if (!IsIn(roomName)) return;
			CurrentRoom.masterClientId = actorNr;
			PhotonPlayer master = GetPlayer(actorNr);
			if (master != null) SendMonoMessage("OnMasterClientSwitched", master);
		});
	}

	internal void ServerEvent(byte eventCode, object content, int senderId)
	{
		Enqueue(() =>
		{
			if (!IsConnected) return;
			var watch = Stopwatch.StartNew();
			PhotonNetwork.EventCallback handler = PhotonNetwork.OnEventCall;
			if (handler != null)
			{
				try { handler(eventCode, content, senderId); }
				catch (Exception e) { Debug.LogException(e); }
			}
			CountEvent(eventCode, watch);
		});
	}

	/// <summary>Called by the server during the pump when the list of rooms changed.</summary>
	internal void ServerRoomListChanged()
	{
		if (State != PeerState.JoinedLobby) return;
		RoomList = PhotonServer.LobbyList();
		SendMonoMessage("OnReceivedRoomListUpdate");
	}

	// ---- callbacks by name ----

	static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

	static MethodInfo[] Methods(Type type, string name)
	{
		Dictionary<string, MethodInfo[]> byName;
		if (!s_methods.TryGetValue(type, out byName)) s_methods[type] = byName = new Dictionary<string, MethodInfo[]>();
		MethodInfo[] found;
		if (byName.TryGetValue(name, out found)) return found;
		var list = new List<MethodInfo>();
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != name || m.IsGenericMethodDefinition) continue;
				MethodInfo baseDefinition = m.GetBaseDefinition();
				if (list.Any(x => x.GetBaseDefinition() == baseDefinition)) continue;
				list.Add(m);
			}
		}
		return byName[name] = list.ToArray();
	}

	internal static void SendMonoMessage(string method)
	{
		Send(method, false, null);
	}

	internal static void SendMonoMessage(string method, object arg)
	{
		Send(method, true, arg);
	}

	/// <summary>Calls the method of that name (any visibility) on every active MonoBehaviour, as PUN does.</summary>
	static void Send(string method, bool hasArg, object arg)
	{
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			foreach (MethodInfo m in Methods(behaviour.GetType(), method))
			{
				if (behaviour == null) break;
				ParameterInfo[] parameters = m.GetParameters();
				object[] args;
				if (parameters.Length == 0) args = null;
				else if (hasArg && parameters.Length == 1 && (arg == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(arg))) args = new[] { arg };
				else continue;
				try
				{
					IEnumerator routine = m.Invoke(behaviour, args) as IEnumerator;
					if (routine != null && behaviour != null && behaviour.gameObject.activeInHierarchy) behaviour.StartCoroutine(routine);
				}
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException != null ? e.InnerException : e, behaviour); }
			}
		}
	}
}
