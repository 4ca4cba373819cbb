/*
 * Drives private chat through the simulated game server: messages are posted by calling the
 * server's script events as other users, and the lobby's chat screen, friend lines and unread
 * badge are checked as they refresh. Say posts a message from a numbered test user and Feed reads
 * the lines shown in the open conversation. The last check reads the conversation from the server
 * after the run is disposed, so the sent message must have been stored.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Server;
using UnityEngine;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class PrivateChatTests
	{
		static void Say(int from, string to, string text)
		{
			SocialServer.As(FriendsTests.User(from), "Social_SendFriendMessage", new Dictionary<string, object> { { "friendId", to }, { "message", text } });
		}

		static List<string> Feed(ScreenPrivateChat chat)
		{
			return Ui.Get<GameObject>(chat, "m_conversationContainer").GetComponentsInChildren<LobbyChatLine>().Select(l => Social.Text(l, "text")).ToList();
		}

		[Fact]
		public void ConversationsOpenReadSendAndReceiveAndTheBadgeCountsWhatIsUnread()
		{
			// Kept outside the using block so the player's id is still at hand once the run is
			// disposed.
			string me;
			using (var run = Social.Lobby(true))
			{
				me = Social.Me;
				// Friendship takes two server calls, the invite made as user 1 and the acceptance
				// as the player; user 3 is never made a friend, yet their message still reaches
				// the player.
				SocialServer.As(FriendsTests.User(1), "Social_Friendship", new Dictionary<string, object> { { "userId", Social.Me }, { "action", "invite" } });
				SocialServer.As(Social.Me, "Social_Friendship", new Dictionary<string, object> { { "userId", FriendsTests.User(1) }, { "action", "accept" } });
				Say(3, Social.Me, "Race tonight?");
				Say(1, Social.Me, "Hello skipper");
				Say(1, Social.Me, "Nice start yesterday");
				run.Run(0.5f);
				var badge = Social.Make<PrivateChatButton>("PrivateChatButton");
				// Three unread in all: one message from user 3 and two from user 1.
				Social.Wait(run, () => Social.Text(badge, "m_labelCount") == "3");
				Assert.True(Ui.Get<GameObject>(badge, "m_notif").activeSelf);
				FriendsTests.Panel(out SocialManager social);
				var chat = ScreenPrivateChat.Instance;
				// the conversation rows are buttons, as in the scene
				Ui.Get<List<FriendLine>>(chat, "m_friendLines")[0].gameObject.AddComponent<ButtonScaleOnMouse>();

				// Marie's conversation: read on opening
				social.OpenPrivateChat(FriendsTests.User(1));
				Social.Wait(run, () => Feed(chat).Count == 2);
				Assert.Equal(new[] { "Hello skipper", "Nice start yesterday" }, Feed(chat));
				Assert.Equal("Marie Tabarin", Social.Text(chat, "m_conversationHeaderLabelNickname"));
				// Opening user 1's conversation marks it read, so of the active lines, user 1 then
				// user 3, only user 3's keeps its notification.
				var partners = Ui.Get<List<FriendLine>>(chat, "m_friendLines").Where(l => l.gameObject.activeSelf).ToList();
				Assert.Equal(new[] { FriendsTests.User(1), FriendsTests.User(3) }, partners.Select(l => l.friend.userId));
				Assert.False(partners[0].IsNotifVisible);
				Assert.True(partners[1].IsNotifVisible);

				// the player answers, Marie replies while the conversation is open
				Ui.Get<TMPro.TMP_InputField>(chat, "m_inputMessage").text = "  Thanks! ";
				Ui.Get<SpriteSwapButton>(chat, "m_btnMessageValidation").Button.onClick.Invoke();
				Social.Wait(run, () => Feed(chat).Count == 3);
				Assert.Equal("Thanks!", Feed(chat)[2]);
				Say(1, Social.Me, "See you on the water");
				Social.Wait(run, () => Feed(chat).Count == 4);

				// closing refreshes the badge: only Ellen's message is left unread
				chat.Close();
				// Closing is what refreshes the badge: user 1's messages are read, user 3's single
				// one is not.
				Social.Wait(run, () => Social.Text(badge, "m_labelCount") == "1");

				// a message still on its way when the player turns to Ellen stays Marie's
				social.OpenPrivateChat(FriendsTests.User(1));
				Social.Wait(run, () => Feed(chat).Count == 4);
				Ui.Get<TMPro.TMP_InputField>(chat, "m_inputMessage").text = "On my way";
				Ui.Get<SpriteSwapButton>(chat, "m_btnMessageValidation").Button.onClick.Invoke();
				// Looks up the active friend line of a numbered user afresh on each call.
				FriendLine Line(int user) => Ui.Get<List<FriendLine>>(chat, "m_friendLines").First(l => l.gameObject.activeSelf && l.friend.userId == FriendsTests.User(user));
				// "On my way" was sent and the player switches to user 3 at once; user 3's feed
				// must not show it, and switching back must find it as user 1's fifth line.
				Ui.Click(Line(3).GetComponent<ButtonScaleOnMouse>());
				Social.Wait(run, () => Social.Text(chat, "m_conversationHeaderLabelNickname") != "Marie Tabarin" && Feed(chat).Count > 0);
				Assert.Equal(new[] { "Race tonight?" }, Feed(chat));
				Assert.Empty(run.Exceptions);
				Ui.Click(Line(1).GetComponent<ButtonScaleOnMouse>());
				Social.Wait(run, () => Social.Text(chat, "m_conversationHeaderLabelNickname") == "Marie Tabarin" && Feed(chat).Count == 5);
				Assert.Equal("On my way", Feed(chat)[4]);
				Assert.Empty(run.Exceptions);
			}
			// Read as user 1 after disposal: index 2 is the third message, after the two user 1
			// sent first.
			var kept = SocialServer.As(FriendsTests.User(1), "Social_GetFriendMessages", new Dictionary<string, object> { { "friendId", me } });
			var messages = (List<object>)((Dictionary<string, object>)kept["scriptData"])["res"];
			Assert.Equal("Thanks!", ((Dictionary<string, object>)messages[2])["message"]);
		}
	}
}
