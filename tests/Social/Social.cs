using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using GameSparks.Server;
using Tests.Support;
using UnityEngine;

namespace Tests.Social
{
	/// <summary>What the social tests share: the lobby reached by a guest whose sailing school is done
	/// (as the game records it), and scene objects built as the scene holds them.</summary>
	static class Social
	{
		/// <summary>The lobby, signed in as a guest; a registered player (in France) signs in again
		/// once the server keeps their registration.</summary>
		public static GameRun Lobby(bool registered = false)
		{
			return Lobby(registered ? (Action<IDictionary<string, object>>)(scriptData =>
				scriptData["additionalInfos"] = new Dictionary<string, object> { { "email", "skipper@example.com" }, { "country", "FR" }, { "nickname", "Skipper" } }) : null);
		}

		/// <summary>The lobby of a player whose account the server changed (scriptData), after they
		/// signed in again.</summary>
		public static GameRun Lobby(Action<IDictionary<string, object>> account)
		{
			var run = Boot(GameRun.Start());
			if (account == null) return run;
			account((IDictionary<string, object>)GameSparksServer.FindPlayer(Me).BaseData["scriptData"]);
			GameSparksServer.Save();
			Application.Quit();
			run.Dispose();
			return Boot(GameRun.Start(run.DataFolder));
		}

		/// <summary>Plays a started game to the lobby (a first run signs in as a guest).</summary>
		public static GameRun Boot(GameRun run)
		{
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			bool ok = run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			}, 60f);
			if (!ok) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			return run;
		}

		/// <summary>Plays until the condition holds; fails with what the game logged otherwise.</summary>
		public static void Wait(GameRun run, Func<bool> condition, float seconds = 20f)
		{
			if (!run.Until(condition, seconds))
				throw new Xunit.Sdk.XunitException("Not reached. Logged:\n" + string.Join("\n", run.Exceptions.Concat(run.Errors).Take(8)));
		}

		public static string Me { get { return GS.GSPlatform.UserId; } }

		/// <summary>A scene object carrying T with blank scene references; a singleton inits itself.</summary>
		public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
		{
			T component = Scenes.Blank<T>(name, parent);
			if (Scenes.IsSingleton(typeof(T))) Scenes.Set(component, "m_isAutoInit", true);
			// a scene's buttons are drawn by their image
			foreach (var button in component.GetComponentsInChildren<UnityEngine.UI.Button>(true))
				if (button.image == null) button.image = button.GetComponent<UnityEngine.UI.Image>() ?? button.gameObject.AddComponent<UnityEngine.UI.Image>();
			if (active) component.gameObject.SetActive(true);
			return component;
		}

		/// <summary>A Loading-scene object kept across scenes, as the game's first scene holds it.</summary>
		public static T Persistent<T>() where T : Component
		{
			T[] found = Resources.FindObjectsOfTypeAll<T>();
			if (found.Length > 0) return found[0];
			T component = Make<T>(typeof(T).Name, null, false);
			component.gameObject.AddComponent<DontDestroyOnLoad>();
			component.gameObject.SetActive(true);
			return component;
		}

		public static string Text(object target, string field) { return Ui.Get<TMPro.TMP_Text>(target, field).text; }
	}
}
