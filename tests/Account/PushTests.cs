/*
 * Drives one lobby session through server pushes of each kind and checks what reaches the game:
 * friend callbacks and counters, the certification status, duel callbacks with and without
 * listeners, a store purchase finished by a push, and chat entries filtered by room. Callbacks are
 * replaced with lambdas that append readable strings to one list. Each block then lets the run
 * advance and asserts both the events and their order.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Server;
using Xunit;
using Tests.Support;

namespace Tests.Account
{
	public class PushTests
	{
		/// <summary>
		/// Builds a payload from alternating keys and values, e.g. Data("a", 1, "b", true) gives
		/// {a:1, b:true}. A repeated key keeps its last value, an odd count throws on the missing
		/// value, and a non-string key fails the cast.
		/// </summary>
		static Dictionary<string, object> Data(params object[] pairs)
		{
			var data = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2) data[(string)pairs[i]] = pairs[i + 1];
			return data;
		}

		[Fact]
		public void ServerPushesReachFriendsCertificationDuelsShopAndChat()
		{
			using (var run = Lobby.Start())
			{
				string me = Lobby.Player.UserId;
				var seen = new List<string>();
				// The counters are set before the pushes so the asserts can tell a push's change
				// from a leftover value: invitationCount should become the pushed 3, while
				// connectedFriendsCount is expected to end at 2.
				FriendManager.connectedFriendsCount = 2;
				FriendManager.invitationCount = 0;
				FriendManager.OnFriendshipPush = (id, title, text, type) => seen.Add("friendship " + id + " " + type);
				FriendManager.OnFriendConnectionPush = (id, connected) => seen.Add("connection " + id + " " + connected);
				FriendManager.OnFriendMessagePush = (id, name, message) => seen.Add("message " + name + ": " + message);
				// With the duel callbacks cleared, the first duelProposed push has no listener,
				// and the Assert.Empty on exceptions checks that this is tolerated.
				DuelPopupManager.OnDuelProposed = null;
				DuelPopupManager.OnDuelAccepted = null;
				DuelPopupManager.OnDuelCanceled = null;
				DuelPopupManager.OnDuelDeclined = null;

				GameSparksServer.Push("friendshipPush", Data("userId", "u2", "title", "Friends", "text", "Mia accepted", "type", "accept", "invitationCount", 3, "isConnected", true), me);
				GameSparksServer.Push("friendConnectionPush", Data("userId", "u3", "isConnected", false), me);
				GameSparksServer.Push("friendMessagePush", Data("senderId", "u2", "displayName", "Mia", "message", "Fair winds"), me);
				// A validated status is followed by a lost one, and the test expects the player to
				// stay validated.
				GameSparksServer.Push("certificationPush", Data("status", "validated"), me);
				GameSparksServer.Push("certificationPush", Data("status", "lost"), me);
				// no duel screen listens yet
				GameSparksServer.Push("duelProposed", Data("userId", "u2", "displayName", "Mia", "challengeId", 2, "roomId", "duel-1"), me);
				// Gives the run 0.2 s to handle the queued pushes before anything is asserted.
				run.Run(0.2f);
				Assert.Equal(new[] { "friendship u2 accept", "connection u2 True", "connection u3 False", "message Mia: Fair winds" }, seen);
				Assert.Equal(3, FriendManager.invitationCount);
				Assert.Equal(2, FriendManager.connectedFriendsCount);
				Assert.Equal(CertificationRequestStatus.validated, Lobby.Player.certificationRequestStatus);
				Assert.Empty(run.Exceptions);

				DuelPopupManager.OnDuelProposed = (id, name, challenge, room) => seen.Add("proposed " + name + " " + challenge + " " + room);
				DuelPopupManager.OnDuelAccepted = (id, name, challenge, helps) => seen.Add("accepted " + name + " " + challenge + " " + helps["spi"] + " " + helps["tack"]);
				DuelPopupManager.OnDuelCanceled = (id, name) => seen.Add("canceled " + name);
				DuelPopupManager.OnDuelDeclined = (id, name, auto) => seen.Add("declined " + name + " " + auto);
				seen.Clear();
				// Here challengeId is a string, and the expected "proposed Mia -1 duel-1" shows it
				// must come out as -1. The second duelDeclined omits auto and is expected to read
				// as True.
				GameSparksServer.Push("duelProposed", Data("userId", "u2", "displayName", "Mia", "challengeId", "x", "roomId", "duel-1"), me);
				GameSparksServer.Push("duelAccepted", Data("userId", "u2", "displayName", "Mia", "challengeId", 2, "freeHelps", Data("spi", 1, "tack", 0)), me);
				GameSparksServer.Push("duelCanceled", Data("userId", "u2", "displayName", "Mia"), me);
				GameSparksServer.Push("duelDeclined", Data("userId", "u2", "displayName", "Mia", "auto", false), me);
				GameSparksServer.Push("duelDeclined", Data("userId", "u2", "displayName", "Mia"), me);
				run.Run(0.2f);
				Assert.Equal(new[] { "proposed Mia -1 duel-1", "accepted Mia 2 True False", "canceled Mia", "declined Mia False", "declined Mia True" }, seen);

				// a purchase made outside the store (on the web) completes the pending one with the kept balance
				PurchasedPack bought = null;
				// Starts at Failure, so the Success assert proves the purchase callback ran.
				var outcome = PurchaseProcessResult.Failure;
				Singleton<CreditsShopManager>.Instance.BuyProductWithMoney("credits_small", (pack, result, error) => { bought = pack; outcome = result; });
				GameSparksServer.Push("purchasePush", Data("code", "credits_small", "productId", "credits_small", "transactionId", "web-7", "balance", Data("credits", 100, "gold", 5)), me);
				run.Run(0.2f);
				Assert.Equal(PurchaseProcessResult.Success, outcome);
				Assert.Equal("web-7", bought.WebTransactionId);
				Assert.Equal(100, bought.PlayerCurrenciesBalance.NumCredits);
				Assert.Empty(run.Exceptions);

				// chat: shown in the race only for the room it names (joining a room starts the race scene)
				PhotonNetwork.JoinOrCreateRoom("chat-room", new RoomOptions(), null);
				Assert.True(run.Until(() => PhotonNetwork.inRoom && Singleton<GameManager>.Instance.SceneController.IsInGameplayScene));
				var chatLog = Lobby.Screen<ChatLogsManager>("ChatLogsManager");
				Lobby.Screen<ChatMessageInterpreter>("ChatMessageInterpreter");
				chatLog.gameObject.SetActive(false);  // hidden, it keeps the entries it is given
				// Read once before the chat pushes, so the count below relies on the manager
				// adding to this same list.
				var entries = Ui.Get<IList>(chatLog, "m_pushedMessages");
				GameSparksServer.Push("chatMessagePush", Data("emitterId", 7, "localizationTag", "warning", "serverRoomName", "other-room"), me);
				// Only this push names the joined room, so exactly one entry is expected, with its
				// tag "warning" shown as "Warning".
				GameSparksServer.Push("chatMessagePush", Data("emitterId", 7, "localizationTag", "warning", "serverRoomName", "chat-room"), me);
				run.Run(0.2f);
				Assert.Equal(1, entries.Count);
				Assert.Equal("Warning", ((ChatLogsManager.PushedEntry)entries[0]).LocalizedMessage);
			}
		}
	}
}
