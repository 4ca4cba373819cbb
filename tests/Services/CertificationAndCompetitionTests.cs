/*
 * Takes two GameSparks-backed lobby screens through their forms and checks both the client's
 * player state and what the test server stored. The certification test shows that a missing
 * description blocks sending, then reads the stored request and settles it with a pushed decision.
 * The competition test registers a player, sets a country and signs in again. It then fills
 * ScreenRegister from the LobbyValidateTALRIRIX panel until the panel's play callback runs. Last,
 * it reads the player's national association and one page of qualified players.
 */
using GameSparks.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Services
{
	public class CertificationAndCompetitionTests
	{
		[Fact]
		public void ACertificationRequestIsSentPendingAndDecidedByPush()
		{
			using (var run = ServicesRun.Lobby())
			{
				// The same playerDetails object is read after each step, so the asserts see the
				// status as the client holds it.
				PlayerDetails player = Singleton<GameSparksManager>.Instance.playerDetails;
				var screen = ServicesRun.Screen<ScreenCertified>("ScreenCertified");
				run.Run(0.1f);
				screen.Open();
				Assert.True(run.Until(() => Ui.Get<GameObject>(screen, "m_contentContainer").activeSelf, 5f));
				Ui.Get<SetupInput>(screen, "m_fieldFirstName").Input.text = "Jeanne";
				Ui.Get<SetupInput>(screen, "m_fieldName").Input.text = "Le Port";
				var validate = Ui.Get<SpriteSwapButton>(screen, "m_buttonValidate").Button;

				// no description: nothing is sent and the screen stays
				Ui.Click(validate);
				// A second of frames shows that nothing was sent: the screen is still open and the
				// status is still none.
				run.Run(1f);
				Assert.True(screen.IsOpen);
				Assert.Equal(CertificationRequestStatus.none, player.certificationRequestStatus);

				Ui.Get<SetupInput>(screen, "m_fieldDescription").Input.text = "Sailing dinghies since 2005.";
				Ui.Get<SetupInput>(screen, "m_fieldWebsite").Input.text = "https://jeanne.example.org";
				Ui.Click(validate);
				Assert.True(run.Until(() => !screen.IsOpen, 5f));
				Assert.Equal(CertificationRequestStatus.pending, player.certificationRequestStatus);
				// The server's scriptData holds the status as a string and the request fields
				// under their own keys. The Facebook field was never filled and is left out.
				var kept = GameSparksServer.FindPlayer(player.UserId).GetGSData("scriptData");
				Assert.Equal("pending", kept.GetString("certificationRequestStatus"));
				var sent = kept.GetGSData("certificationRequest");
				Assert.Equal(new[] { "Jeanne", "Le Port", "Sailing dinghies since 2005.", "https://jeanne.example.org" },
					new[] { sent.GetString("firstname"), sent.GetString("lastname"), sent.GetString("description"), sent.GetString("website_url") });
				Assert.False(sent.ContainsKey("facebook_url"));

				// Decide sends the verdict as a push, and the status changes only once the client
				// handles it, hence the Until.
				ServicesEvents.Decide(player.UserId, "validated");
				Assert.True(run.Until(() => player.certificationRequestStatus == CertificationRequestStatus.validated, 5f));
				// If the assert fails, its message lists every logged exception.
				Assert.True(run.Exceptions.Count == 0, string.Join("\n----\n", run.Exceptions));
			}
		}

		[Fact]
		public void ARegisteredPlayerFillsTheCompetitionProfileAndMayThenPlay()
		{
			using (var run = ServicesRun.Lobby())
			{
				// Register returns the password so the player can sign in again after the server
				// data is edited.
				string password = Tests.Account.Lobby.Register(run, "regatta@example.org");
				string userId = Singleton<GameSparksManager>.Instance.playerDetails.UserId;
				((System.Collections.Generic.Dictionary<string, object>)GameSparksServer.FindPlayer(userId).BaseData["scriptData"])["country"] = "FR"; // chosen in the settings
				// Signing in again lets the client pick up the country that was just written into
				// the stored data.
				Singleton<GameSparksManager>.Instance.AuthenticateUser(new GameSparksManager.AuthenticateUserData("regatta@example.org", password), null);
				Assert.True(run.Until(() => Singleton<GameSparksManager>.Instance.IsPlayerRegistered, 5f));

				var register = ServicesRun.Screen<ScreenRegister>("ScreenRegister");
				var panel = ServicesRun.Screen<LobbyValidateTALRIRIX>("ValidateTALRIRIX");
				run.Run(0.1f);
				bool play = false;
				// Play needs both the connection and the profile toggle on. With the profile off,
				// the play button is disabled and ValidateTALRIRIX does not call back.
				panel.Show(() => play = true);
				var toggleProfile = Ui.Get<Toggle>(panel, "m_toggleProfile");
				var playButton = Ui.Get<Button>(panel, "playButton");
				Assert.True(Ui.Get<Toggle>(panel, "m_toggleConnection").isOn);
				Assert.False(toggleProfile.isOn);
				Assert.False(playButton.interactable);
				panel.ValidateTALRIRIX();
				Assert.False(play);

				// The profile button opens ScreenRegister, whose fields all take text; the birth
				// date is written day/month/year.
				Ui.Click(Ui.Get<SpriteSwapButton>(panel, "m_btnProfile").Button);
				Assert.True(register.gameObject.activeSelf);
				var fields = new[] { "m_fieldFirstName", "m_fieldLastName", "m_fieldZipCode", "m_fieldCity", "m_fieldCellphoneCode", "m_fieldCellphoneNumber", "m_fieldBirthDate" };
				var values = new[] { "Jeanne", "Le Port", "56000", "Vannes", "+33", "612345678", "14/07/1990" };
				for (int i = 0; i < fields.Length; i++) Ui.Get<SetupInput>(register, fields[i]).Input.text = values[i];
				Ui.Get<Toggle>(register, "m_toggleSexFemale").isOn = true;
				var validate = Ui.Get<SpriteSwapButton>(register, "m_buttonValidate").Button;
				Ui.Click(validate); // the rules are not accepted yet
				Assert.Equal("Please accept the rules", Ui.Get<TextMeshProUGUI>(Ui.Get<SetupError>(register, "m_setupError"), "m_label").text);
				Ui.Get<Toggle>(register, "m_toggleRules").isOn = true;
				Ui.Click(validate);
				// A valid submit closes the register screen; after that the profile toggle is on
				// and play is enabled.
				Assert.True(run.Until(() => !register.gameObject.activeSelf, 5f));

				Assert.True(toggleProfile.isOn);
				Assert.True(playButton.interactable);
				var kept = GameSparksServer.FindPlayer(userId).GetGSData("scriptData");
				// The server stores registered as the long 1 and the chosen sex toggle as F.
				Assert.Equal(1L, kept.GetGSData("talririx").GetLong("registered"));
				Assert.Equal("F", kept.GetString("sex"));
				panel.ValidateTALRIRIX();
				Assert.True(play);
				Assert.False(panel.gameObject.activeSelf);

				// the player's national association (asked once the country is known) and the qualified players, by page
				Assert.True(run.Until(() => Singleton<PlayerManager>.Instance.MNAInfos.IsValid, 5f));
				Assert.Equal("FR", Singleton<PlayerManager>.Instance.MNAInfos.DefaultMNA.Value.country);
				global::Services.GameSparks.ResponseGetTalririxQualified page = null;
				// Called with 1 and 2, the reply reports page number 2 with two players and a next
				// page, so the number requested and the number reported differ by one.
				Singleton<GameSparksManager>.Instance.GetTalririxQualified(r => page = r, 1, 2);
				Assert.True(run.Until(() => page != null, 5f));
				Assert.Equal(2, page.Pagination.CurrentPageNumber);
				Assert.Equal(2, page.Pagination.Count);
				Assert.True(page.Pagination.HasNextPage);
				Assert.Equal("Ellen Keel", page.DataPlayers[0].name);
				Assert.Equal(1700172800L, page.DataPlayers[0].dateQualified);
				Assert.True(run.Exceptions.Count == 0, string.Join("\n----\n", run.Exceptions));
			}
		}
	}
}
