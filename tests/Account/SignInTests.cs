/*
 * Drives the game's account flows end to end through its login screens and the GameSparks server
 * classes: guest sign-up by e-mail, the login fade, register-screen validation, sign-out and
 * sign-in, session termination, and password resend and reset. Each test starts a game run and
 * builds the screens it needs with the Lobby and Scenes helpers. It then acts through UI clicks or
 * manager calls, advances the engine clock with Run or Until, and checks UI text, the server's
 * mail log AccountEvents.SentMails and player state. Every test ends by asserting that the run
 * raised no exceptions.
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
	public class SignInTests
	{
		[Fact]
		public void SignUpByMailMakesTheAccountAndItsPasswordSignsIn()
		{
			using (var run = Lobby.Start())
			{
				// The guest's id is kept so the end can show that registering upgraded this same
				// account rather than making a new one.
				string guestId = Lobby.Player.UserId;
				Assert.False(Singleton<GameSparksManager>.Instance.IsPlayerRegistered);

				// The popup is built blank, so its links to the sign-in form and to itself are set
				// by hand before it is shown; the 0.1 s run lets it start up.
				var register = Lobby.Popup<GameSparksRegisterForm>("RegisterPopup");
				Scenes.Set(register, "loginPopup", Lobby.SignInForm.gameObject);
				Scenes.Set(register, "m_registerPopup", register.gameObject);
				Lobby.Menu.ShowScreen(register.gameObject);
				run.Run(0.1f);
				var mail = Ui.Get<TMP_InputField>(register, "mailInput");
				var terms = Ui.Get<Toggle>(register, "cguToggle");
				var send = Ui.Get<Button>(register, "registerButton");

				// The button's enabling check is looser than the check on send: "new" with the
				// terms accepted and a full address without them both leave it disabled, but an
				// address with no @ enables it and is rejected only when sent, with no mail going
				// out.
				mail.text = "new";
				terms.isOn = true;
				Assert.False(send.interactable);
				mail.text = "new.sailor@example.org";
				terms.isOn = false;
				Assert.False(send.interactable);
				mail.text = "new.sailor-at-example.org";
				terms.isOn = true;
				Assert.True(send.interactable);
				Ui.Click(send);
				run.Run(0.5f);
				Assert.Equal("Invalid e-mail address", Ui.Get<TextMeshProUGUI>(register, "m_errorText").text);
				Assert.Empty(AccountEvents.SentMails);

				mail.text = "new.sailor@example.org";
				Ui.Click(send);
				Assert.True(run.Until(() => AccountEvents.SentMails.Count > 0));
				run.Run(0.5f);
				var sent = AccountEvents.SentMails.Single();
				Assert.Equal("new.sailor@example.org", sent.Key);
				// The password is the last space-separated word of the mail body; Lobby.Register
				// reads it the same way.
				string password = sent.Value.Substring(sent.Value.LastIndexOf(' ') + 1);
				Assert.True(Lobby.SignInForm.gameObject.activeSelf);
				Assert.True(Ui.Get<GameObject>(register, "m_passwordSentPopup").activeSelf);
				Assert.Contains("new.sailor@example.org", Ui.Get<TextMeshProUGUI>(register, "m_passwordSentPopupLabel").text);
				Assert.True(Lobby.Player.userInfos.HasTempCredentials);

				// Signing in with the mailed password opens the name popup, so the popup is wired
				// into the sign-in form before the click; the 30 s wait covers both the new name
				// and the lobby having loaded.
				var name = Lobby.Popup<GameSparksChangeNameForm>("NamePopup");
				Scenes.Set(Lobby.SignInForm, "namePopup", name.gameObject);
				Ui.Get<TMP_InputField>(Lobby.SignInForm, "userNameInput").text = "new.sailor@example.org";
				Ui.Get<TMP_InputField>(Lobby.SignInForm, "passwordInput").text = password;
				Ui.Click(Ui.Get<Button>(Lobby.SignInForm, "authButton"));
				Assert.True(run.Until(() => name.gameObject.activeSelf));
				Ui.Get<TMP_InputField>(name, "displayNameInput").text = "Skipper42";
				name.NameChangeRequest();
				Assert.True(run.Until(() => Lobby.Player != null && Lobby.Player.DisplayName == "Skipper42" && Lobby.Loaded, 30f));
				Assert.Equal(guestId, Lobby.Player.UserId);
				Assert.True(Singleton<GameSparksManager>.Instance.IsPlayerRegistered);
				Assert.Equal("new.sailor@example.org", Lobby.Player.userInfos.email);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void TheLoginFadeHidesOnceTheLobbyHasLoaded()
		{
			// GameRun.Start is used instead of Lobby.Start so the guest button is not pressed
			// automatically and the fade can be seen before sign-in; the tutorial flag is set as
			// Lobby.Start sets it.
			using (var run = GameRun.Start())
			{
				PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
				Assert.True(run.Until(() => Scenes.GuestButtonShown, 60f));
				var fade = Scenes.Blank<GSLoginMenuFade>("LoginFade", Lobby.Menu.transform);
				var group = Ui.Get<CanvasGroup>(fade, "m_targetCanvasGroup");
				fade.gameObject.SetActive(true);
				run.Run(0.5f);
				// Before sign-in the fade fully covers the menu; once the lobby has loaded and
				// half a second has passed, both the fade's Alpha and its canvas group are at 0.
				Assert.Equal(1f, group.alpha);

				Scenes.PressGuestButton();
				Assert.True(run.Until(() => Lobby.Loaded, 60f));
				run.Run(0.5f);
				Assert.Equal(0f, fade.Alpha);
				Assert.Equal(0f, group.alpha);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void RegisterScreenValidatedAsItOpensShowsItsError()
		{
			using (var run = Lobby.Start())
			{
				var register = Tests.Services.ServicesRun.Screen<ScreenRegister>("ScreenRegister");
				var error = Ui.Get<SetupError>(register, "m_setupError");
				var anim = Ui.Get<MoveToBackAndForth>(error, "m_anim");
				// The error animation gets an explicit move to (0, 40, 0) over 0.3 s so that its
				// motion can be seen; closing the screen and running for 0.5 s makes the later
				// reopen through the login menu a real open.
				Scenes.Set(anim, "m_moveSettings", new MoveToBackAndForth.MoveSettings { TargetPosition = new Vector3(0f, 40f, 0f), MoveTimeS = 0.3f });
				register.Close(false);
				run.Run(0.5f);

				Lobby.Menu.DisplayRegisterPopup(false);
				Assert.True(register.gameObject.activeSelf);
				// Validating with no password shows the error at once, and 0.1 s later the
				// animation has moved away from zero while the screen stays open.
				Ui.Click(Ui.Get<SpriteSwapButton>(register, "m_buttonValidate").Button);
				Assert.Equal("Please enter a password", Ui.Get<TextMeshProUGUI>(error, "m_label").text);
				run.Run(0.1f);
				Assert.NotEqual(Vector2.zero, anim.GetComponent<RectTransform>().anchoredPosition);
				Assert.True(register.gameObject.activeSelf);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void SignOutThenWrongPasswordShowsItsErrorAndTheRightOneSignsInUntilTheSessionIsTerminated()
		{
			using (var run = Lobby.Start())
			{
				string userId = Lobby.Player.UserId;
				string password = Lobby.Register(run, "skipper@example.org");
				var settings = Lobby.Screen<SettingsScreen>("SettingsScreen");
				// Both screens are built active because the log-out is confirmed through the
				// generic popup dialog's confirm button.
				var dialog = Lobby.Screen<GenericPopupDialog>("GenericPopupDialog");

				settings.LogOut();
				Ui.Click(Ui.Get<Button>(dialog, "confirmButton"));
				Assert.True(run.Until(() => Scenes.GuestButtonShown));
				Assert.False(GS.Authenticated);
				Assert.Null(Lobby.Player);
				Assert.True(Lobby.SignInForm.gameObject.activeSelf);

				var email = Ui.Get<TMP_InputField>(Lobby.SignInForm, "userNameInput");
				var pass = Ui.Get<TMP_InputField>(Lobby.SignInForm, "passwordInput");
				var error = Ui.Get<TextMeshProUGUI>(Lobby.SignInForm, "m_errorText");
				email.text = "skipper@example.org";
				// Prefixing the real password gives a wrong one for the same account, and the form
				// must stay open showing the error.
				pass.text = "not-" + password;
				Ui.Click(Ui.Get<Button>(Lobby.SignInForm, "authButton"));
				Assert.True(run.Until(() => !string.IsNullOrEmpty(error.text)));
				Assert.Equal("Wrong e-mail or password", error.text);
				Assert.True(Lobby.SignInForm.gameObject.activeSelf);

				pass.text = password;
				Ui.Click(Ui.Get<Button>(Lobby.SignInForm, "authButton"));
				Assert.True(run.Until(() => !Lobby.SignInForm.gameObject.activeSelf));
				run.Run(1f);
				Assert.True(run.Until(() => Lobby.Loaded));
				Assert.Equal(userId, GS.GSPlatform.UserId);
				Assert.True(Singleton<GameSparksManager>.Instance.IsPlayerRegistered);

				// A pushed SessionTerminatedMessage addressed to this user signs the client out,
				// back to the guest button.
				GameSparksServer.PushMessage("SessionTerminatedMessage", null, userId);
				Assert.True(run.Until(() => Scenes.GuestButtonShown));
				Assert.False(GS.Authenticated);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void PasswordMailsAreSentAgainAndResetFromWhatTheServerKeeps()
		{
			using (var run = Lobby.Start())
			{
				var form = Lobby.SignInForm;
				var email = Ui.Get<TMP_InputField>(form, "userNameInput");
				var message = Ui.Get<TextMeshProUGUI>(form, "m_errorText");
				Lobby.Menu.ShowScreen(form.gameObject);

				Singleton<GameSparksManager>.Instance.SignUpWithMail(null, "reef@example.org");
				Assert.True(run.Until(() => AccountEvents.SentMails.Count == 1));
				email.text = "reef@example.org";
				form.OnResendPassSubmit();
				Assert.True(run.Until(() => AccountEvents.SentMails.Count == 2));
				run.Run(0.2f);
				Assert.Equal("The e-mail with your password has been sent again", message.text);
				// A resend to an address that is not yet registered sends a second mail equal in
				// both address and body, so the same password is resent rather than a new one
				// made.
				Assert.Equal(AccountEvents.SentMails[0], AccountEvents.SentMails[1]);

				string password = Lobby.Register(run, "reef@example.org");
				form.OnResendPassSubmit();
				Assert.True(run.Until(() => message.text == "This e-mail is already used"));

				// The reset button is built under the form and given its button, input and form by
				// hand; an address with no @ keeps it disabled.
				var reset = Scenes.Blank<ResetPassword>("ResetPasswordButton", form.transform);
				var button = reset.GetComponent<Button>();
				Scenes.Set(reset, "m_button", button);
				Scenes.Set(reset, "m_emailInput", email);
				Scenes.Set(reset, "m_signInForm", form);
				reset.gameObject.SetActive(true);
				email.text = "reef-at-example.org";
				run.Run(0.1f);
				Assert.False(button.interactable);

				email.text = "nobody@example.org";
				run.Run(0.1f);
				Ui.Click(button);
				Assert.True(run.Until(() => message.text.StartsWith("E-mail")));
				Assert.Equal("E-mail <i>nobody@example.org</i> unknown, your password could not be reset", message.text);
				Assert.True(run.Until(() => button.interactable));

				int mails = AccountEvents.SentMails.Count;
				// Surrounding spaces and capitals are accepted: the mail goes to the trimmed
				// lower-case address and carries a new password.
				email.text = " Reef@Example.org ";
				run.Run(0.1f);
				Ui.Click(button);
				Assert.True(run.Until(() => message.text == "Password reset, please check your e-mails"));
				Assert.Equal("reef@example.org", AccountEvents.SentMails[mails].Key);
				string mailed = AccountEvents.SentMails[mails].Value;
				string newPassword = mailed.Substring(mailed.LastIndexOf(' ') + 1);

				// The old password now fails and the newly mailed one succeeds, which shows that
				// the reset replaced the password on the server.
				bool? signedIn = null;
				Singleton<GameSparksManager>.Instance.AuthenticateUser(new GameSparksManager.AuthenticateUserData("reef@example.org", password), r => signedIn = !r.HasErrors);
				Assert.True(run.Until(() => signedIn != null));
				Assert.False(signedIn);
				signedIn = null;
				Singleton<GameSparksManager>.Instance.AuthenticateUser(new GameSparksManager.AuthenticateUserData("reef@example.org", newPassword), r => signedIn = !r.HasErrors);
				Assert.True(run.Until(() => signedIn != null));
				Assert.True(signedIn);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
