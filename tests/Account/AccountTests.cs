/*
 * Drives the lobby's account settings forms against the game server. Each test registers a fresh
 * player inside a Lobby run and wires the form under test into the menu. It then fills input
 * fields, triggers the request and advances time with run.Run or run.Until. After that it checks
 * both the shown text and the GameSparksServer player record. Bad nicknames must leave the record
 * unchanged, a password change must update both the stored sign-in and the server's accepted
 * password, and an e-mail change must stay pending until cancelled. Deleting an account must end
 * its session. Each test closes by asserting that the run recorded no exceptions.
 */
using System.Linq;
using GameSparks.Core;
using GameSparks.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Account
{
	public class AccountTests
	{
		[Fact]
		public void NicknameFollowsTheNameRulesAndTheServerKeepsTheNewOne()
		{
			using (var run = Lobby.Start())
			{
				Lobby.Register(run, "helm@example.org");
				// The id and current name are read before any change, so later asserts can show
				// that rejected names left the server record as it was.
				string userId = Lobby.Player.UserId, oldName = GameSparksServer.FindPlayer(userId).GetString("displayName");
				var settings = Lobby.Screen<SettingsScreen>("SettingsScreen");
				var form = Lobby.Popup<GameSparksChangeNameForm>("ChangeNamePopup");
				// The popup is assigned into the menu's ChangeNamePopup field before opening, so
				// that OpenPopupChangeName shows this form, as the next assert checks.
				Scenes.Set(Lobby.Menu, "ChangeNamePopup", form.gameObject);
				settings.OpenPopupChangeName();
				Assert.True(form.gameObject.activeSelf);
				var input = Ui.Get<TMP_InputField>(form, "displayNameInput");
				var error = Ui.Get<TextMeshProUGUI>(form, "m_errorText");

				// Each pair is a rejected nickname and its exact error text. Half a second of run
				// time lets any reply arrive before the record is checked as unchanged.
				foreach (var rule in new[]
				{
					new[] { "helm@example.org", "The nickname can't be an e-mail" },
					new[] { "Cap.Horn", "The nickname can't contain a dot" },
					new[] { "X", "Nickname too short (2 characters min.)" },
					new[] { "Skipper of the seven seas", "Nickname too long (20 characters max.)" },
				})
				{
					input.text = rule[0];
					form.NameChangeRequest();
					run.Run(0.5f);
					Assert.Equal(rule[1], error.text);
					Assert.Equal(oldName, GameSparksServer.FindPlayer(userId).GetString("displayName"));
				}

				// The padded name is expected back trimmed, on the player and as the PlayerManager
				// nickname. The popup closing is awaited first.
				input.text = "  Captain Nemo ";
				form.NameChangeRequest();
				Assert.True(run.Until(() => !form.gameObject.activeSelf));
				Assert.True(run.Until(() => Lobby.Player != null && Lobby.Player.DisplayName == "Captain Nemo"));
				Assert.Equal(oldName, Lobby.Player.oldDisplayName);
				Assert.Equal("Captain Nemo", Singleton<PlayerManager>.Instance.Nickname);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void PasswordChangeNeedsTwoSameEntriesAndTheStoredPassword()
		{
			using (var run = Lobby.Start())
			{
				string password = Lobby.Register(run, "trim@example.org");
				var settings = Lobby.Screen<SettingsScreen>("SettingsScreen");
				var form = Lobby.Popup<GameSparksChangePassForm>("ChangePassPopup");
				Scenes.Set(Lobby.Menu, "ChangePassPopup", form.gameObject);
				settings.OpenPopupChangePass();
				var first = Ui.Get<TMP_InputField>(form, "newPassInput");
				var second = Ui.Get<TMP_InputField>(form, "newPassConfirmInput");
				var error = Ui.Get<TextMeshProUGUI>(form, "m_errorText");
				var confirm = Ui.Get<EmptyTextAfterDelay>(form, "confirmText").GetComponent<TextMeshProUGUI>();

				// Only the first field is set, so the form asks for a password. The next try
				// differs by one letter to reach the mismatch message. Both errors are checked
				// with no run time in between, so they appear within the call itself.
				first.text = "new-secret";
				form.PassChangeRequest();
				Assert.Equal("Please enter a password", error.text);
				first.text = "new-secret";
				second.text = "new-secrt";
				form.PassChangeRequest();
				Assert.Equal("The passwords don't match", error.text);

				// the sign-in stored another password than the account's: the server refuses the change
				PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, "forgotten");
				first.text = second.text = "new-secret";
				form.PassChangeRequest();
				Assert.True(run.Until(() => error.text == "The password could not be changed"));

				// With the account's real password stored, the change succeeds and the stored
				// sign-in password becomes the new one.
				PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, password);
				first.text = second.text = "new-secret";
				form.PassChangeRequest();
				Assert.True(run.Until(() => confirm.text == "Password changed"));
				Assert.Equal("new-secret", PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey));

				// Fresh sign-ins prove the server changed the account: the old password is refused
				// and the new one accepted. signedIn stays null until each callback runs.
				bool? signedIn = null;
				Singleton<GameSparksManager>.Instance.AuthenticateUser(new GameSparksManager.AuthenticateUserData("trim@example.org", password), r => signedIn = !r.HasErrors);
				Assert.True(run.Until(() => signedIn != null));
				Assert.False(signedIn);
				signedIn = null;
				Singleton<GameSparksManager>.Instance.AuthenticateUser(new GameSparksManager.AuthenticateUserData("trim@example.org", "new-secret"), r => signedIn = !r.HasErrors);
				Assert.True(run.Until(() => signedIn != null));
				Assert.True(signedIn);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void EmailChangeWaitsUntilCancelledAndDeletingTheAccountEndsItsSession()
		{
			using (var run = Lobby.Start())
			{
				string password = Lobby.Register(run, "mast@example.org");
				string userId = Lobby.Player.UserId;
				var settings = Lobby.Screen<SettingsScreen>("SettingsScreen");
				var menu = Scenes.Blank<LobbyMenuScreen>("LobbyMenuScreen");
				Scenes.Set(settings, "menuScreen", menu);
				settings.Show();
				var changePopup = Ui.Get<GameObject>(settings, "m_popupGameObjectChangeEmail");
				var confirmPopup = Ui.Get<GameObject>(settings, "m_popupGameObjectChangeEmailConfirm");
				var changeError = Ui.Get<TextMeshProUGUI>(settings, "m_labelErrorLogChangeEmail");
				// The change popup is opened directly rather than through a button.
				changePopup.SetActive(true);

				Ui.Get<TMP_InputField>(settings, "m_inputChangeEmailPassword").text = "wrong";
				// The address is typed in mixed case. The confirmation label, the pending server
				// field and the latest sent mail's key all expect it lower-cased.
				Ui.Get<TMP_InputField>(settings, "m_inputChangeEmailNewEmail").text = "Boom@Example.org";
				Ui.Click(Ui.Get<Button>(settings, "m_buttonValidateChangeEmail"));
				Assert.True(run.Until(() => changeError.text == "Wrong password"));
				Assert.True(changePopup.activeSelf);

				Ui.Get<TMP_InputField>(settings, "m_inputChangeEmailPassword").text = password;
				Ui.Click(Ui.Get<Button>(settings, "m_buttonValidateChangeEmail"));
				Assert.True(run.Until(() => confirmPopup.activeSelf));
				Assert.False(changePopup.activeSelf);
				Assert.Contains("<b>boom@example.org</b>", Ui.Get<TextMeshProUGUI>(settings, "m_labelChangeEmailConfirm").text);
				Assert.Equal("boom@example.org", GameSparksServer.FindPlayer(userId).GetString("pendingEmail"));
				Assert.Equal("boom@example.org", AccountEvents.SentMails.Last().Key);

				// Cancelling clears pendingEmail on the server record and closes the confirmation
				// popup.
				Ui.Click(Ui.Get<Button>(settings, "m_buttonCancelChangeEmail"));
				Assert.True(run.Until(() => !confirmPopup.activeSelf));
				Assert.Null(GameSparksServer.FindPlayer(userId).GetString("pendingEmail"));

				var deleteError = Ui.Get<TextMeshProUGUI>(settings, "m_labelErrorLogDelecteAccount");
				Ui.Get<GameObject>(settings, "m_popupGameObjectDeleteAccount").SetActive(true);
				Ui.Get<TMP_InputField>(settings, "m_inputDeleteAccountPassword").text = "wrong";
				Ui.Click(Ui.Get<Button>(settings, "m_buttonValidateDeleteAccount"));
				Assert.True(run.Until(() => deleteError.text == "Wrong password"));
				Assert.NotNull(GameSparksServer.FindPlayer(userId));

				Ui.Get<TMP_InputField>(settings, "m_inputDeleteAccountPassword").text = password;
				Ui.Click(Ui.Get<Button>(settings, "m_buttonValidateDeleteAccount"));
				// The right password removes the record, ends authentication and hides the
				// settings content. The wait ends once the guest button shows.
				Assert.True(run.Until(() => Scenes.GuestButtonShown));
				Assert.Null(GameSparksServer.FindPlayer(userId));
				Assert.False(GS.Authenticated);
				Assert.False(Ui.Get<GameObject>(settings, "rootContent").activeSelf);

				// the deleted account's e-mail no longer signs in
				var error = Ui.Get<TextMeshProUGUI>(Lobby.SignInForm, "m_errorText");
				Ui.Get<TMP_InputField>(Lobby.SignInForm, "userNameInput").text = "mast@example.org";
				Ui.Get<TMP_InputField>(Lobby.SignInForm, "passwordInput").text = password;
				Ui.Click(Ui.Get<Button>(Lobby.SignInForm, "authButton"));
				// The wait ends at any non-empty error, and the next line pins its wording.
				Assert.True(run.Until(() => !string.IsNullOrEmpty(error.text)));
				Assert.Equal("Wrong e-mail or password", error.text);

				// Going on as a guest loads the lobby again, allowed up to 30 seconds, with a
				// player id other than the deleted account's.
				Scenes.PressGuestButton();
				Assert.True(run.Until(() => Lobby.Loaded, 30f));
				Assert.NotEqual(userId, Lobby.Player.UserId);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
