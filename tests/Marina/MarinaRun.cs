using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameSparks.Core;
using GameSparks.Server;
using Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests.Marina
{
	/// <summary>
	/// The game run up to the lobby for a returning guest whose account the test made (the school done, as
	/// the game records it), with the persistent managers the shop and the marina use, as the Loading scene
	/// holds them.
	/// </summary>
	static class MarinaRun
	{
		public static long NowMs { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

		/// <summary>The account kept on the server for this device: NewPlayer.json with the test's changes to
		/// its scriptData (balance, boats, slots, ...).</summary>
		static void _Account(string folder, Action<Dictionary<string, object>> scriptData)
		{
			Directory.CreateDirectory(folder);
			string deviceId = Guid.NewGuid().ToString("N");
			File.WriteAllText(Path.Combine(folder, "device-id"), deviceId);
			var player = (Dictionary<string, object>)GSJson.From(File.ReadAllText(Path.Combine(GameSparksServer.DataPath, "NewPlayer.json")));
			player["userId"] = 1L.ToString("x24");
			player["displayName"] = "Skipper";
			player["deviceId"] = deviceId;
			if (scriptData != null) scriptData((Dictionary<string, object>)player["scriptData"]);
			var store = new Dictionary<string, object> { { "nextId", 2L }, { "players", new List<object> { player } } };
			File.WriteAllText(Path.Combine(folder, "gamesparks-players.json"), GSJson.To(store));
		}

		public static Dictionary<string, object> Balance(int credits, int gold, int tokens, int stickers)
		{
			return new Dictionary<string, object> { { "credits", credits }, { "gold", gold }, { "tokens", tokens }, { "stickers", stickers } };
		}

		/// <summary>The server's copy of the player's scriptData.</summary>
		public static GSData ServerData { get { return GameSparksServer.FindPlayer(1L.ToString("x24")).GetGSData("scriptData"); } }

		/// <summary>Boots to the lobby with the account made from scriptData; lobby adds to what the lobby scene
		/// holds (it runs after the engine's reset, when the scene loads).</summary>
		public static GameRun ToLobby(Action<Dictionary<string, object>> scriptData = null, Action lobby = null)
		{
			string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			_Account(folder, scriptData);
			var run = GameRun.Start(folder);
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			Shop();
			if (lobby != null)
			{
				Action build = EngineSettings.SceneBuilders[Scenes.Lobby];
				EngineSettings.SceneBuilders[Scenes.Lobby] = () => { build(); lobby(); };
			}
			bool ok = run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			}, 60f);
			if (!ok) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			run.Run(1f);
			return run;
		}

		/// <summary>The currencies bar with its shop: the shop popup inside the shop container, one product
		/// displayer (with its buy button) in each list the shop fills.</summary>
		static void Shop()
		{
			var currencies = CurrenciesManager.Instance;
			var popup = Ui.Get<CreditsShopPopup>(currencies, "m_shopPopup");
			popup.transform.SetParent(Ui.Get<GameObject>(currencies, "m_shopContainer").transform, false);
			foreach (string kind in new[] { "Credits", "Tokens", "Stickers" })
			{
				var displayer = Scenes.Blank<CreditsShopProductDisplayer>("Product" + kind, Ui.Get<GameObject>(popup, "m_contentContainer" + kind).transform);
				Scenes.Blank<SpriteSwapButton>("Buy", displayer.transform).gameObject.SetActive(true);
				Ui.Get<List<CreditsShopProductDisplayer>>(popup, "m_productDisplayers" + kind).Add(displayer);
			}
			Persist(currencies);
		}

		static T Persist<T>(T c) where T : Component
		{
			c.gameObject.AddComponent<DontDestroyOnLoad>();
			return Auto(c);
		}

		public static T Auto<T>(T component) where T : Component
		{
			Graphics(component.gameObject);
			if (component.GetType().GetField("m_isAutoInit", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) != null || Scenes.IsSingleton(component.GetType()))
				Scenes.Set(component, "m_isAutoInit", true);
			component.gameObject.SetActive(true);
			return component;
		}

		/// <summary>Buttons show their own image, renderers have a material, popups their currency icons and spawners
		/// spawn their prefab, as in the scene.</summary>
		public static void Graphics(GameObject go)
		{
			foreach (var swap in go.GetComponentsInChildren<SpriteSwapButton>(true))
				Scenes.Set(swap, "m_button", swap.GetComponent<Button>());
			foreach (var button in go.GetComponentsInChildren<Button>(true))
				if (button.targetGraphic == null) button.targetGraphic = button.GetComponent<Image>() ?? button.gameObject.AddComponent<Image>();
			foreach (var renderer in go.GetComponentsInChildren<Renderer>(true))
				if (renderer.sharedMaterial == null) renderer.material = Resources.Load<Material>(renderer.name);
			foreach (var popup in go.GetComponentsInChildren<PopupPurchaseConfirmation>(true))
				Scenes.Set(popup, "m_icons", ((VirtualGoodType[])Enum.GetValues(typeof(VirtualGoodType)))
					.Select(t => new PopupPurchaseConfirmation.CurrencyIcon { CurrencyType = t, Sprite = Resources.Load<Sprite>("Icon_" + t) }).ToArray());
			foreach (var spawner in go.GetComponentsInChildren<AttractedObjectSpawner>(true))
			{
				var prefab = Ui.Get<GameObject>(spawner, "m_objectPrefab");
				if (prefab.GetComponent<AttractedObject>() == null) prefab.AddComponent<AttractedObject>();
			}
		}
	}
}
