/*
 * Drives the duel popup against server requests made as the remote user User(1). SocialServer.As
 * makes the server act for that user, and the popup reacts to the pushes that follow. The first
 * test covers declining and cancelling on either side, then checks after the run that the remote
 * user can challenge someone else, so no duel is left pending. The second test runs once for each
 * role and follows an accepted duel through the race assistances screen into a two-player Photon
 * room.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Server;
using Tests.Rooms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class DuelTests
	{
		static readonly string Marie = FriendsTests.User(1);

		/// <summary>
		/// True when the container is shown and, if an icon name is given, that child is shown too;
		/// a null icon checks only the container.
		/// </summary>
		static bool Shows(DuelPopupManager duel, string icon)
		{
			return Ui.Get<GameObject>(duel, "globalContainer").activeSelf && (icon == null || Ui.Get<GameObject>(duel, icon).activeSelf);
		}

		/// <summary>The duel popup, hidden, as the lobby scene holds it.</summary>
		static DuelPopupManager Popup()
		{
			var duel = Social.Make<DuelPopupManager>("DuelPopup");
			// The container starts hidden, so Shows stays false until a duel is proposed or
			// received.
			Ui.Get<GameObject>(duel, "globalContainer").SetActive(false);
			return duel;
		}

		/// <summary>
		/// Sends a request as User(1); the request may be null.
		/// </summary>
		static void Act(string key, IDictionary<string, object> request = null)
		{
			SocialServer.As(Marie, key, request);
		}

		[Fact]
		public void ChallengesAreDeclinedOrCanceledOnEitherSideAndThePopupFollowsThePushes()
		{
			using (var run = Social.Lobby())
			{
				var duel = Popup();
				run.Run(0.1f);

				// the player challenges Marie, who declines
				duel.ShowProposing("Marie Tabarin", Marie);
				Assert.True(Shows(duel, "loadingIcon"));
				Assert.Equal("Marie Tabarin", Social.Text(duel, "pseudoB"));
				run.Run(0.5f);
				// After half a second the server's answer has set challengeId to 2.
				Assert.Equal(2, Ui.Get<int>(duel, "challengeId"));
				Act("Duel_DeclineChallenge");
				Social.Wait(run, () => Shows(duel, "declinedIcon"));
				// The no button closes the popup after a decline as well as cancelling a pending
				// challenge.
				duel.OnClickOnNoButton();
				Assert.False(Shows(duel, null));

				// the player challenges Marie again, then cancels
				duel.ShowProposing("Marie Tabarin", Marie);
				run.Run(0.5f);
				duel.OnClickOnNoButton();
				Assert.False(Shows(duel, null));
				// Half a second between cases lets each answer arrive before the next request.
				run.Run(0.5f);

				// Marie challenges the player, who declines
				Act("Duel_ChallengePlayer", new Dictionary<string, object> { { "userId", Social.Me } });
				Social.Wait(run, () => Shows(duel, "yesButton"));
				Assert.Equal("Marie Tabarin", Social.Text(duel, "pseudoA"));
				duel.OnClickOnNoButton();
				Assert.False(Shows(duel, null));
				run.Run(0.5f);

				// Marie challenges the player and cancels before the answer
				Act("Duel_ChallengePlayer", new Dictionary<string, object> { { "userId", Social.Me } });
				Social.Wait(run, () => Shows(duel, "yesButton"));
				Act("Duel_CancelChallenge");
				Social.Wait(run, () => !Shows(duel, null));
				Assert.Empty(run.Exceptions);
			}
			// no duel is left pending on the server
			var again = SocialServer.As(Marie, "Duel_ChallengePlayer", new Dictionary<string, object> { { "userId", FriendsTests.User(2) } });
			// A result code of ok means the server accepted the new challenge.
			Assert.Equal("ok", ((Dictionary<string, object>)again["scriptData"])["rc"]);
		}
	
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AnAcceptedDuelTakesThePlayerThroughTheAssistsToTheDuelRoom(bool isChallenger)
		{
			using (var run = RoomsRun.ToLobby())
			{
				var duel = Popup();
				// Exactly one LobbyRaceAssistances must exist, whether active or not.
				var assist = Resources.FindObjectsOfTypeAll<LobbyRaceAssistances>().Single();
				run.Run(0.1f);
				string roomId;
				if (isChallenger)
				{
					// Marie accepts the player's challenge: the player opens the room
					duel.ShowProposing("Marie Tabarin", Marie);
					run.Run(0.5f);
					roomId = Ui.Get<string>(duel, "roomId");
					Act("Duel_AcceptChallenge");
					Social.Wait(run, () => Shows(duel, "acceptedIcon"));
				}
				else
				{
					// the player accepts Marie's challenge and joins the room she opened
					var answer = SocialServer.As(Marie, "Duel_ChallengePlayer", new Dictionary<string, object> { { "userId", Social.Me } });
					// The roomId comes from the server's answer; the room and the remote player
					// are added to the Photon server only after accepting.
					roomId = (string)((Dictionary<string, object>)answer["scriptData"])["roomId"];
					Social.Wait(run, () => Shows(duel, "yesButton"));
					duel.OnClickOnYesButton();
					PhotonServer.CreateRoom(roomId, new RoomOptions { maxPlayers = 2, customRoomProperties = new ExitGames.Client.Photon.Hashtable { { "C", 2 } } });
					PhotonServer.AddRemotePlayer(roomId, "Marie");
				}
				Social.Wait(run, () => assist.gameObject.activeInHierarchy);
				// the free assist is drawn first
				var play = Ui.Get<Button>(assist, "playButton");
				Social.Wait(run, () => play.IsInteractable());
				Ui.Click(play);

				Social.Wait(run, () => PhotonNetwork.inRoom);
				Assert.Equal(roomId, PhotonNetwork.room.name);
				// The challenger opens the room alone, so one player is active; the challenged
				// player joins the room already holding the remote user, so two are.
				Assert.Equal(isChallenger ? 1 : 2, PhotonServer.FindRoom(roomId).ActiveCount);
				Assert.True(PlayerManager.Instance.LastIsDuel);
				Assert.Equal(2, PlayerManager.Instance.LastChallengeId);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	}
}
