// Stand-in for the Photon server (self-hosted game server, not rebuilt): rooms, players, properties, the
// lobby's room list and events, in process. It serves the host names in Hosts; the game's client is the one
// PUN client of this process, other players are "remote" players a test adds. The race server plugin is not
// rebuilt: tests feed its events with SendEventToClient and read what the client raised in RaisedEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public class ServerActor
{
	public int ActorNr { get; internal set; }
	public string Name { get; internal set; }
	public string UserId { get; internal set; }
	public Hashtable Properties { get; internal set; }
	/// <summary>The actor of this process's client.</summary>
	public bool IsClient { get; internal set; }
	/// <summary>Disconnected, keeping its place for the room's PlayerTtl.</summary>
	public bool IsInactive { get; internal set; }
	internal float InactiveSince;
}

public class ServerRoom
{
	public string Name { get; internal set; }
	public byte MaxPlayers { get; internal set; }
	public bool IsOpen { get; internal set; }
	public bool IsVisible { get; internal set; }
	public int PlayerTtl { get; internal set; }
	public string[] Plugins { get; internal set; }
	public Hashtable Properties { get; internal set; }
	public string[] PropsListedInLobby { get; internal set; }
	public int MasterClientId { get; internal set; }
	public readonly List<ServerActor> Actors = new List<ServerActor>();
	internal int NextActorNr = 1;

	public ServerActor ClientActor { get { return Actors.FirstOrDefault(a => a.IsClient); } }

	public int ActiveCount { get { return Actors.Count(a => !a.IsInactive); } }

	internal bool IsFull { get { return MaxPlayers > 0 && Actors.Count >= MaxPlayers; } }
}

/// <summary>An event the client raised, as the server received it.</summary>
public class RaisedEvent
{
	public byte Code;
	public object Content;
	public string RoomName;
}

public static class PhotonServer
{
	public const short GameIdAlreadyExists = 32766;
	public const short GameFull = 32765;
	public const short GameClosed = 32764;
	public const short NoRandomMatchFound = 32760;
	public const short GameDoesNotExist = 32758;
	public const short PluginReportedError = 32752;
	public const short JoinFailedFoundInactiveJoiner = 32749;
	public const short JoinFailedWithRejoinerNotFound = 32748;
	public const short JoinFailedFoundActiveJoiner = 32746;

	/// <summary>Host names this server answers (case-insensitive); connecting elsewhere fails.</summary>
	public static readonly List<string> Hosts = new List<string>();

	/// <summary>Every event the client raised, oldest first.</summary>
	public static readonly List<RaisedEvent> RaisedEvents = new List<RaisedEvent>();

	/// <summary>Raised when the client's event reaches the server (tests answer in place of the plugin).</summary>
	public static event Action<RaisedEvent> OnClientEvent;

	/// <summary>The room plugin's say on a create/join/rejoin of the client: null accepts, text refuses with PluginReportedError.</summary>
	public static Func<ServerRoom, string> PluginJoinCheck;

	static readonly List<ServerRoom> s_rooms = new List<ServerRoom>();
	static ServerRoom s_clientRoom;
	static bool s_roomListChanged;

	static PhotonServer()
	{
		Reset();
		PhotonNetwork.Init();
	}

	/// <summary>Back to no rooms, no events and the default hosts (also on EngineLoop.Reset).</summary>
	public static void Reset()
	{
		Hosts.Clear();
		Hosts.AddRange(new[] { "localhost", "127.0.0.1", "prod.game-server.example", "staging.game-server.example" });
		RaisedEvents.Clear();
		OnClientEvent = null;
		PluginJoinCheck = null;
		s_rooms.Clear();
		s_clientRoom = null;
		s_roomListChanged = false;
	}

	public static IList<ServerRoom> Rooms { get { return s_rooms.AsReadOnly(); } }

	public static ServerRoom FindRoom(string name)
	{
		return s_rooms.FirstOrDefault(r => r.Name == name);
	}

