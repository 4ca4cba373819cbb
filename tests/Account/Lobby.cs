using System;
using System.Reflection;
using GameSparks.Core;
using Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tests.Account
{
	/// <summary>The lobby as the account jobs meet it: the game started on a data folder, the sailing school
	/// recorded as done (as the game records it), the guest button tapped when shown; and the lobby screens
	/// these jobs need, built as the scene holds them.</summary>
	static class Lobby
	{
		public static GameRun Start(string dataFolder = null)
		{
			var run = GameRun.Start(dataFolder);
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			if (!run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
				return Loaded;
			}, 60f)) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			return run;
		}

		public static bool Loaded
		{
			get { return Singleton<PlayerManager>.Instance != null && !Singleton<PlayerManager>.Instance.CheckIfLoading() && Singleton<PlayerManager>.Instance.IsLobbyLoaded; }
		}

		public static PlayerDetails Player { get { return Singleton<GameSparksManager>.Instance.playerDetails; } }

		public static GSLoginMenuSingleton Menu { get { return Singleton<GSLoginMenuSingleton>.Instance; } }

		public static GameSparksAuthForm SignInForm { get { return Menu.GetComponentInChildren<GameSparksAuthForm>(true); } }

		/// <summary>A popup of the login menu (one of its secondary popups), as the scene holds it.</summary>
		public static T Popup<T>(string name) where T : Component
		{
			var canvas = Menu.GetComponentInChildren<Canvas>(true).transform;
			T popup = Scenes.Blank<T>(name, canvas);
			var popups = Ui.Get<GameObject[]>(Menu, "secondaryPopups");
			Array.Resize(ref popups, popups.Length + 1);
			popups[popups.Length - 1] = popup.gameObject;
			Scenes.Set(Menu, "secondaryPopups", popups);
			return popup;
		}

		/// <summary>A lobby screen that is a scene singleton, active, as the scene holds it.</summary>
		public static T Screen<T>(string name) where T : Singleton<T>
		{
			T screen = Scenes.Blank<T>(name);
			Scenes.Set(screen, "m_isAutoInit", true);
			screen.gameObject.SetActive(true);
			return screen;
		}

		/// <summary>Signs the guest up by e-mail and signs in with the mailed password, through the account
		/// manager: the server then keeps a registered account. Returns its password.</summary>
		public static string Register(GameRun run, string email)
		{
			int mails = GameSparks.Server.AccountEvents.SentMails.Count;
			Singleton<GameSparksManager>.Instance.SignUpWithMail(null, email);
			run.Until(() => GameSparks.Server.AccountEvents.SentMails.Count > mails);
			string mail = GameSparks.Server.AccountEvents.SentMails[mails].Value;
			string password = mail.Substring(mail.LastIndexOf(' ') + 1);
			bool signedIn = false;
			Singleton<GameSparksManager>.Instance.SignIn((response, e, p, nickname) => signedIn = true, email, password);
			if (!run.Until(() => signedIn)) throw new TimeoutException("No account for " + email);
			return password;
		}
	}
}
