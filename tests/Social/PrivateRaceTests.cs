/*
 * Tests the lobby's private race screen against the simulated game server and Photon: creating a
 * race with a code and a boat, cancelling a create before the reply, and joining by code. Open
 * builds the screen and swaps its race options for the lobby's own assistances object, Play waits
 * for and taps that object's play button, and Race pulls the race id out of a server reply. Each
 * flow goes code entered, validation pressed, options shown, Play, then the Photon room checked.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Server;
using TMPro;
using Tests.Rooms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class PrivateRaceTests
	{
		/// <summary>The lobby's private race screen, opened, its race options being the lobby's assists.</summary>
		static PrivateRaceScreen Open(Tests.Support.GameRun run, out LobbyRaceAssistances assist)
		{
			// FindObjectsOfTypeAll also returns inactive objects; Single throws unless exactly one
			// assistances object exists.
			assist = Resources.FindObjectsOfTypeAll<LobbyRaceAssistances>().Single();
			var screen = Social.Make<PrivateRaceScreen>("PrivateRaceScreen", null, false);
			// The blank screen's own options object is destroyed and replaced by the lobby's, so
			// the options the screen opens are the ones Play waits on.
			Object.DestroyImmediate(Ui.Get<LobbyRaceAssistances>(screen, "m_raceOptionsScreen").gameObject);
			Scenes.Set(screen, "m_raceOptionsScreen", assist);
			Scenes.Set(screen, "m_lobbyMenuScreen", LobbyMenuScreen.Instance);
			var boats = Ui.Get<TMP_Dropdown>(screen, "m_createDropdownBoats");
			// A blank dropdown has no caption; one is given so the selected boat's name can be
			// read back.
			boats.captionText = Social.Make<TextMeshProUGUI>("Caption", boats.transform);
			screen.gameObject.SetActive(true);
			screen.Open();
			// Returns only once the panel is shown, so callers can type codes at once.
			Social.Wait(run, () => Ui.Get<GameObject>(screen, "m_panelContainer").activeSelf);
			return screen;
		}

		static void Play(Tests.Support.GameRun run, LobbyRaceAssistances assist)
		{
			var play = Ui.Get<Button>(assist, "playButton");
			// Taps only when the options are active in the hierarchy and the button is
			// interactable.
			Social.Wait(run, () => assist.gameObject.activeInHierarchy && play.IsInteractable());
			Ui.Click(play);
		}

		static string Race(IDictionary<string, object> answer)
		{
			// The reply nests the id as scriptData.raceId.$oid, the extended-JSON form of an
			// object id.
			return (string)((Dictionary<string, object>)((Dictionary<string, object>)answer["scriptData"])["raceId"])["$oid"];
		}

		[Fact]
		public void CreatingARaceWithACodeAndABoatOpensItsRoomAsHost()
		{
			using (var run = RoomsRun.ToLobby())
			{
				var screen = Open(run, out LobbyRaceAssistances assist);
				string boat = Ui.Get<TMP_Dropdown>(screen, "m_createDropdownBoats").captionText.text;
				Assert.False(string.IsNullOrEmpty(boat));

				// Typed with spaces around it; the stored race and the password both come out as
				// "regatta", the code user 1 then joins with.
				Ui.Get<TMP_InputField>(screen, "m_createInputCode").text = " Regatta ";
				// A short run lets the screen take in the new text before the validation button is
				// checked.
				run.Run(0.1f);
				Assert.True(Ui.Get<SpriteSwapButton>(screen, "m_createValidationButton").IsEnabled);
				Ui.Get<SpriteSwapButton>(screen, "m_createValidationButton").Button.onClick.Invoke();
				Play(run, assist);

				Social.Wait(run, () => PhotonNetwork.inRoom);
				// Another user joining with the code gets the race id, which must be the Photon
				// room's name.
				var race = Race(SocialServer.As(FriendsTests.User(1), "PrivateRace_Join", new Dictionary<string, object> { { "code", "regatta" } }));
				Assert.Equal(race, PhotonNetwork.room.name);
				// The room carries custom property C with value 2, the same value the join test
				// gives the host's room.
				Assert.Equal(2, PhotonNetwork.room.customProperties["C"]);
				Assert.True(PlayerManager.Instance.LastIsPrivateRace && PlayerManager.Instance.LastIsPrivateRaceHost);
				Assert.Equal("regatta", PlayerManager.Instance.LastLobbyPassword);
				// The server's store file is read directly to check that the boat picked in the
				// dropdown was recorded by its id.
				var kept = (Dictionary<string, object>)GameSparks.Core.GSJson.From(System.IO.File.ReadAllText(SocialServer.StorePath));
				var created = ((List<object>)kept["races"]).Cast<Dictionary<string, object>>().Single(r => (string)r["code"] == "regatta");
				Assert.Equal((long)BoatsListManager.Instance.GetBoatSetupData(boat).BoatId, created["boatId"]);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}

		[Fact]
		public void CancellingACreateBeforeTheServerAnswersIgnoresItsLateReply()
		{
			using (var run = RoomsRun.ToLobby())
			{
				var screen = Open(run, out LobbyRaceAssistances assist);

				// cancel pressed before the server answers: its late reply opens no race options, no room
				Ui.Get<TMP_InputField>(screen, "m_createInputCode").text = "regatta";
				run.Run(0.1f);
				Ui.Get<SpriteSwapButton>(screen, "m_createValidationButton").Button.onClick.Invoke();
				// Cancel is clicked with no frame run since validation, so the server's reply can
				// only arrive afterwards.
				Ui.Click(Ui.Get<SpriteSwapButton>(screen, "m_buttonCancel").Button);
				run.Run(1f);
				Assert.False(assist.gameObject.activeInHierarchy);
				Assert.True(Ui.Get<GameObject>(screen, "m_innerContainer").activeSelf);
				Assert.False(Ui.Get<GameObject>(screen, "m_loadingContainer").activeSelf);
				Assert.False(PhotonNetwork.inRoom);

				// created again: the cancel left behind does not take the player out of the new room
				Ui.Get<TMP_InputField>(screen, "m_createInputCode").text = "regatta";
				run.Run(0.1f);
				Ui.Get<SpriteSwapButton>(screen, "m_createValidationButton").Button.onClick.Invoke();
				Play(run, assist);
				Social.Wait(run, () => PhotonNetwork.inRoom);
				// An extra second gives anything left from the cancelled attempt time to act; the
				// player must still be in the room.
				run.Run(1f);
				Assert.True(PhotonNetwork.inRoom);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}

		[Fact]
		public void JoiningWithAnotherSkippersCodeWaitsForTheirRoomAndCodeErrorsStayShown()
		{
			using (var run = RoomsRun.ToLobby())
			{
				// User 1 starts a race on the server under its code with boat 41, but no Photon
				// room exists for it yet.
				string race = Race(SocialServer.As(FriendsTests.User(1), "PrivateRace_Start", new Dictionary<string, object> { { "code", "marie1" }, { "boatId", 41 } }));
				var screen = Open(run, out LobbyRaceAssistances assist);
				var createError = Ui.Get<TextMeshProUGUI>(screen, "m_createLabelError");
				var joinError = Ui.Get<TextMeshProUGUI>(screen, "m_joinLabelError");

				// a code in use cannot name a new race; an unknown code names no race
				Ui.Get<TMP_InputField>(screen, "m_createInputCode").text = "marie1";
				// Create and join are called directly; each error label is waited on, then held a
				// second to show it is not cleared.
				screen.CreateRace();
				Social.Wait(run, () => !string.IsNullOrEmpty(createError.text));
				run.Run(1f);
				Assert.Equal("Invalid code, please try another one", createError.text);
				Ui.Get<TMP_InputField>(screen, "m_joinInputCode").text = "nobody";
				screen.JoinRace();
				Social.Wait(run, () => !string.IsNullOrEmpty(joinError.text));
				run.Run(1f);
				Assert.Equal("Invalid code, please try another one", joinError.text);

				// Marie's code, typed in capitals: the player waits for her room, then joins it
				Ui.Get<TMP_InputField>(screen, "m_joinInputCode").text = "MARIE1";
				run.Run(0.1f);
				screen.JoinRace();
				Play(run, assist);
				// After Play the player is still out of any room and the label waits for the host,
				// since the race's Photon room does not exist yet.
				run.Run(1f);
				Assert.False(PhotonNetwork.inRoom);
				Assert.Equal("Waiting for host...", Social.Text(screen, "m_loadingLabel"));
				// The host's room is created with one remote player; the waiting client then joins
				// it, not as host.
				PhotonServer.CreateRoom(race, new RoomOptions { maxPlayers = 10, customRoomProperties = new ExitGames.Client.Photon.Hashtable { { "C", 2 } } });
				PhotonServer.AddRemotePlayer(race, "Marie");
				Social.Wait(run, () => PhotonNetwork.inRoom);
				Assert.Equal(race, PhotonNetwork.room.name);
				Assert.False(PlayerManager.Instance.LastIsPrivateRaceHost);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	}
}
