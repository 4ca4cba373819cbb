/*
 * Drives the debug components frame by frame. Key presses are simulated through Input and
 * EngineLoop, and DebugOption objects are built blank and given their name and key by field. The
 * manager built by ServicesRun.Screen receives the options' switches. The first test checks three
 * things: keys do nothing until AllowDebug is set, a held key switches only once, and the menu
 * option's state is kept in PlayerPrefs under its debug name and restored when the option is
 * enabled again. The second test joins a multiplayer room, checks the network console's log, room
 * and stats views, then goes back to the lobby.
 */
using AlvaRen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Services
{
	/// <summary>The debug tools as the scene holds them: DebugManager, key-driven DebugOptions, the debug
	/// menu, and the network console over the Photon stand-in.</summary>
	public class DebugToolsTests
	{
		/// <summary>
		/// Holds the key for the given number of frames, then releases it and steps one more frame
		/// so the release is seen before any later press.
		/// </summary>
		static void Press(KeyCode key, int frames = 1)
		{
			Input.SimulateKey(key, true);
			for (int i = 0; i < frames; i++) EngineLoop.Step();
			Input.SimulateKey(key, false);
			EngineLoop.Step();
		}

		/// <summary>
		/// Sets the private debugName and keyEvent fields but leaves activation to the caller;
		/// debugName is also the PlayerPrefs key the test reads back.
		/// </summary>
		static T Option<T>(string name, KeyCode key) where T : DebugOption
		{
			var option = Scenes.Blank<T>(name);
			Scenes.Set(option, "debugName", name);
			Scenes.Set(option, "keyEvent", new KeyEvent { keyCode = key });
			return option;
		}

		[Fact]
		public void DebugOptionsSwitchByKeyOnlyWhenDebugIsAllowedAndKeepTheirState()
		{
			using (var run = ServicesRun.Boot())
			{
				var manager = ServicesRun.Screen<DebugManager>("DebugManager");
				var menuPanel = new GameObject("DebugMenuPanel");
				var menu = Scenes.Blank<DebugMenu>("DebugMenu");
				// The panel's active flag is what the asserts read; the menu drives it only
				// through this event, and the panel starts inactive.
				Ui.Get<UnityEventBool>(menu, "onEnableDebugMenuChanged").AddListener(menuPanel.SetActive);
				menu.gameObject.SetActive(true);
				Assert.False(menuPanel.activeSelf);
				var menuOption = Option<DebugOption>("DebugMenuOption", KeyCode.F1);
				// The option's switch goes to the manager, which turns the debug menu on or off.
				Ui.Get<UnityEventBool>(menuOption, "onSwitch").AddListener(manager.SetEnableDebugMenu);
				menuOption.gameObject.SetActive(true);
				var lod = Option<DebugLod>("DebugLod2k", KeyCode.F2);
				Scenes.Set(lod, "boatLodMode", BoatLodMode.Lod2k);
				lod.gameObject.SetActive(true);
				int lodChanges = 0;
				manager.LodModeChanged += () => lodChanges++;

				// AllowDebug is still false, so this press must leave the option off and the panel
				// hidden.
				Press(KeyCode.F1);
				Assert.False(menuOption.IsOn);
				Assert.False(menuPanel.activeSelf);

				manager.AllowDebug = true;
				Press(KeyCode.F1, 3); // held three frames: one switch
				Assert.True(menuOption.IsOn);
				Assert.True(menuPanel.activeSelf);
				// The switch is saved as 1 for on; the last press below checks that off is saved
				// as 0.
				Assert.Equal(1, PlayerPrefs.GetInt("DebugMenuOption"));
				Press(KeyCode.F2);
				// One F2 press sets the LOD mode and raises LodModeChanged exactly once.
				Assert.Equal(BoatLodMode.Lod2k, manager.LodMode);
				Assert.Equal(1, lodChanges);
				Assert.True(lod.IsOn);

				// the menu's state comes back with the option (as on the next scene)
				menuOption.gameObject.SetActive(false);
				// The panel is hidden through the manager first, so that only re-enabling the
				// option, reading its saved value, can show it again.
				manager.SetEnableDebugMenu(false);
				Assert.False(menuPanel.activeSelf);
				menuOption.gameObject.SetActive(true);
				Assert.True(menuOption.IsOn);
				Assert.True(menuPanel.activeSelf);
				Press(KeyCode.F1);
				Assert.False(menuPanel.activeSelf);
				Assert.Equal(0, PlayerPrefs.GetInt("DebugMenuOption"));
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void TheNetworkConsoleLogsAndShowsTheRoomsPlayersAndTraffic()
		{
			using (var run = ServicesRun.Lobby())
			{
				// Takes the id of the first challenge whose matchmaking allows more than one
				// player, so the room can take a remote player later.
				int challenge = Singleton<PlayerManager>.Instance.Challenges.Find(c => c.matchmaking.max_players > 1)._id;
				Assert.True(Singleton<NetworkManager>.Instance.CreateOrJoinRoom(challenge, 8));
				// Waits up to 10 seconds for both the room join and the switch to the gameplay
				// scene.
				Assert.True(run.Until(() => PhotonNetwork.inRoom && Singleton<GameManager>.Instance.SceneController.IsInGameplayScene, 10f));

				// the console of the race scene: its log, room and traffic views
				var console = Scenes.Blank<NetworkConsole>("NetworkConsole");
				// The player template sits inside the list container as PlayerPrefab; rows are
				// counted later with includeInactive set to false.
				var roomView = Scenes.Blank<NetworkConsoleRoomView>("RoomView", console.transform);
				var template = Scenes.Blank<NetworkConsoleRoomViewPlayer>("Player", roomView.PlayerListContainer);
				roomView.PlayerPrefab = template.gameObject;
				var statsView = Scenes.Blank<NetworkConsoleStatsView>("StatsView", console.transform);
				// The log view is taken from the console's own field rather than created here.
				var logView = Ui.Get<NetworkConsoleLogView>(console, "logView");
				logView.gameObject.SetActive(true);
				roomView.gameObject.SetActive(true);
				statsView.gameObject.SetActive(true);
				console.gameObject.SetActive(true);
				run.Run(0.5f);

				// The log view appends each message after a newline, so its text ends with the
				// latest one.
				Debug.Log("Boat 2 crossed the line");
				Assert.EndsWith("\nBoat 2 crossed the line", logView.LogText.text);
				// The first call stops logging, so the next message is dropped and the button
				// offers Start logging; the second call starts it again.
				logView.ChangeLogging();
				Debug.Log("Not shown");
				Assert.DoesNotContain("Not shown", logView.LogText.text);
				Assert.Equal("Start logging", logView.LogChangeButtonText.text);
				logView.ChangeLogging();

				Assert.True(Ui.Get<Button>(console, "roomViewButton").gameObject.activeSelf);
				Assert.Equal(PhotonNetwork.room.name, roomView.RoomName.text);
				// Adds a second player to the room on the server; after half a second the room
				// view lists two rows, the local one named with (you) and carrying its actor ID.
				PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Bob");
				run.Run(0.5f);
				var rows = roomView.PlayerListContainer.GetComponentsInChildren<NetworkConsoleRoomViewPlayer>(false);
				Assert.Equal(2, rows.Length);
				Assert.Contains(rows, r => r.Name.text == PhotonNetwork.player.name + " (you)" && r.Id.text == PhotonNetwork.player.ID.ToString());
				Assert.Contains(rows, r => r.Name.text == "Bob");

				Assert.True(int.Parse(statsView.TotalMessageCountText.text) > 0);
				// The total must equal outgoing plus incoming; the ping reads as
				// value[+/-variance]ms, for example 42[+/-3]ms.
				Assert.Equal(int.Parse(statsView.TotalOutgoingMessageCountText.text) + int.Parse(statsView.TotalIncomingMessageCountText.text), int.Parse(statsView.TotalMessageCountText.text));
				Assert.Matches(@"^\d+\[\+/-\d+\]ms$", statsView.PingText.text);

				// Leaving hides the room view at once, and the return to the lobby is awaited
				// afterwards; only exceptions mentioning NetworkConsole fail the test.
				roomView.BackToLobby();
				Assert.False(roomView.gameObject.activeSelf);
				Assert.True(run.Until(() => !PhotonNetwork.inRoom && Singleton<GameManager>.Instance.SceneController.IsInLobbyScene, 10f));
				Assert.DoesNotContain(run.Exceptions, e => e.Contains("NetworkConsole"));
			}
		}
	}
}
