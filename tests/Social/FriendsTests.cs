/*
 * Builds the lobby friend panel and drives it while server requests sent for other users through
 * SocialServer.As create invitations and friendships. The first test pages 51 friends at 50 per
 * page, then accepts, refuses and removes friends, checking the counters on the friends button.
 * The second test searches for a player, opens their card and invites them, then checks the last
 * met list. Each test ends with a server query made after the run to check what was kept.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class FriendsTests
	{
		/// <summary>
		/// Puts n as 22 lowercase hex digits after 5c, giving 24 characters; User(10) is 5c, 21
		/// zeros and a.
		/// </summary>
		internal static string User(int n) { return "5c" + n.ToString("x22"); }

		/// <summary>The lobby's social panel: the friend list (rows from Resources) under the social
		/// manager, the private chat screen and the popup the social screens confirm with.</summary>
		internal static FriendManager Panel(out SocialManager social)
		{
			// The FriendLine prefab is registered at the Resources path from which the friend list
			// makes its rows.
			var line = EngineLoop.NewPrefab("FriendLine", typeof(RectTransform), typeof(FriendLine)).GetComponent<FriendLine>();
			Scenes.Wire(line, 0);
			Resources.Register("Prefabs/Social/FriendLine", line.gameObject);
			Social.Make<GenericPopupDialog>("GenericPopupDialog");
			var chat = Social.Make<ScreenPrivateChat>("ScreenPrivateChat", null, false);
			// The private chat screen gets one line in its conversation list and one in its
			// conversation.
			Social.Make<FriendLine>("Line", Ui.Get<GameObject>(chat, "m_conversationsListContainer").transform);
			Social.Make<LobbyChatLine>("ChatLine", Ui.Get<GameObject>(chat, "m_conversationContainer").transform);
			chat.gameObject.SetActive(true);
			social = Social.Make<SocialManager>("SocialManager");
			var friends = Social.Make<FriendManager>("Friends", social.transform, false);
			Scenes.Set(friends, "socialManager", social);
			// The social manager and the friend list hold references to each other.
			Scenes.Set(social, "friendContainer", friends.gameObject);
			Scenes.Set(social, "m_privateChatScreen", chat);
			var item = Ui.Get<GameObject>(friends, "addFriendListResultItem");
			item.AddComponent<Toggle>();
			Social.Make<TextMeshProUGUI>("Name", item.transform);
			var input = Ui.Get<TMP_InputField>(friends, "addFriendInputField");
			// Typing in the search field calls OnInputFieldValueChanged; the search test relies on
			// this when it sets the text.
			input.onValueChanged.AddListener(_ => friends.OnInputFieldValueChanged());
			return friends;
		}

		static List<FriendLine> Lines(FriendManager friends, string label)
		{
			// Returns the friend lines under the named group label.
			return Ui.Get<FriendGroupLabel>(friends, label).GetComponentsInChildren<FriendLine>().ToList();
		}

		[Fact]
		public void FriendListPagesFriendsAndInvitationsAndKeepsAcceptedAndRemovedFriends()
		{
			using (var run = Social.Lobby(true))
			{
				// 51 friends, and two skippers (connected) who invited the player
				for (int i = 10; i <= 60; i++)
				{
					// Each of User(10) to User(60) invites the player, who accepts, giving 51
					// friends.
					SocialServer.As(User(i), "Social_Friendship", new Dictionary<string, object> { { "userId", Social.Me }, { "action", "invite" } });
					SocialServer.As(Social.Me, "Social_Friendship", new Dictionary<string, object> { { "userId", User(i) }, { "action", "accept" } });
				}
				// User(1) and User(4) only invite, so two invitations stay pending.
				foreach (int i in new[] { 1, 4 })
					SocialServer.As(User(i), "Social_Friendship", new Dictionary<string, object> { { "userId", Social.Me }, { "action", "invite" } });
				run.Run(0.5f);
				var button = Social.Make<FriendButtonManager>("FriendsButton", null, false);
				button.gameObject.AddComponent<Image>();
				button.gameObject.AddComponent<SpriteSwapButton>();
				button.gameObject.SetActive(true);
				var friends = Panel(out SocialManager social);

				social.OpenFriend();
				// The first page holds 50 of the 51 friends; the next page holds the last one.
				Social.Wait(run, () => Lines(friends, "friendsLabel").Count == 50);
				Assert.True(Ui.Get<SpriteSwapToggle>(friends, "deleteFriendToggle").gameObject.activeSelf);
				Assert.Equal(new[] { "Marie Tabarin ♀", "Paul Carrel ♂" }, Lines(friends, "invitationLabel").Select(l => Social.Text(l, "pseudo")));
				Assert.Equal("1 / 2", Social.Text(friends, "pageNumberDisplay"));
				// No friend is connected yet, and the button shows +2 for the invitations.
				Social.Wait(run, () => Social.Text(button, "nbConnected") == "0");
				Assert.Equal("+2", Social.Text(button, "nbInvite"));

				friends.OnNextPageClick();
				Social.Wait(run, () => Lines(friends, "friendsLabel").Count == 1);
				Assert.Equal("2 / 2", Social.Text(friends, "pageNumberDisplay"));

				// accept Marie (connected), refuse Paul
				Lines(friends, "invitationLabel")[0].ClickOnYesButton();
				// Accepting adds the inviter to the page shown, now with two lines and the new
				// friend first; being connected, the new friend raises nbConnected to 1.
				Social.Wait(run, () => Lines(friends, "friendsLabel").Count == 2);
				Assert.Equal("Marie Tabarin ♀", Social.Text(Lines(friends, "friendsLabel")[0], "pseudo"));
				Lines(friends, "invitationLabel")[0].ClickOnNoButton();
				Social.Wait(run, () => Lines(friends, "invitationLabel").Count == 0);
				Assert.Equal("1", Social.Text(button, "nbConnected"));
				Assert.Equal("+0", Social.Text(button, "nbInvite"));

				// remove Marie, once confirmed
				friends.DeleteFriend(Lines(friends, "friendsLabel")[0]);
				// DeleteFriend asks through GenericPopupDialog, and the friend is removed only
				// when the confirm button is pressed.
				Ui.Get<Button>(GenericPopupDialog.Instance, "confirmButton").onClick.Invoke();
				Social.Wait(run, () => Lines(friends, "friendsLabel").Count == 1);
				Assert.Equal("0", Social.Text(button, "nbConnected"));

				// another player's invitation arrives while the list is open
				SocialServer.As(User(3), "Social_Friendship", new Dictionary<string, object> { { "userId", Social.Me }, { "action", "invite" } });
				// The invitation shows in the open list and raises nbInvite to +1.
				Social.Wait(run, () => Lines(friends, "invitationLabel").Count == 1);
				Assert.Equal("+1", Social.Text(button, "nbInvite"));
				Assert.Empty(run.Exceptions);
			}

			// the friendships are kept
			var kept = SocialServer.As(User(10), "Social_GetFriendsList", new Dictionary<string, object> { { "pageNum", 1 }, { "pageSize", 50 } });
			// User(10) has a single friend left on its first page.
			Assert.Single((List<object>)((Dictionary<string, object>)kept["scriptData"])["res"]);
		}
	
		[Fact]
		public void SearchFindsAPlayerWhoseCardShowsTheirFriendsAndInvitesThemAndLastMetOffersTheOthers()
		{
			using (var run = Social.Lobby(true))
			{
				// User(1) and User(2) become friends, so the card shows one friend.
				SocialServer.As(User(1), "Social_Friendship", new Dictionary<string, object> { { "userId", User(2) }, { "action", "invite" } });
				SocialServer.As(User(2), "Social_Friendship", new Dictionary<string, object> { { "userId", User(1) }, { "action", "accept" } });
				var card = Social.Make<PlayerInfoCardManager>("PlayerInfoCard");
				var friends = Panel(out SocialManager social);
				social.OpenFriend();
				run.Run(1f);

				// Setting the text fires the search through the listener; one result matches.
				Ui.Get<TMP_InputField>(friends, "addFriendInputField").text = "tabar";
				var results = Ui.Get<GameObject>(friends, "addFriendListResultContent").transform;
				Social.Wait(run, () => results.childCount == 1);
				Assert.Equal("Marie Tabarin", results.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().text);
				results.GetChild(0).GetComponent<Toggle>().isOn = true;
				friends.SearchFriend();

				Social.Wait(run, () => Social.Text(card, "m_labelName") == "Marie Tabarin");
				Assert.Equal("France", Social.Text(card, "m_labelCountry"));
				Assert.Equal("2400", Social.Text(card, "m_labelElo"));
				Assert.Equal("1", Social.Text(card, "m_labelRankElo"));
				Assert.Equal("1", Social.Text(card, "m_labelFriendsCount"));
				Social.Wait(run, () => Ui.Get<List<FriendLine>>(card, "m_friendLines").Count == 1);
				Assert.Equal("Eric Lorand ♂", Social.Text(Ui.Get<List<FriendLine>>(card, "m_friendLines")[0], "pseudo"));
				var invite = Ui.Get<SpriteSwapButton>(card, "m_buttonInvite");
				Assert.True(invite.gameObject.activeSelf);
				// The invite button hides at once and stays hidden, and no error text appears.
				invite.Button.onClick.Invoke();
				Assert.False(invite.gameObject.activeSelf);
				run.Run(1f);
				Assert.False(invite.gameObject.activeSelf);
				Assert.Equal("", Social.Text(card, "m_labelError") ?? "");

				// the last met: everyone but the invited skipper
				friends.OnClickLastMetToggle(true);
				// The last met list is awaited until it holds 59 lines, and the invited player
				// must not be among them.
				Social.Wait(run, () => Lines(friends, "lastSeenLabel").Count == 59);
				Assert.DoesNotContain(Lines(friends, "lastSeenLabel"), l => l.friend.userId == User(1));
				Assert.Empty(run.Exceptions);
			}
			var marie = SocialServer.As(User(1), "Social_GetConnectedFriendsCount", null);
			// After the run, User(1) has one pending invitation.
			Assert.Equal(1, ((Dictionary<string, object>)marie["scriptData"])["invitationCount"]);
			// a player signed in here is found too
			var found = (List<object>)((Dictionary<string, object>)SocialServer.As(User(1), "Social_SearchUsers", new Dictionary<string, object> { { "displayName", "guest" } })["scriptData"])["res"];
			Assert.Single(found);
		}
	}
}