	/// <summary>A room made by someone else (it stays until its players are gone or RemoveRoom).</summary>
	public static ServerRoom CreateRoom(string name, RoomOptions options)
	{
		if (FindRoom(name) != null) throw new InvalidOperationException("Room exists: " + name);
		ServerRoom room = NewRoom(name, options != null ? options : new RoomOptions());
		s_rooms.Add(room);
		s_roomListChanged = true;
		return room;
	}

	public static void RemoveRoom(string name)
	{
		ServerRoom room = FindRoom(name);
		if (room == null) return;
		if (room == s_clientRoom) throw new InvalidOperationException("The client is in room " + name);
		s_rooms.Remove(room);
		s_roomListChanged = true;
	}

	/// <summary>A remote player joins the room; its actor number, or -1 when the room is missing, closed or full.</summary>
	public static int AddRemotePlayer(string roomName, string nickName, Hashtable properties = null)
	{
		ServerRoom room = FindRoom(roomName);
		if (room == null || !room.IsOpen || room.IsFull) return -1;
		var actor = new ServerActor { ActorNr = room.NextActorNr++, Name = nickName, UserId = Guid.NewGuid().ToString(), Properties = new Hashtable() };
		Merge(actor.Properties, StringKeys(properties));
		room.Actors.Add(actor);
		if (ClientIsIn(room)) PhotonNetwork.networkingPeer.ServerPlayerJoined(room.Name, actor.ActorNr, actor.Name, actor.Properties);
		UpdateMaster(room);
		s_roomListChanged = true;
		return actor.ActorNr;
	}

	/// <summary>An event to the client (as the room plugin sends them), delivered to OnEventCall next frame.</summary>
	public static void SendEventToClient(byte code, object content, int senderId = 0)
	{
		PhotonNetwork.networkingPeer.ServerEvent(code, content, senderId);
	}

	/// <summary>The client's connection drops: its actor turns inactive (or leaves when PlayerTtl is 0).</summary>
	public static void DropConnection(DisconnectCause cause = DisconnectCause.DisconnectByServerTimeout)
	{
		PhotonNetwork.networkingPeer.ConnectionLost(cause);
	}

	// ---- the client's side of the wire ----

	internal static bool Serves(string host)
	{
		return host != null && Hosts.Any(h => string.Equals(h, host, StringComparison.OrdinalIgnoreCase));
	}

	internal static RoomInfo[] LobbyList()
	{
		var list = new List<RoomInfo>();
		foreach (ServerRoom room in s_rooms)
		{
			if (!room.IsVisible) continue;
			var info = new RoomInfo(room.Name);
			info.playerCount = room.ActiveCount;
			info.maxPlayers = room.MaxPlayers;
			info.open = room.IsOpen;
			info.visible = true;
			info.customProperties = LobbyProperties(room);
			list.Add(info);
		}
		return list.ToArray();
	}

	static Hashtable LobbyProperties(ServerRoom room)
	{
		var props = new Hashtable();
		foreach (string key in room.PropsListedInLobby)
		{
			object value;
			if (key != null && room.Properties.TryGetValue(key, out value)) props[key] = value;
		}
		return props;
	}

