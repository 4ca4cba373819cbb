/*
 * Checks how the race HUD and the player's data follow the server's ranking, boost, penalty,
 * priority, finish and summary events. Each test joins a RaceRoom, adds remote racers, waits for
 * the config request, sends the config and, once the users exist, their nicknames; RaceWithBob
 * does this for a two-boat race. The tests then send boat states from set positions, run the game
 * for a while and read the ranking manager, the HUD's components and texts, and the player
 * details. Text finds a named text among a component's children, inactive ones included.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Serialization;
using Tests.Support;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Race
{
	public class RankingTests
	{
		static string Text(Component root, string name)
		{
			// Takes the first text with that name, and throws if there is none.
			return root.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == name).text;
		}

		/// <summary>The race server sets up the room's race with Bob, and names its two racers.</summary>
		static int RaceWithBob(RaceRoom room)
		{
			int bob = room.AddRacer("Bob");
			Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
			room.SendConfig(RaceRoom.Config(12f));
			// Nicknames are sent only once both users exist, keyed by actor number cast to a byte.
			Assert.True(room.Run.Until(() => Singleton<UsersManager>.Instance.UsersCount == 2, 5f));
			PhotonServer.SendEventToClient((byte)EventCodes.NicknamesUpdate, new Dictionary<byte, object> { { (byte)room.LocalId, "Guest1" }, { (byte)bob, "Bob" } });
			return bob;
		}

		[Fact]
		public void RankingBoostPenaltiesPrioritiesFinishAndSummariesUpdateTheHudAndThePlayer()
		{
			using (var room = RaceRoom.Join())
			{
				int bob = room.AddRacer("Bob");
				int carl = room.AddRacer("Carl");
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config(12f));
				var users = Singleton<UsersManager>.Instance;
				// Waits until all three users have boat objects, so the UI checks below have boats
				// to look at.
				Assert.True(room.Run.Until(() => users.UsersCount == 3 && users.Users.All(u => u.BoatData.BoatObject != null), 5f));
				PhotonServer.SendEventToClient((byte)EventCodes.NicknamesUpdate, new Dictionary<byte, object> { { (byte)room.LocalId, "Guest1" }, { (byte)bob, "Bob" }, { (byte)carl, "Carl" } });

				// Carl has rounded the windward mark; Bob, ahead of the local boat on the first leg, has priority over it;
				// the local boat has a penalty to clear
				var mine = new RaceRoom.Boat(room.LocalId, 500, 400, 45, 5) { UserState = UserStateIDs.Racing, Leg = 1,
					Penalties = new[] { new PenaltyInfo { Reason = PenaltyReasons.Rule10Violation, TimeToRecoverMs = 30500 } } };
				// Bob is at z 430 and the local boat at z 400 on the same leg, so Bob is nearer
				// the windward mark at z 700.
				var bobs = new RaceRoom.Boat(bob, 520, 430, 315, 5) { UserState = UserStateIDs.Racing, Leg = 1, Rule = PriorityRuleIDs.Rule10, HasPriority = true };
				var carls = new RaceRoom.Boat(carl, 500, 600, 180, 5) { UserState = UserStateIDs.Racing, Leg = 2 };
				room.SendStates(RaceStateIDs.Racing, -1, mine, bobs, carls);
				room.Run.Run(1f);

				var ranking = Singleton<RankingManager>.Instance;
				// Carl ranks first for being on leg 2; Bob leads the local boat by 30 m up the
				// first leg.
				Assert.Equal(new[] { "Carl", "Bob", "Guest1" }, ranking.OverallSortedList.Select(u => u.Name));
				Assert.Equal(new[] { 1, 2, 3 }, ranking.OverallSortedList.Select(u => u.Rank));
				Assert.Same(users.GetUserById(carl), ranking.CurrentLeader);

				// the plugin's catch-up boost by rank applies from the second leg on
				PhotonServer.SendEventToClient((byte)EventCodes.RankingUpdate, new Dictionary<byte, object> { { (byte)carl, 3 }, { (byte)bob, 2 } });
				room.Run.Run(0.2f);
				var states = Singleton<BoatStatesManager>.Instance;
				// Carl, on leg 2, gets 0.02 both through GetBoost and in his boat state's
				// Advance.Boost; Bob, still on leg 1, gets 0.
				Assert.Equal(0.02f, states.GetBoost(users.GetUserById(carl)), 4);
				Assert.Equal(0.02f, states.ActiveBoatStates[carl].Advance.Boost, 4);
				Assert.Equal(0f, states.GetBoost(users.GetUserById(bob)), 4);

				var penalties = Object.FindObjectOfType<PenaltiesPanelMaster>();
				Assert.True(penalties.GetComponentInChildren<PenaltiesPanel>().IsOn);
				Assert.Equal("10", Text(penalties, "ruleNumberText"));
				// 30500 ms left to recover is shown as "30".
				Assert.Equal("30", Text(penalties, "countdownText"));
				Assert.Equal(1, room.Local.PenaltiesCount);

				var bobUi = users.GetUserById(bob).BoatData.BoatObject.BoatUIManager;
				// The marker named noPriorityMarker is active on Bob's boat, which has HasPriority
				// set, and off on Carl's.
				Assert.True(bobUi.noPriorityMarker.activeSelf);
				Assert.False(users.GetUserById(carl).BoatData.BoatObject.BoatUIManager.noPriorityMarker.activeSelf);

				// the penalty cleared, Carl finishes, then the local boat
				mine.Penalties = new PenaltyInfo[0];
				carls.UserState = UserStateIDs.Finished;
				room.SendStates(RaceStateIDs.Racing, -1, mine, bobs, carls);
				room.Run.Run(1f);
				Assert.False(penalties.GetComponentInChildren<PenaltiesPanel>().IsOn);
				Assert.Equal(new[] { "Carl" }, ranking.CurrentArrivedList.Select(u => u.Name));
				// A finished boat moves from the racing list to the arrived list.
				Assert.Equal(new[] { "Bob", "Guest1" }, ranking.CurrentRacingList.Select(u => u.Name));
				mine.UserState = UserStateIDs.Finished;
				room.SendStates(RaceStateIDs.Racing, -1, mine, bobs, carls);
				room.Run.Run(1f);
				Assert.True(ranking.IsLocalUserArrived);
				// Once the local boat finishes it ranks above Bob, who is still racing, and user
				// input is switched off.
				Assert.Equal(new[] { "Carl", "Guest1", "Bob" }, ranking.OverallSortedList.Select(u => u.Name));
				Assert.False(InputManager.Instance.EnableUserInput);

				// the race and personal summaries
				var player = Singleton<GameSparksManager>.Instance.playerDetails;
				// Baselines taken before the summaries, since the assertions check the added
				// amounts.
				long xp = player.XP.points, elo = player.elo.points;
				var race = new RaceSummary
				{
					ActorRankings = new[]
					{
						new RaceSummary.ActorRanking { ActorID = carl, Ranks = "3,1,1", Status = 'F', FinishedRoomTimeMs = 400000, ChallengePoints = 10 },
						new RaceSummary.ActorRanking { ActorID = room.LocalId, Ranks = "2,2,2", Status = 'F', FinishedRoomTimeMs = 412000, ChallengePoints = 6 },
						new RaceSummary.ActorRanking { ActorID = bob, Ranks = "1,3,3", Status = 'N' },
					},
					Statistics = new RaceSummary.RaceStatistics { BestMaxSpeedKnots = 8.5f, PlayerIds = new[] { bob, carl, carl, carl, bob, room.LocalId, carl } },
				};
				// Elo 12.6 adds 13 to the player's elo points, while the popup's text reads "+
				// 12".
				var personal = new PersonalSummary { TotalDistanceNumNauticalMiles = 1.2f, NumberOfTacks = 4, ChallengePoints = 6, Gold = 0, Elo = 12.6, NewXPPoints = 50, NbRace = 3, SlotId = 0, SlotCanId = "win2", SlotTime = 4 };
				PhotonServer.SendEventToClient((byte)EventCodes.RaceSummaryUpdate, new RaceSummarySerializer().Serialize(race));
				PhotonServer.SendEventToClient((byte)EventCodes.PersonalSummaryUpdate, new PersonalSummarySerializer().Serialize(personal));
				// Single throws unless exactly one RaceSummaryUI exists; the popup is found even
				// while inactive.
				var popup = Object.FindObjectsOfType<RaceSummaryUI>().Single().GetComponentInChildren<RaceSummaryPopup>(true);
				Assert.True(room.Run.Until(() => popup.gameObject.activeInHierarchy, 30f));
				Assert.Equal(xp + 50, player.XP.points);
				Assert.Equal(elo + 13, player.elo.points);
				// The slot's SlotCanId "win2" becomes the type of the player's first loot box.
				Assert.Equal("win2", player.lootBoxes[0].type);
				Assert.Equal("Carl", Text(popup, "uiBestMaxSpeedName"));
				// Place entries follow the finish order, with Bob, whose status is 'N', last.
				Assert.Equal(new[] { "Carl", "Guest1", "Bob" }, popup.GetComponentsInChildren<PlaceEntry>(true).Select(p => Text(p, "userName")));
				Assert.Equal("+ 12", Text(popup, "eloNb"));

				// back to port
				popup.OnReturnToPortClick();
				// Returning to port leaves the Photon room and loads the lobby scene.
				Assert.True(room.Run.Until(() => Singleton<GameManager>.Instance.SceneController.IsInLobbyScene, 10f));
				Assert.False(PhotonNetwork.inRoom);
				room.AssertNoExceptions();
			}
		}

		[Fact]
		public void SummaryWaitsForTheFinishAndARefusedReplayGoesBackToPort()
		{
			using (var room = RaceRoom.Join())
			{
				int bob = RaceWithBob(room);
				var mine = new RaceRoom.Boat(room.LocalId, 500, 400, 45, 5) { UserState = UserStateIDs.Racing, Leg = 1 };
				// Bob has already finished on leg 3 while the local boat is still on leg 1.
				var bobs = new RaceRoom.Boat(bob, 520, 400, 45, 5) { UserState = UserStateIDs.Finished, Leg = 3 };
				room.SendStates(RaceStateIDs.Racing, -1, mine, bobs);
				room.Run.Run(1f);

				// a summary while the local boat still races is not shown; the player's details are updated all the same
				var race = new RaceSummary
				{
					ActorRankings = new[]
					{
						new RaceSummary.ActorRanking { ActorID = bob, Ranks = "1,1,1", Status = 'F', FinishedRoomTimeMs = 300000 },
						new RaceSummary.ActorRanking { ActorID = room.LocalId, Ranks = "2,2", Status = 'N' },
					},
					Statistics = new RaceSummary.RaceStatistics { PlayerIds = new[] { bob, bob, bob, bob, bob, bob, bob } },
				};
				var player = Singleton<GameSparksManager>.Instance.playerDetails;
				long xp = player.XP.points;
				PhotonServer.SendEventToClient((byte)EventCodes.RaceSummaryUpdate, new RaceSummarySerializer().Serialize(race));
				PhotonServer.SendEventToClient((byte)EventCodes.PersonalSummaryUpdate, new PersonalSummarySerializer().Serialize(new PersonalSummary { NewXPPoints = 20, Elo = double.NaN }));
				var popup = Object.FindObjectsOfType<RaceSummaryUI>().Single().GetComponentInChildren<RaceSummaryPopup>(true);
				// Twenty seconds pass without the popup, yet the personal summary's 20 XP are
				// added.
				room.Run.Run(20f);
				Assert.False(popup.gameObject.activeInHierarchy);
				Assert.Equal(xp + 20, player.XP.points);

				// the race closes: the summary shows, without an Elo line
				room.SendStates(RaceStateIDs.Finished, -1, mine, bobs);
				// The race summary is sent again after the Finished state, and this time the popup
				// shows.
				PhotonServer.SendEventToClient((byte)EventCodes.RaceSummaryUpdate, new RaceSummarySerializer().Serialize(race));
				Assert.True(room.Run.Until(() => popup.gameObject.activeInHierarchy, 30f));
				// The personal summary's Elo was NaN, and the popup hides its Elo container.
				Assert.False(popup.transform.Find("eloContainer").gameObject.activeSelf);

				// replay refused by the server: the reason is told and the player is back in port
				GameSparks.Server.GameSparksServer.SetHandler("Challenge_CheckAccess", (p, r) => new Dictionary<string, object>
					{ { "scriptData", new Dictionary<string, object> { { "rc", "ERR101" }, { "msg", "This race is closed" } } } });
				popup.OnReplayButtonPressed();
				Assert.True(room.Run.Until(() => Singleton<GameManager>.Instance.SceneController.IsInLobbyScene, 10f));
				var dialog = Singleton<SimpleTextPopupDialog>.Instance;
				Assert.Equal(new[] { "Locked", "This challenge is locked" }, dialog.GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.name == "titleText" || t.name == "mainText").Select(t => t.text));
				room.AssertNoExceptions();
			}
		}

		[Fact]
		public void RankOnALegIsMeasuredAtTheBow()
		{
			using (var room = RaceRoom.Join())
			{
				int bob = RaceWithBob(room);

				// both hulls centred 200 m below the windward mark: Bob's bow points at it, the local boat's away
				var mine = new RaceRoom.Boat(room.LocalId, 520, 500, 180, 0) { UserState = UserStateIDs.Racing, Leg = 1 };
				// Both centres are at z 500; Bob faces the mark at heading 0 and the local boat
				// faces away at 180, so their bows differ by a full hull length.
				var bobs = new RaceRoom.Boat(bob, 480, 500, 0, 0) { UserState = UserStateIDs.Racing, Leg = 1 };
				room.SendStates(RaceStateIDs.Racing, -1, mine, bobs);
				room.Run.Run(1f);
				Assert.Equal(new[] { "Bob", "Guest1" }, Singleton<RankingManager>.Instance.OverallSortedList.Select(u => u.Name));
				float half = room.Gameplay.LevelConfig.Boat.General.VisualHullLengthMeters / 2f;
				// Bob's bow is half a hull nearer the mark than his centre: a 6 m hull would give
				// 200 - 3 = 197. Both sides are truncated to int.
				Assert.Equal((int)(200 - half), (int)Singleton<UsersManager>.Instance.GetUserById(bob).DistanceToLegEnd);
				room.AssertNoExceptions();
			}
		}

		[Fact]
		public void AMinimizedLeaderboardListsTheFirstThreeBoatsAndExpandedEveryBoat()
		{
			using (var room = RaceRoom.Join())
			{
				var names = new[] { "Bob", "Carl", "Dan", "Eve" };
				// Four remote racers plus the local boat make five users.
				var actors = names.Select(n => room.AddRacer(n)).ToArray();
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config(12f));
				Assert.True(room.Run.Until(() => Singleton<UsersManager>.Instance.UsersCount == 5, 5f));
				var nicknames = new Dictionary<byte, object> { { (byte)room.LocalId, "Guest1" } };
				for (int i = 0; i < names.Length; i++) nicknames[(byte)actors[i]] = names[i];
				PhotonServer.SendEventToClient((byte)EventCodes.NicknamesUpdate, nicknames);

				// the HUD's leaderboard with six slots, shown from the warning on
				var board = Scenes.Blank<Leaderboard>("Leaderboard", GameObject.Find("HUD").transform);
				// alwaysVisible is set before the leaderboard object is activated, with six slot
				// entries for five boats.
				Scenes.Set(board, "alwaysVisible", true);
				var slots = Ui.Get<Transform>(board, "expandableListRoot");
				for (int i = 0; i < 6; i++) Scenes.Blank<LeaderboardEntry>("Entry" + i, slots).gameObject.SetActive(true);
				board.gameObject.SetActive(true);
				// Reads only active entries, so unused slots are left out.
				string[] Shown() => slots.GetComponentsInChildren<LeaderboardEntry>().Select(e => Text(e, "userName")).ToArray();

				// five boats up the first leg, each racer 50 m ahead of the one before
				var boats = new[] { new RaceRoom.Boat(room.LocalId, 500, 200, 45, 5) { UserState = UserStateIDs.Racing, Leg = 1 } }
					.Concat(actors.Select((a, i) => new RaceRoom.Boat(a, 460 + 20 * i, 250 + 50 * i, 45, 5) { UserState = UserStateIDs.Racing, Leg = 1 })).ToArray();
				// Racer i sits at z 250 + 50i: Bob at 250, Carl 300, Dan 350 and Eve 400, with the
				// local boat behind at 200, so Eve leads.
				room.SendStates(RaceStateIDs.Warning, 240000, boats);
				room.Run.Run(1f);
				// the ranking starts with the race; the board lists it from the next state update on
				for (int i = 0; i < 2; i++)
				{
					room.SendStates(RaceStateIDs.Racing, -1, boats);
					room.Run.Run(1f);
				}
				var all = new[] { "Eve", "Dan", "Carl", "Bob", "Guest1" };
				Assert.Equal(all, Shown());

				// Minimizing keeps the top three, Eve, Dan and Carl; toggling again lists all
				// five.
				board.ToggleSize();
				Assert.Equal(all.Take(3), Shown());
				board.ToggleSize();
				Assert.Equal(all, Shown());
				room.AssertNoExceptions();
			}
		}
	}
}
