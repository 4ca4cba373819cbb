using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using GameSparks.Server;
using Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests.Rooms
{
	/// <summary>
	/// The game run up to the lobby for a returning player (the school done, as the game records it), with
	/// the scene objects the race menu and the rooms need, and the challenges a test gives the server.
	/// </summary>
	static class RoomsRun
	{
		public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

		/// <summary>A challenge as Challenge_GetList sends it.</summary>
		public static Dictionary<string, object> Challenge(int id, string title, int maxPlayers, long start = 0, long end = 0, string type = "race", Dictionary<string, object> extra = null)
		{
			var c = new Dictionary<string, object>
			{
				{ "_id", id }, { "title", title }, { "type", type }, { "nbPlayers", 3 },
				{ "config", new Dictionary<string, object> { { "enabled", true }, { "id_lobby", 1 }, { "isLocked", false }, { "isPrivate", false } } },
				{ "date", new Dictionary<string, object> { { "visible", start }, { "start", start }, { "end", end } } },
				{ "boat", new Dictionary<string, object> { { "id", 40 }, { "name", "Star" } } },
				{ "course", new Dictionary<string, object> { { "id", 12 }, { "countdown_sec", 60 } } },
				{ "matchmaking", new Dictionary<string, object> { { "max_players", maxPlayers } } },
				{ "pricing", new Dictionary<string, object> { { "entry_fee", 0 }, { "reward_first", 100 } } },
				{ "description", new Dictionary<string, object> { { "subtitle", title }, { "location", "Marseille" }, { "lobby_color", "#FF8000" }, { "centered", false } } },
				{ "ranking", new Dictionary<string, object> { { "vsr_rank", -1 }, { "vsr_ranked", false }, { "race_count", 1 }, { "ssl_category", 8 } } },
				{ "location", new Dictionary<string, object> { { "_id", "marseille" }, { "name", "Marseille" } } }
			};
			if (extra != null) foreach (var pair in extra) c[pair.Key] = pair.Value;
			return c;
		}

		static IDictionary<string, object> Ok(Dictionary<string, object> data = null)
		{
			var scriptData = new Dictionary<string, object> { { "rc", "ok" } };
			if (data != null) foreach (var pair in data) scriptData[pair.Key] = pair.Value;
			return new Dictionary<string, object> { { "scriptData", scriptData } };
		}

		/// <summary>What the server answers to Challenge_GetList (a test may change it).</summary>
		public static List<Dictionary<string, object>> ChallengeList;

		/// <summary>Boots to the lobby with these challenges (or the server's own list); the race menu is in the lobby scene.</summary>
		public static GameRun ToLobby(params Dictionary<string, object>[] challenges)
		{
			var run = GameRun.Start();
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			ChallengeList = challenges.ToList();
			if (challenges.Length > 0)
				GameSparksServer.SetHandler("Challenge_GetList", (p, r) => Ok(new Dictionary<string, object> { { "challenges", ChallengeList.Cast<object>().ToList() } }));

			// the persistent objects that the race menu's play flow uses
			Persistent<GenericPopupDialog>();
			Persistent<CurrenciesManager>();

			Action lobby = EngineSettings.SceneBuilders[Scenes.Lobby];
			EngineSettings.SceneBuilders[Scenes.Lobby] = () => { lobby(); BuildRaceMenu(); };

			bool ok = run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded && PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby;
			}, 60f);
			if (!ok) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			run.Run(3f);
			return run;
		}

		static T Auto<T>(T component) where T : Component
		{
			Graphics(component.gameObject);
			Scenes.Set(component, "m_isAutoInit", true);
			component.gameObject.SetActive(true);
			return component;
		}

		/// <summary>References to the scene's one object of type T point at it (blank copies made for them go).</summary>
		static void Relink<T>(GameObject root, T real) where T : Component
		{
			foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
				for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
						if (f.FieldType == typeof(T) && f.GetValue(c) is T other && other != real)
						{
							UnityEngine.Object.DestroyImmediate(other.gameObject);
							f.SetValue(c, real);
						}
		}

		/// <summary>Wires the blank references of a component and of the components it holds, four levels down.</summary>
		static void Rewire(Component c, int depth)
		{
			Scenes.Wire(c, 1);
			if (depth >= 4) return;
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (f.GetValue(c) is MonoBehaviour sub && sub.transform.IsChildOf(c.transform) && sub != c) Rewire(sub, depth + 1);
		}

		/// <summary>Buttons show their own image, as in the scene.</summary>
		static void Graphics(GameObject go)
		{
			foreach (var button in go.GetComponentsInChildren<Button>(true))
				if (button.targetGraphic == null) button.targetGraphic = button.GetComponent<Image>() ?? button.gameObject.AddComponent<Image>();
		}

		static void Persistent<T>() where T : Component
		{
			if (Resources.FindObjectsOfTypeAll<T>().Length > 0) return;
			var c = Scenes.Blank<T>(typeof(T).Name);
			c.gameObject.AddComponent<DontDestroyOnLoad>();
			Auto(c);
		}

		/// <summary>The lobby's race menu: the screen master, the challenge list with its card prefabs, the info manager and its
		/// assistance screen, whose play button starts the race as the scene wires it.</summary>
		static void BuildRaceMenu()
		{
			var screen = Scenes.Blank<LobbyMenuScreen>("LobbyMenuScreen");
			var card = EngineLoop.NewPrefab("ClassicRace", typeof(RectTransform), typeof(LobbyMenuRace)).GetComponent<LobbyMenuRace>();
			Scenes.Wire(card, 1);
			Graphics(card.gameObject);
			new GameObject("BoatAnchor", typeof(RectTransform), typeof(ChallengeButtonBoatAnchor)).transform.SetParent(card.transform, false);
			Scenes.Set(screen, "classicRacePrefab", card);
			Scenes.Set(screen, "realRacePrefab", card);
			Scenes.Set(screen, "m_matchChallengePrefab", card);
			var root = Ui.Get<RectTransform>(screen, "challengesRoot");
			new GameObject("ListEnd", typeof(RectTransform)).transform.SetParent(root, false);
			var info = Ui.Get<LobbyMenuInfoManager>(screen, "lobbyMenuInfoManager");
			Relink(screen.gameObject, info);
			Rewire(info, 0);
			var assist = Ui.Get<LobbyRaceAssistances>(info, "raceInfoScreenRaceAssist");
			Ui.Get<Button>(assist, "playButton").onClick.AddListener(assist.OnStart);
			assist.gameObject.SetActive(false);
			Auto(screen);

			var master = Scenes.Blank<LobbyMenuScreenMaster>("LobbyMenuScreenMaster");
			Scenes.Set(master, "lobbyMenu", screen);
			Scenes.Set(master, "m_autoScrollList", null);
			master.gameObject.SetActive(true);
		}

		public static LobbyMenuRace[] Cards
		{
			get
			{
				var root = Ui.Get<RectTransform>(LobbyMenuScreen.Instance, "challengesRoot");
				return root.GetComponentsInChildren<LobbyMenuRace>(true);
			}
		}

		/// <summary>The exceptions logged on the lobby and network paths.</summary>
		public static string[] Faults(GameRun run)
		{
			return run.Exceptions.Where(e => new[] { "NetworkManager", "LobbyMenu", "LobbyRace", "RoomSorter", "Photon", "NetworkingPeer" }.Any(e.Contains)).ToArray();
		}
	}
}