	internal static short ClientJoin(string name, RoomOptions createOptions, bool mustCreate, bool rejoin, string userId, PhotonPlayer client, out ServerRoom room, out bool created, out string message)
	{
		created = false;
		message = null;
		room = name != null ? FindRoom(name) : null;
		ServerActor actor = null;
		if (room == null)
		{
			if (createOptions == null || rejoin)
			{
				message = "Game does not exist";
				return GameDoesNotExist;
			}
			room = NewRoom(name != null ? name : Guid.NewGuid().ToString(), createOptions);
			created = true;
		}
		else
		{
			actor = room.Actors.FirstOrDefault(a => a.UserId == userId);
			if (mustCreate)
			{
				message = "A game with the specified id already exist.";
				return GameIdAlreadyExists;
			}
			if (actor != null && !actor.IsInactive)
			{
				message = "Join failed: found active joiner with the same user id.";
				return JoinFailedFoundActiveJoiner;
			}
			if (rejoin && actor == null)
			{
				message = "Rejoin failed: user id not found in the room.";
				return JoinFailedWithRejoinerNotFound;
			}
			if (!rejoin && actor != null)
			{
				message = "Join failed: found inactive joiner with the same user id.";
				return JoinFailedFoundInactiveJoiner;
			}
			if (!rejoin && !room.IsOpen)
			{
				message = "Game closed";
				return GameClosed;
			}
			if (!rejoin && room.IsFull)
			{
				message = "Game full";
				return GameFull;
			}
		}
		message = PluginJoinCheck != null ? PluginJoinCheck(room) : null;
		if (message != null) return PluginReportedError;
		if (created) s_rooms.Add(room);
		Enter(room, actor, userId, client);
		return 0;
	}

	internal static short ClientJoinRandom(Hashtable expected, byte expectedMaxPlayers, string userId, PhotonPlayer client, out ServerRoom room, out string message)
	{
		Hashtable filter = StringKeys(expected);
		foreach (ServerRoom candidate in s_rooms)
		{
			if (!candidate.IsOpen || !candidate.IsVisible || candidate.IsFull) continue;
			if (expectedMaxPlayers > 0 && candidate.MaxPlayers != expectedMaxPlayers) continue;
			if (candidate.Actors.Any(a => a.UserId == userId)) continue;
			Hashtable listed = LobbyProperties(candidate);
			if (filter.Any(f => !listed.ContainsKey(f.Key) || !Equals(listed[f.Key], f.Value))) continue;
			bool created;
			return ClientJoin(candidate.Name, null, false, false, userId, client, out room, out created, out message);
		}
		room = null;
		message = "No match found";
		return NoRandomMatchFound;
	}

	static void Enter(ServerRoom room, ServerActor actor, string userId, PhotonPlayer client)
	{
		if (actor == null)
		{
			actor = new ServerActor { ActorNr = room.NextActorNr++, UserId = userId, IsClient = true };
			room.Actors.Add(actor);
		}
		actor.IsInactive = false;
		actor.Name = client.name;
		actor.Properties = (Hashtable)client.customProperties.Clone();
		s_clientRoom = room;
		if (room.MasterClientId == 0 || room.Actors.All(a => a.ActorNr != room.MasterClientId || a.IsInactive)) room.MasterClientId = actor.ActorNr;
		s_roomListChanged = true;
	}

	internal static void ClientLeave(bool becomeInactive)
	{
		ServerRoom room = s_clientRoom;
		s_clientRoom = null;
		ServerActor actor = room != null ? room.ClientActor : null;
		if (actor == null) return;
		if (becomeInactive && room.PlayerTtl != 0)
		{
			actor.IsInactive = true;
			actor.InactiveSince = Time.realtimeSinceStartup;
			UpdateMaster(room);
			s_roomListChanged = true;
		}
		else RemoveActor(room, actor);
	}

	/// <summary>The client's link is gone: as a leave that keeps its place for PlayerTtl.</summary>
	internal static void ClientDisconnected()
	{
		ClientLeave(true);
	}

	internal static void ClientSetProperties(Hashtable changes)
	{
		ServerActor actor = s_clientRoom != null ? s_clientRoom.ClientActor : null;
		if (actor != null) Merge(actor.Properties, changes);
	}

