// The start: the part of the Unity player that this build needs. It points the engine at this machine
// (data folder, web folder), builds the Loading scene's root object as the engine would from the
// scene, then runs the engine loop for a bounded number of simulated seconds; the log goes to stdout.
// usage: dotnet run --project start -- [seconds] [data folder]
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
		EngineSettings.DataPath = args.Length > 1 ? args[1]
			: Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "sailing-game-data");
		EngineSettings.WebRoot = Environment.GetEnvironmentVariable("GAME_WEB_ROOT") ?? Path.Combine(AppContext.BaseDirectory, "web");
		SceneManager.BuildScenes.AddRange(new[] { "Loading", "Lobby", "Gameplay", "TutorialLoading", "BoatCustomer", "RaceEditor" });
		EngineSettings.SceneBuilders["Loading"] = BuildLoadingScene;

		int exceptions = 0;
		Application.logMessageReceived += (condition, trace, type) => { if (type == LogType.Exception) exceptions++; };

		Console.WriteLine("Data folder: " + EngineSettings.DataPath);
		EngineLoop.LoadFirstScene("Loading");
		EngineLoop.Run(seconds);
		Application.Quit();
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Ran {0:0.#} s of game time ({1} frames), scene {2}, {3} exception(s) logged.",
			Time.time, Time.frameCount, SceneManager.GetActiveScene().name, exceptions));
		return exceptions == 0 ? 0 : 1;
	}

	/// <summary>The Loading scene's root: GameManager with its SceneController and the fade panels.</summary>
	static void BuildLoadingScene()
	{
		var root = new GameObject("GameManager");
		root.SetActive(false);
		var sceneController = root.AddComponent<SceneController>();
		var blocker = new GameObject("LoadingBlocker", typeof(RectTransform), typeof(CanvasGroup));
		blocker.transform.SetParent(root.transform, false);
		blocker.GetComponent<CanvasGroup>().alpha = 1f;
		var left = new GameObject("PanelLeft", typeof(RectTransform), typeof(Image));
		var right = new GameObject("PanelRight", typeof(RectTransform), typeof(Image));
		left.transform.SetParent(blocker.transform, false);
		right.transform.SetParent(blocker.transform, false);
		Set(sceneController, "m_loadingBlockerCanvasGroup", blocker.GetComponent<CanvasGroup>());
		Set(sceneController, "m_container", blocker);
		Set(sceneController, "m_imagesLeft", new[] { left.GetComponent<Image>() });
		Set(sceneController, "m_imagesRight", new[] { right.GetComponent<Image>() });
		Set(sceneController, "m_moveTweenSetup", new SceneController.MoveTweenSetup());

		// scene objects that the managers' Init finds (inactive until then) with their references
		var sounds = new GameObject("SoundsManager");
		sounds.SetActive(false);
		var music = new GameObject("MusicPlayer", typeof(AudioSource));
		music.transform.SetParent(sounds.transform, false);
		Set(sounds.AddComponent<SoundsManager>(), "musicPlayer", music.GetComponent<AudioSource>());
		var updatePopup = new GameObject("UpdateAppPopupDialog", typeof(RectTransform));
		updatePopup.SetActive(false);
		var confirm = new GameObject("ConfirmButton", typeof(RectTransform), typeof(Image), typeof(Button));
		confirm.transform.SetParent(updatePopup.transform, false);
		Set(updatePopup.AddComponent<UpdateAppPopupDialog>(), "confirmButton", confirm.GetComponent<Button>());

		var gameManager = root.AddComponent<GameManager>();
		Set(gameManager, "sceneController", sceneController);
		Set(gameManager, "m_isAutoInit", true);
		root.SetActive(true);

		// the player's manager sits in the Loading scene and moves itself under GameManager
		new GameObject("PlayerManager", typeof(PlayerManager));
	}

	static void Set(object target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null) { f.SetValue(target, value); return; }
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
