using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Serialization;
using MsgPack;
using Tests.Support;
using UnityEngine;

namespace Tests.Race
{
	/// <summary>
	/// A race room as a test plays it: the game booted to the lobby (school done; the Loading scene's boat
	/// decorations, which the start does not build, added), a room joined through
	/// NetworkManager, and the race server plugin's side played by the test: its events built with the
	/// project's serializers and handed to the client as the plugin sends them.
	/// </summary>
	internal sealed class RaceRoom : IDisposable
	{
		public const int ChallengeId = 2;
		public const int CourseSize = 1000;
		public readonly GameRun Run;
		public readonly string RoomName;
		/// <summary>The plugin's room clock (it runs in this process, on the engine's clock).</summary>
		public long RoomTimeMs { get { return (long)(Time.time * 1000f); } }
		long m_raceStartMs = -1;

		RaceRoom(GameRun run, string roomName) { Run = run; RoomName = roomName; }

		/// <summary>Boots to the lobby and joins the challenge's room as a racer, or as an observer of it.</summary>
		public static RaceRoom Join(bool observe = false, string roomName = "race-1")
		{
			var run = GameRun.Start();
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);

			if (!run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GameSparks.Core.GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded && PhotonNetwork.connected;
			}, 60f)) throw new TimeoutException("No lobby:\n" + string.Join("\n", run.Exceptions));
			var room = new RaceRoom(run, roomName);
			PhotonServer.OnClientEvent += e =>
			{
				if (e.Code == (byte)EventCodes.BoatStateUpdate) room.Actions.Add(new Dictionary<byte, object>((Dictionary<byte, object>)e.Content));
			};
			if (observe) Singleton<NetworkManager>.Instance.CreateOrJoinObservationRoom(roomName, ChallengeId);
			else Singleton<NetworkManager>.Instance.CreateOrJoinRoom(ChallengeId, 10, roomName);
			if (!run.Until(() => Singleton<GameManager>.Instance.SceneController.IsInGameplayScene && Singleton<GameplayManager>.Instance != null, 20f))
				throw new TimeoutException("No gameplay scene:\n" + string.Join("\n", run.Exceptions));
			return room;
		}

		/// <summary>The boat actions the client sent to the room (event 111), as they were when sent.</summary>
		public readonly List<Dictionary<byte, object>> Actions = new List<Dictionary<byte, object>>();

		/// <summary>The last value the client sent for a field of its boat action.</summary>
		public object LastSent(BoatAction.Fields field)
		{
			var action = Actions.LastOrDefault(a => a.ContainsKey((byte)field));
			return action != null ? action[(byte)field] : null;
		}

		public ServerRoom Server { get { return PhotonServer.Rooms.First(r => r.ClientActor != null); } }
		public int LocalId { get { return PhotonNetwork.player.ID; } }
		public User Local { get { return Singleton<UsersManager>.Instance.LocalUser; } }
		public GameplayManager Gameplay { get { return Singleton<GameplayManager>.Instance; } }

		/// <summary>Start line at Unity z 100 (x 480-520), windward mark at z 700 (x 500), leeward gate at z 200, finish
		/// line at z 400; with a wind mean of 0 (from Unity +z) the legs are upwind, downwind, upwind.</summary>
		public static GameConfig Config(float windSpeed = 12f)
		{
			var config = new GameConfig
			{
				Challenge = new ChallengeConfig(),
				Boat = new BoatConfig(),
				Course = new CourseConfig { Name = "Test", Size = CourseSize, Laps = 1 },
				Wind = Tests.Physics.PhysicsConfigs.SteadyWind(windSpeed, 0f),
				Rule = new RuleConfig(),
				Room = new RoomConfig { ChallengeID = ChallengeId, MaxPlayersCount = 10 },
				Server = new ServerConfig(),
			};
			config.Boat.General.UnityTag = "star";
			Beacon(config, "start", 480, 900);
			Beacon(config, "start", 520, 900);
			Beacon(config, null, 500, 300);
			Beacon(config, null, 480, 800);
			Beacon(config, null, 520, 800);
			Beacon(config, null, 480, 600);
			Beacon(config, null, 520, 600);
			string[] leave = { "s", "p", "p", "s", "p", "s", "p" };
			for (int i = 0; i < leave.Length; i++)
				config.Course.Marks.Add(new CourseConfig.Mark { ID = i + 1, Name = "m" + (i + 1), Beacon = i + 1, Leave = leave[i] });
			Leg(config, "1,2", "3");
			Leg(config, "3", "4,5");
			Leg(config, "4,5", "6,7");
			return config;
		}

		static void Leg(GameConfig config, string start, string end)
		{
			config.Course.Legs.Add(new CourseConfig.Leg { Order = (config.Course.Legs.Count + 1).ToString(), LapID = 1,
				Start = new CourseConfig.Leg.Marks { MarksCommaSeparated = start }, End = new CourseConfig.Leg.Marks { MarksCommaSeparated = end } });
		}

		static void Beacon(GameConfig config, string type, double x, double y)
		{
			int id = config.Course.Beacons.Count + 1;
			config.Course.Beacons.Add(new CourseConfig.Beacon { Type = type, ID = id, Radius = 2, Position = new XmlVector2D { x = x, y = y } });
		}

		/// <summary>The level config (event 113), as the plugin answers the client's request.</summary>
		public void SendConfig(GameConfig config)
		{
			PhotonServer.SendEventToClient((byte)EventCodes.LevelConfigXMLResponse, new GameConfigSerializer().Serialize(config));
			Run.Until(() => Gameplay.IsInit, 5f);
		}

		/// <summary>A remote racer joining the room; its actor number.</summary>
		public int AddRacer(string nickname)
		{
			return PhotonServer.AddRemotePlayer(RoomName, nickname);
		}

		/// <summary>Boat states (event 111) for the given actors, with the race state, its time to the next one,
		/// the room time and, once racing, the race start time.</summary>
		public void SendStates(RaceStateIDs raceState, int timeToTransitionMs, params Boat[] boats)
		{
			var collection = new BoatStateUpdateCollection();
			collection.Resize(boats.Length);
			for (int i = 0; i < boats.Length; i++)
			{
				collection.SetByBoatStateAndIndex(i, boats[i].Actor, boats[i].State);
				collection.SetByUserStateAndIndex(i, boats[i].UserState, boats[i].Leg, boats[i].Penalties.Length > 0);
				collection.SetPriorityRuleByIndex(i, boats[i].Rule, boats[i].HasPriority);
				collection.SetByPenaltyCollectionAndIndex(i, new LinkedList<PenaltyInfo>(boats[i].Penalties));
				if (boats[i].Actor == LocalId) collection.SetByPenaltyCollectionForLocalUser(new LinkedList<PenaltyInfo>(boats[i].Penalties));
			}
			collection.SetByRaceStateInfo(raceState, timeToTransitionMs);
			collection.RoomTimeMs = RoomTimeMs;
			if (raceState >= RaceStateIDs.Racing && m_raceStartMs < 0) m_raceStartMs = RoomTimeMs;
			collection.RaceStartTimeMs = m_raceStartMs;
			foreach (var field in typeof(BoatStateUpdateCollection).GetFields().Where(f => f.FieldType == typeof(bool) && f.Name.StartsWith("Has")))
				field.SetValue(collection, field.Name != "HasAllPriorityRules" && (field.Name != "HasRuleRaceStartTimeMs" || m_raceStartMs >= 0));
			using (var stream = new MemoryStream())
			using (var compressor = new ZipCompressor())
			{
				collection.PackToMessage(Packer.Create(stream), new PackingOptions());
				PhotonServer.SendEventToClient((byte)EventCodes.BoatStateUpdate, new Dictionary<byte, object> { { 0, compressor.Compress(stream.ToArray()) } });
			}
		}

		/// <summary>One boat as the plugin reports it.</summary>
		public sealed class Boat
		{
			public int Actor;
			public BoatState State;
			public UserStateIDs UserState = UserStateIDs.NotStarted;
			public byte Leg;
			public PriorityRuleIDs Rule;
			public bool HasPriority;
			public PenaltyInfo[] Penalties = new PenaltyInfo[0];

			/// <summary>At a Unity position (x, z), sailing a course (degrees clockwise from Unity +z, the simulation's
			/// heading), at a speed.</summary>
			public Boat(int actor, float x, float z, float course = 0f, float knots = 0f)
			{
				Actor = actor;
				State = new BoatState();
				State.Advance.Position = OBRARENSimulationProjection.FromUnityPosition(new Vector3(x, 0f, z));
				State.Rotation.HeadingDegrees = course;
				State.Advance.SpeedKnots = knots;
				State.Action.AngleTarget = float.NaN;
			}
		}

		/// <summary>What the client raised to the room with the given code, oldest first.</summary>
		public List<RaisedEvent> Raised(EventCodes code)
		{
			return PhotonServer.RaisedEvents.Where(e => e.Code == (byte)code).ToList();
		}

		/// <summary>Fails with the game's logged exceptions, if any.</summary>
		public void AssertNoExceptions()
		{
			Xunit.Assert.True(Run.Exceptions.Count == 0, string.Join("\n", Run.Exceptions));
		}

		public void Dispose() { Run.Dispose(); }
	}
}