	internal static void ClientRaiseEvent(byte code, object content, bool reliable, RaiseEventOptions options, int senderId)
	{
		ServerRoom room = s_clientRoom;
		if (room == null) return;
		IEnumerable<ServerActor> active = room.Actors.Where(a => !a.IsInactive);
		if (options.TargetActors != null) active = active.Where(a => options.TargetActors.Contains(a.ActorNr));
		else if (options.Receivers == ReceiverGroup.Others) active = active.Where(a => a.ActorNr != senderId);
		else if (options.Receivers == ReceiverGroup.MasterClient) active = active.Where(a => a.ActorNr == room.MasterClientId);
		int[] receivers = active.Select(a => a.ActorNr).ToArray();
		var raised = new RaisedEvent { Code = code, Content = content, RoomName = room.Name };
		RaisedEvents.Add(raised);
		if (receivers.Contains(senderId)) PhotonNetwork.networkingPeer.ServerEvent(code, content, senderId);
		if (OnClientEvent != null) OnClientEvent(raised);
	}

	/// <summary>Once a frame: inactive actors past their PlayerTtl go, and the lobby hears of room changes.</summary>
	internal static void Tick()
	{
		float now = Time.realtimeSinceStartup;
		foreach (ServerRoom room in s_rooms.ToArray())
		{
			foreach (ServerActor actor in room.Actors.ToArray())
			{
				if (actor.IsInactive && room.PlayerTtl >= 0 && (now - actor.InactiveSince) * 1000f >= room.PlayerTtl) RemoveActor(room, actor);
			}
		}
		if (!s_roomListChanged) return;
		s_roomListChanged = false;
		PhotonNetwork.networkingPeer.ServerRoomListChanged();
	}

	// ---- helpers ----

	static ServerRoom NewRoom(string name, RoomOptions options)
	{
		var room = new ServerRoom
		{
			Name = name,
			MaxPlayers = options.maxPlayers,
			IsOpen = options.isOpen,
			IsVisible = options.isVisible,
			PlayerTtl = options.PlayerTtl,
			Plugins = options.plugins,
			Properties = new Hashtable(),
			PropsListedInLobby = options.customRoomPropertiesForLobby != null ? options.customRoomPropertiesForLobby : new string[0]
		};
		Merge(room.Properties, StringKeys(options.customRoomProperties));
		return room;
	}

	static bool ClientIsIn(ServerRoom room)
	{
		return room == s_clientRoom;
	}

	static void RemoveActor(ServerRoom room, ServerActor actor)
	{
		room.Actors.Remove(actor);
		if (actor.IsClient && s_clientRoom == room) s_clientRoom = null;
		if (ClientIsIn(room)) PhotonNetwork.networkingPeer.ServerPlayerLeft(room.Name, actor.ActorNr);
		UpdateMaster(room);
		if (room.Actors.Count == 0) s_rooms.Remove(room);
		s_roomListChanged = true;
	}

	/// <summary>The master client is the lowest active actor when the current one is gone or inactive.</summary>
	static void UpdateMaster(ServerRoom room)
	{
		if (room.Actors.Any(a => a.ActorNr == room.MasterClientId && !a.IsInactive)) return;
		ServerActor next = room.Actors.Where(a => !a.IsInactive).OrderBy(a => a.ActorNr).FirstOrDefault();
		int master = next != null ? next.ActorNr : 0;
		if (master == room.MasterClientId) return;
		room.MasterClientId = master;
		if (master != 0 && ClientIsIn(room)) PhotonNetwork.networkingPeer.ServerMasterClientSwitched(room.Name, master);
	}

	/// <summary>Only string keys are custom properties (as PUN keeps them).</summary>
	internal static Hashtable StringKeys(Hashtable properties)
	{
		var result = new Hashtable();
		if (properties == null) return result;
		foreach (var pair in properties)
		{
			if (pair.Key is string) result[pair.Key] = pair.Value;
		}
		return result;
	}

	/// <summary>Sets the changes on the target; a null value removes the key. Values are kept as given.</summary>
	internal static void Merge(Hashtable target, Hashtable changes)
	{
		if (changes == null) return;
		foreach (var pair in changes)
		{
			if (pair.Value == null) target.Remove(pair.Key);
			else target[pair.Key] = pair.Value;
		}
	}
}
