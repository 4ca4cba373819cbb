/*
 * Drives the lobby against the test Photon server. Challenges are served to the client and rooms
 * are created with lobby properties. The checks cover the race cards, how rooms are grouped and
 * sorted, and which challenge list the Play button works from. Each test boots to the lobby
 * through RoomsRun, adds rooms or reloads data, and runs a second so the client sees the change.
 * Two of the tests end by asserting that no faults were recorded.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaRen.Common.Protocol;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Rooms
{
	public class RaceMenuTests
	{
		/// <summary>
		/// Creates a room whose lobby-visible properties carry challenge id "C", "G" 0 and time
		/// "T". Race state "R" is added only when one is given, so passing null yields a room
		/// without a state.
		/// </summary>
		static ServerRoom Room(string name, int challengeId, RaceStateIDs? state, int t, byte maxPlayers = 8)
		{
			var props = new Hashtable { { "C", challengeId }, { "G", 0 }, { "T", t } };
			if (state.HasValue) props["R"] = state.Value;
			return PhotonServer.CreateRoom(name, new RoomOptions { maxPlayers = maxPlayers, PlayerTtl = 30000, plugins = new[] { "main" }, customRoomPropertiesForLobby = new[] { "C", "R", "G", "T" }, customRoomProperties = props });
		}

		[Fact]
		public void ChallengeListFillsTheRaceCardsAndPlayJoinsTheChallengesRoom()
		{
			// Windows are offsets from this value: Ended's closed before now, Soon's opens after
			// it and Open's spans it. Always gets no window, and Training is of type "training".
			long now = RoomsRun.Now;
			using (var run = RoomsRun.ToLobby(
				RoomsRun.Challenge(11, "Ended", 6, now - 10 * 86400, now - 86400),
				RoomsRun.Challenge(12, "Soon", 6, now + 86400, now + 10 * 86400),
				RoomsRun.Challenge(13, "Open", 6, now - 86400, now + 86400),
				RoomsRun.Challenge(14, "Always", 8),
				RoomsRun.Challenge(15, "Training", 1, 0, 0, "training")))
			{
				// Bob joins r14, so challenge 14 has a room of two boats; r13solo admits one
				// player and has none.
				Room("r14", 14, RaceStateIDs.Pending, 0);
				PhotonServer.AddRemotePlayer("r14", "Bob");
				Room("r13solo", 13, RaceStateIDs.Pending, 0, 1);
				run.Run(1f);

				// active, then reserved, then ended; the training race gets no card
				var cards = RoomsRun.Cards;
				// Open and Always are playable, while Soon and Ended are not; challenge 15 gets no
				// card.
				Assert.Equal(new[] { 13, 14, 12, 11 }, cards.Select(c => c.ChallengeId));
				Assert.Equal(new[] { true, true, false, false }, cards.Select(c => c.PlayButton.interactable));
				// Card 1 is challenge 14 and shows the 8 its challenge was built with.
				Assert.Equal("8", Ui.Get<TMPro.TextMeshProUGUI>(cards[1], "boatsNumText").text);
				// the challenge's boat is shown on the cards of races that have not ended
				Assert.Equal(new[] { 40, 40, 40, 0 }, cards.Select(c => c.GetComponentInChildren<ChallengeButtonBoatAnchor>().CurrentBoatId));
				// the camera shows on the card whose challenge has a room of several boats
				Assert.Equal(new[] { false, true, false, false }, cards.Select(c => c.CameraButton.gameObject.activeSelf));
				// r13solo belongs to challenge 13, so only r14 is listed for 14.
				Assert.Equal(new[] { "r14" }, Singleton<NetworkManager>.Instance.GetRoomListByChallengeId(14).Select(r => r.name));

				// Play first opens the assistance panel; the panel's own play button makes the
				// join.
				Ui.Click(cards[1].PlayButton);
				var assist = Resources.FindObjectsOfTypeAll<LobbyRaceAssistances>().Single();
				Assert.True(run.Until(() => assist.gameObject.activeInHierarchy, 5f));
				Ui.Click(Ui.Get<Button>(assist, "playButton"));

				Assert.True(run.Until(() => PhotonNetwork.inRoom && Singleton<GameManager>.Instance.SceneController.IsInGameplayScene, 10f));
				Assert.Equal("r14", PhotonNetwork.room.name);
				Assert.Equal(14, PhotonNetwork.room.customProperties["C"]);
				// Two active players: Bob plus the local player.
				Assert.Equal(2, PhotonServer.FindRoom("r14").ActiveCount);
				// The joined challenge id is also stored in player prefs under this key.
				Assert.Equal(14, PlayerPrefs.GetInt("ChallengeIDJoined_0"));
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	
		[Fact]
		public void RoomListIsGroupedByChallengeAndSortedByStateThenTime()
		{
			using (var run = RoomsRun.ToLobby(RoomsRun.Challenge(20, "Busy", 8), RoomsRun.Challenge(21, "Quiet", 8)))
			{
				Room("pending5", 20, RaceStateIDs.Pending, 5);
				Room("noState", 20, null, 9);
				Room("racing1", 20, RaceStateIDs.Racing, 1);
				Room("finished7", 20, RaceStateIDs.Finished, 7);
				Room("oneMinute", 20, RaceStateIDs.OneMinute, 0);
				Room("warning3", 20, RaceStateIDs.Warning, 3);
				Room("racing4", 20, RaceStateIDs.Racing, 4);
				Room("pending5b", 20, RaceStateIDs.Pending, 5);
				Room("other", 21, RaceStateIDs.Racing, 2);
				// A room with no custom properties, which must not show up under either challenge.
				PhotonServer.CreateRoom("noChallenge", new RoomOptions { maxPlayers = 8 });
				run.Run(1f);

				var network = Singleton<NetworkManager>.Instance;
				Assert.Equal(new[] { "other" }, network.GetRoomListByChallengeId(21).Select(r => r.name));
				// pending5 and pending5b tie on state and T, so the expected list trims the b,
				// leaving their order open.
				var sorted = network.GetSortedRoomListByChallengeId(20);
				// OneMinute, Racing, Warning, then the other states, then rooms without a state; a higher "T" first
				Assert.Equal(new[] { "oneMinute", "racing4", "racing1", "warning3", "finished7", "pending5", "pending5", "noState" },
					sorted.Select(r => r.name.TrimEnd('b')));

				var sorter = new RoomSorter();
				foreach (var a in sorted)
				{
					// Every room compares equal to itself, and swapping any pair flips the sign,
					// as a sort comparer needs.
					Assert.Equal(0, sorter.Compare(a, a));
					foreach (var b in sorted) Assert.Equal(System.Math.Sign(sorter.Compare(a, b)), -System.Math.Sign(sorter.Compare(b, a)));
				}
			}
		}
	
		[Fact]
		public void ReloadedChallengeListIsTheOnePlayUses()
		{
			// The challenge starts with a next race price of 50 and no ticket bought.
			var challenge = RoomsRun.Challenge(14, "Always", 8, 0, 0, "race", new Dictionary<string, object> { { "nextRacePrice", 50 } });
			using (var run = RoomsRun.ToLobby(challenge))
			{
				// signing in again (as the e-mail sign-in does) downloads the list anew: the ticket is bought now
				challenge["nextRacePrice"] = 0;
				challenge["ticketBought"] = true;
				// Downloads again, then waits for the lobby and one more second so the card is
				// rebuilt from the new list.
				Singleton<PlayerManager>.Instance.DownloadData();
				Assert.True(run.Until(() => Singleton<PlayerManager>.Instance.IsLobbyLoaded, 10f));
				run.Run(1f);

				var card = RoomsRun.Cards.Single();
				Ui.Click(card.PlayButton);
				var assist = Resources.FindObjectsOfTypeAll<LobbyRaceAssistances>().Single();
				Assert.True(run.Until(() => assist.gameObject.activeInHierarchy, 5f));
				// With the ticket bought and the price at 0, Play reaches the assistance panel
				// with no popup shown.
				Assert.False(GenericPopupDialog.Instance.Visible);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	}
}
