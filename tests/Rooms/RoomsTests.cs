/*
 * Drives the networking layer through Photon room cases against the test PhotonServer. Each test
 * boots to the lobby with challenges 14 and 15, then creates, joins, leaves, rejoins or is refused
 * rooms. Room builds server rooms with the same lobby-listed properties the client sets on its own
 * rooms, so matchmaking can read them. Results are awaited by polling InRace or InLobby with
 * run.Until, and each test ends by asserting that RoomsRun.Faults found no exception on the lobby
 * and network paths.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Serialization;
using ExitGames.Client.Photon;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Rooms
{
	public class RoomsTests
	{
		static NetworkManager Network { get { return Singleton<NetworkManager>.Instance; } }
		/// <summary>
		/// Inside this class Scenes names the game's scene controller, not the Scenes helper that
		/// RoomsRun uses.
		/// </summary>
		static SceneController Scenes { get { return Singleton<GameManager>.Instance.SceneController; } }

		/// <summary>
		/// A race counts as entered only once the Photon room is joined and the gameplay scene is
		/// loaded as well.
		/// </summary>
		static bool InRace() { return PhotonNetwork.inRoom && Scenes.IsInGameplayScene; }
		/// <summary>
		/// All three must hold, so polling this waits until the scene change and the return to the
		/// Photon lobby have both finished.
		/// </summary>
		static bool InLobby() { return !PhotonNetwork.inRoom && Scenes.IsInLobbyScene && PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby; }

		/// <summary>
		/// Shaped like a room the client creates itself: challenge C and state R, with G and T
		/// listed in the lobby, the main plugin and a 30000 ms player TTL. A maxPlayers of 1 plus
		/// one remote player makes a full room.
		/// </summary>
		static ServerRoom Room(string name, int challengeId, RaceStateIDs state, byte maxPlayers = 8)
		{
			return PhotonServer.CreateRoom(name, new RoomOptions { maxPlayers = maxPlayers, PlayerTtl = 30000, plugins = new[] { "main" }, customRoomPropertiesForLobby = new[] { "C", "R", "G", "T" },
				customRoomProperties = new Hashtable { { "C", challengeId }, { "R", state }, { "G", 0 }, { "T", 0 } } });
		}

		static GameRun Lobby()
		{
			// Two challenges, so rooms of challenge 14 can be told apart from rooms of 15.
			return RoomsRun.ToLobby(RoomsRun.Challenge(14, "Always", 8), RoomsRun.Challenge(15, "Other", 8));
		}

		[Fact]
		public void WithoutAMatchingRoomPlayCreatesTheChallengesRoomAndReturnToLobbyLeavesIt()
		{
			using (var run = Lobby())
			{
				// Three rooms that matchmaking must skip: one already racing, one of the other
				// challenge, and one whose only place is taken.
				Room("racing", 14, RaceStateIDs.Racing);
				Room("otherChallenge", 15, RaceStateIDs.Pending);
				Room("full", 14, RaceStateIDs.Pending, 1);
				PhotonServer.AddRemotePlayer("full", "Bob");
				// Gives the new rooms a second to reach the client's lobby list before matching
				// starts.
				run.Run(1f);

				Assert.True(Network.CreateOrJoinRoom(14, 8));
				Assert.True(run.Until(InRace, 10f));
				var room = PhotonServer.FindRoom(PhotonNetwork.room.name);
				// None of the decoys was picked, so the client made a room of its own.
				Assert.DoesNotContain(room.Name, new[] { "racing", "otherChallenge", "full" });
				Assert.Equal(14, room.Properties["C"]);
				Assert.Equal(RaceStateIDs.Pending, room.Properties["R"]);
				Assert.Equal(0, room.Properties["T"]);
				// The created room carries the same options that Room uses, so other clients can
				// match on its C and R.
				Assert.Equal(new[] { "C", "R", "G", "T" }, room.PropsListedInLobby);
				Assert.Equal(new[] { "main" }, room.Plugins);
				Assert.Equal(8, room.MaxPlayers);
				Assert.Equal(30000, room.PlayerTtl);
				Assert.Contains(room.Name, Network.PendingRooms);

				Network.ReturnToLobby();
				Assert.True(run.Until(InLobby, 10f));
				// Leaving as the only player removes the room from the server.
				Assert.Null(PhotonServer.FindRoom(room.Name));
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	
		[Fact]
		public void PrivateDuelAndObserverRoomsAreJoinedAsTheirScreensAsk()
		{
			using (var run = Lobby())
			{
				// a private race: the host made the room, the guest waits for it in the list and joins
				Network.StartCoroutine(Network.JoinPrivateRoom("private-7Q2", 14));
				// The room does not exist yet, so a second later JoinPrivateRoom must still be
				// waiting rather than have created it.
				run.Run(1f);
				Assert.False(PhotonNetwork.inRoom);
				Room("private-7Q2", 14, RaceStateIDs.Pending);
				// Once the host's room appears with a player in it, the waiting coroutine joins
				// it, and the host is listed before the local player.
				PhotonServer.AddRemotePlayer("private-7Q2", "Host");
				Assert.True(run.Until(InRace, 10f));
				Assert.Equal("private-7Q2", PhotonNetwork.room.name);
				Assert.Equal(new[] { "Host", PhotonNetwork.playerName }, PhotonNetwork.playerList.Select(p => p.name));
				Network.ReturnToLobby();
				Assert.True(run.Until(InLobby, 10f));

				// a duel proposed to us: no room comes within the time given, then the proposer's room comes
				bool? joined = null;
				// With a 2 s limit and no duel-1 room, the callback reports false, well within the
				// 5 s that Until allows.
				Network.StartCoroutine(Network.JoinDuelRoom("duel-1", 14, false, ok => joined = ok, 2f));
				Assert.True(run.Until(() => joined.HasValue, 5f));
				Assert.False(joined.Value);
				joined = null;
				// duel-2 appears after one second, inside the 10 s limit, so this time the
				// callback reports true.
				Network.StartCoroutine(Network.JoinDuelRoom("duel-2", 14, false, ok => joined = ok, 10f));
				run.Run(1f);
				Room("duel-2", 14, RaceStateIDs.Pending, 2);
				Assert.True(run.Until(InRace, 10f));
				Assert.True(joined.Value);
				Assert.Equal("duel-2", PhotonNetwork.room.name);
				Network.ReturnToLobby();
				Assert.True(run.Until(InLobby, 10f));

				// a duel we proposed: our room for two
				Network.StartCoroutine(Network.JoinDuelRoom("duel-3", 14, true));
				// With the proposer flag set, the client creates duel-3 itself, with two places
				// and its challenge in C.
				Assert.True(run.Until(InRace, 10f));
				Assert.Equal(2, PhotonServer.FindRoom("duel-3").MaxPlayers);
				Assert.Equal(14, PhotonNetwork.room.customProperties["C"]);
				Network.ReturnToLobby();
				Assert.True(run.Until(InLobby, 10f));

				// watching a race: its observer room, served by the observer plugin
				Room("r14", 14, RaceStateIDs.Racing);
				PhotonServer.AddRemotePlayer("r14", "Bob");
				run.Run(1f);
				Network.CreateOrJoinObservationRoom("r14", 14);
				Assert.True(run.Until(InRace, 10f));
				Assert.Equal("observe_r14", PhotonNetwork.room.name);
				Assert.Equal(new[] { "observer" }, PhotonServer.FindRoom("observe_r14").Plugins);
				Assert.True(NetworkManager.IsSpectatorMode);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	
		[Fact]
		public void AfterADropTheLobbyReconnectsAndARaceIsRejoinedUntilTheRoomIsGone()
		{
			using (var run = Lobby())
			{
				// A drop in the lobby: the client must notice it and get back to the lobby within
				// 5 s, with no call from the test.
				PhotonServer.DropConnection();
				run.Run(0.5f);
				Assert.False(PhotonNetwork.connected);
				Assert.True(run.Until(InLobby, 5f));

				Assert.True(Network.CreateOrJoinRoom(14, 8));
				Assert.True(run.Until(InRace, 10f));
				string room = PhotonNetwork.room.name;
				// The name and the actor number are kept to check that the rejoin takes the same
				// place.
				int actor = PhotonNetwork.player.ID;
				PhotonServer.AddRemotePlayer(room, "Bob");
				run.Run(2f);

				// in a race: the same place in the same room, the reconnect popup meanwhile
				var popup = Ui.Get<GameObject>(ReconnectManager.Instance, "container");
				// A drop during a race shows the reconnect popup until the client is back in the
				// same room.
				PhotonServer.DropConnection();
				Assert.True(run.Until(() => popup.activeSelf, 3f));
				Assert.True(run.Until(() => PhotonNetwork.inRoom, 10f));
				Assert.Equal(room, PhotonNetwork.room.name);
				Assert.Equal(actor, PhotonNetwork.player.ID);
				// The remote player joined right after the local one, so it holds the next actor
				// number.
				Assert.Equal(new[] { actor, actor + 1 }, PhotonNetwork.playerList.Select(p => p.ID));
				Assert.True(Scenes.IsInGameplayScene);
				Assert.True(run.Until(() => !popup.activeSelf, 3f));

				// the room closed while the player was away: back to the lobby
				PhotonServer.DropConnection();
				// The room is removed while the client is disconnected, so there is nothing to
				// rejoin and it must fall back to the lobby; 20 s covers the reconnect and the
				// return.
				run.Run(0.1f);
				PhotonServer.RemoveRoom(room);
				Assert.True(run.Until(InLobby, 20f));
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	
		/// <summary>The level config as the race plugin sends it (event 113).</summary>
		static Dictionary<byte, object> LevelConfig(string course)
		{
			// Only the course name changes between calls, and the tests tell the configs apart by
			// it.
			var config = new GameConfig
			{
				Challenge = new ChallengeConfig { ID = "14", CountDownSec = 30 },
				Boat = new BoatConfig(),
				Course = new CourseConfig { Name = course, Size = 800, Laps = 1 },
				Wind = new WindConfig { Seed = 5, WindSpeedMean = 14 },
				Rule = new RuleConfig(),
				Room = new RoomConfig { MaxPlayersCount = 8 },
				Server = new ServerConfig { BoatStateUpdateIntervalMs = 100 },
			};
			return new GameConfigSerializer().Serialize(config);
		}

		static int ConfigRequests(string room)
		{
			// Counts every RequestLevelConfigXML raised for that one room, whoever raised it.
			return PhotonServer.RaisedEvents.Count(e => e.RoomName == room && e.Code == (byte)EventCodes.RequestLevelConfigXML);
		}

		[Fact]
		public void EachRoomAsksForItsLevelConfigAndTheAnswerReachesEveryoneWaiting()
		{
			using (var run = Lobby())
			{
				Assert.True(Network.CreateOrJoinRoom(14, 8));
				Assert.True(run.Until(InRace, 10f));
				string first = PhotonNetwork.room.name;
				Assert.True(run.Until(() => ConfigRequests(first) == 1, 5f));
				// someone joins before the answer: the newcomer waits for the config too
				int bob = PhotonServer.AddRemotePlayer(first, "Bob");
				Assert.True(run.Until(() => ConfigRequests(first) == 2, 5f));
				// One response answers both requests: the client's config is set and the remote
				// player becomes a known user.
				PhotonServer.SendEventToClient((byte)EventCodes.LevelConfigXMLResponse, LevelConfig("First bay"));
				Assert.True(run.Until(() => Network.CurrentGameConfig != null, 5f));
				Assert.Equal("First bay", Network.CurrentGameConfig.Course.Name);
				Assert.True(run.Until(() => Singleton<UsersManager>.Instance.GetUserById(bob) != null, 5f));

				// the next race asks for its own config, and one sent late to the lobby changes nothing
				Network.ReturnToLobby();
				Assert.True(run.Until(InLobby, 10f));
				// A late response that arrives in the lobby must not be taken as the next room's
				// config; the second room still raises exactly one request of its own.
				PhotonServer.SendEventToClient((byte)EventCodes.LevelConfigXMLResponse, LevelConfig("First bay"));
				run.Run(0.5f);
				Assert.True(Network.CreateOrJoinRoom(15, 8));
				Assert.True(run.Until(InRace, 10f));
				string second = PhotonNetwork.room.name;
				Assert.True(run.Until(() => ConfigRequests(second) == 1, 5f));
				PhotonServer.SendEventToClient((byte)EventCodes.LevelConfigXMLResponse, LevelConfig("Second bay"));
				// The config is replaced by the new one, not kept from the first race.
				Assert.True(run.Until(() => Network.CurrentGameConfig.Course.Name == "Second bay", 5f));
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	
		[Fact]
		public void ForceStartAsksTheServerToStartTheRaceAndAKickSendsThePlayerBack()
		{
			using (var run = Lobby())
			{
				Assert.True(Network.CreateOrJoinRoom(14, 8));
				Assert.True(run.Until(InRace, 10f));
				string room = PhotonNetwork.room.name;
				// StartArena must raise ForceRaceStart in this room and no KickStart, and the
				// player stays in the room.
				Network.StartArena();
				Assert.True(run.Until(() => PhotonServer.RaisedEvents.Any(e => e.RoomName == room && e.Code == (byte)EventCodes.ForceRaceStart), 2f));
				Assert.DoesNotContain(PhotonServer.RaisedEvents, e => e.Code == (byte)EventCodes.KickStart);
				Assert.True(PhotonNetwork.inRoom);

				// A KickStart from the server, with no data, sends the client back to the lobby.
				PhotonServer.SendEventToClient((byte)EventCodes.KickStart, null);
				Assert.True(run.Until(InLobby, 10f));
				Assert.Empty(RoomsRun.Faults(run));
			}
		}

		[Fact]
		public void RefusedJoinsKeepThePlayerInTheLobbyAndSayWhy()
		{
			using (var run = Lobby())
			{
				Room("started", 14, RaceStateIDs.Racing);
				Room("full", 14, RaceStateIDs.Pending, 1);
				PhotonServer.AddRemotePlayer("full", "Bob");
				run.Run(1f);

				// the race plugin turns the player away: the race has started
				PhotonServer.PluginJoinCheck = room => "WRONG_RACE_STATE: Racing";
				// PluginJoinCheck makes the server refuse the join with this message. JoinRoom
				// still returns true, yet the player must stay in the lobby, with the
				// already-started info shown and the default info hidden.
				Assert.True(Network.JoinRoom("started"));
				var couldNotJoin = CouldNotJoinRacePopupDialog.Instance;
				Assert.True(run.Until(() => couldNotJoin.Visible, 5f));
				Assert.True(Ui.Get<GameObject>(couldNotJoin, "m_infoAlreadyStarted").activeSelf);
				Assert.False(Ui.Get<GameObject>(couldNotJoin, "m_infoDefault").activeSelf);
				Assert.True(InLobby());

				// the player is in another race on another device
				PhotonServer.PluginJoinCheck = room => "USER_ALREADY_PLAYING";
				// This refusal message brings up a different popup, the logged-twice one.
				Assert.True(Network.JoinRoom("started"));
				Assert.True(run.Until(() => LoggedTwicePopupDialog.Instance.Visible, 5f));
				Assert.True(InLobby());

				// a full room
				PhotonServer.PluginJoinCheck = null;
				// With null no refusal message is set, and the join fails only because the room is
				// full: the player stays in the lobby and the room's active count stays 1.
				Assert.True(Network.JoinRoom("full"));
				run.Run(2f);
				Assert.True(InLobby());
				Assert.Equal(1, PhotonServer.FindRoom("full").ActiveCount);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	}
}
