using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Server;
using UnityEngine;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class ChatTests
	{
		static ButtonChat s_button;

		static Sprite Emoji(string name)
		{
			var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		/// <summary>The race HUD's chat: the quick-message button with its message and emoji buttons,
		/// the chat log, the quick messages ring and the tag interpreter; and the race's players.</summary>
		static void BuildChat()
		{
			if (UsersManager.Instance == null) Social.Make<UsersManager>("UsersManager");
			var interpreter = Social.Make<ChatMessageInterpreter>("ChatMessageInterpreter", null, false);
			Scenes.Set(interpreter, "m_emojisSprites", new[] { Emoji("emoji_wave"), Emoji("emoji_thumbsup") });
			interpreter.gameObject.SetActive(true);
			Social.Make<ChatLogsManager>("ChatLogsManager");
			var quick = Social.Make<QuickMessagesManager>("QuickMessagesManager", null, false);
			Scenes.Set(quick, "messagesHolders", Enumerable.Range(0, 4).Select(i => Social.Make<RectTransform>("Holder" + i, quick.transform)).ToArray());
			Scenes.Set(quick, "messages", Enumerable.Range(0, 3).Select(i => Social.Make<ChatLogEntry>("Message" + i, quick.transform)).ToArray());
			quick.gameObject.SetActive(true);
			s_button = Social.Make<ButtonChat>("ButtonChat", null, false);
			Scenes.Set(s_button, "m_emojis", Enumerable.Range(0, 3).Select(i => Social.Make<ChatMessageButton>("Emoji" + i, s_button.transform)).ToArray());
			s_button.Tags = new[] { "emoji_wave", "emoji_thumbsup" };
			s_button.gameObject.SetActive(true);
		}

		static List<string> Log()
		{
			return Ui.Get<List<ChatLogEntry>>(ChatLogsManager.Instance, "m_messages").Select(e => Ui.Get<UnityEngine.UI.Image>(e, "m_emojiImage").sprite.name).ToList();
		}

		[Fact]
		public void QuickChatSendsToTheRoomAndTheLogAndQuickMessagesShowWhatIsReceivedUnlessMuted()
		{
			using (var run = Social.Lobby())
			{
				Social.Wait(run, () => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby);
				Social.Persistent<CouldNotJoinRacePopupDialog>();
				Action gameplay = EngineSettings.SceneBuilders["Gameplay"];
				EngineSettings.SceneBuilders["Gameplay"] = () => { gameplay(); BuildChat(); };
				PhotonServer.CreateRoom("race-chat", new RoomOptions { maxPlayers = 8, customRoomProperties = new ExitGames.Client.Photon.Hashtable { { "C", 2 } } });
				int marie = PhotonServer.AddRemotePlayer("race-chat", "Marie");
				PlayerManager.Instance.LastChallengeId = 2;
				NetworkManager.Instance.JoinRoom("race-chat");
				Social.Wait(run, () => PhotonNetwork.inRoom && s_button != null);
				// the race's players, as NetworkManager adds them once the race server sent the level config
				foreach (PhotonPlayer player in PhotonNetwork.playerList)
					UsersManager.Instance.AddUser(player.ID, new AlvaRen.Common.BoatState(), player.name, 1000, null, player.isLocal, player.customProperties);
				s_button.Fill();

				// the player's wave goes to the room through the server, and comes back to the log
				Assert.True(s_button.SelectTag("emoji_wave"));
				Assert.False(s_button.SelectTag(null));
				Social.Wait(run, () => Log().Count == 1);
				// Marie's thumbs up
				SocialServer.As(FriendsTests.User(1), "Game_SendChatMessage", new Dictionary<string, object>
				{
					{ "challengeId", 2 }, { "serverRoomName", "race-chat" }, { "localizationTag", "emoji_thumbsup" }, { "actorId", marie }
				});
				Social.Wait(run, () => Log().Count == 2);
				Assert.Equal(new[] { "emoji_wave", "emoji_thumbsup" }, Log());
				var quick = Ui.Get<ChatLogEntry[]>(QuickMessagesManager.Instance, "messages");
				Social.Wait(run, () => quick.Count(m => Social.Text(m, "m_labelName") == "Marie :") == 1);

				// muted: the log is hidden, and so are the quick messages
				s_button.ToggleGlobalMute();
				Assert.True(s_button.IsMute);
				Assert.False(Ui.Get<GameObject>(ChatLogsManager.Instance, "m_container").activeSelf);
				s_button.ToggleGlobalMute();
				Assert.True(Ui.Get<GameObject>(ChatLogsManager.Instance, "m_container").activeSelf);
				// muted from the open panel: the log stays hidden once the panel closes
				s_button.OpenChatContent();
				s_button.ToggleGlobalMute();
				s_button.CloseChatContent();
				Assert.False(Ui.Get<GameObject>(s_button, "m_chatLogsRoot").activeSelf);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
