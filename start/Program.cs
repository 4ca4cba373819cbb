// The start: the part of the Unity player that this build needs. It points the engine at this machine
// (data folder, web folder), builds the first scene's objects as the engine would from the scene, then
// runs the engine loop for a bounded number of simulated seconds; the log goes to stdout. On a first
// run the player signs in as a guest from the login menu, as a player taps its guest button. Exceptions
// inside scripts are logged and counted, as the player does; only an unhandled one stops it.
// usage: dotnet run --project start -- [seconds] [data folder]
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
		string data = args.Length > 1 ? args[1]
			: Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "sailing-game-data");
		int exceptions = 0;
		Application.logMessageReceived += (condition, trace, type) => { if (type == LogType.Exception) exceptions++; };

		Setup(data, Environment.GetEnvironmentVariable("GAME_WEB_ROOT") ?? Path.Combine(AppContext.BaseDirectory, "web"));
		Console.WriteLine("Data folder: " + EngineSettings.DataPath);
		EngineLoop.LoadFirstScene(Scenes.Loading);

		bool guestPressed = false, lobbyLoaded = false;
		float end = Time.time + seconds;
		while (Time.time < end && !EngineLoop.QuitRequested)
		{
			EngineLoop.Step();
			lobbyLoaded |= Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			if (!guestPressed && Scenes.GuestButtonShown)
			{
				Console.WriteLine("The player taps \"guest\" on the login menu.");
				Scenes.PressGuestButton();
				guestPressed = true;
			}
		}
		Application.Quit();
		var player = Singleton<GameSparksManager>.Instance != null ? Singleton<GameSparksManager>.Instance.playerDetails : null;
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
			"Ran {0:0.#} s of game time ({1} frames); scene {2}; player {3}; lobby reached: {4}; {5} exception(s) logged.",
			Time.time, Time.frameCount, SceneManager.GetActiveScene().name, player != null ? player.DisplayName + " (" + player.UserId + ")" : "none",
			lobbyLoaded, exceptions));
		return 0;
	}

	/// <summary>Points the engine at this machine and registers the scenes' contents.</summary>
	public static void Setup(string dataFolder, string webFolder)
	{
		EngineSettings.DataPath = dataFolder;
		EngineSettings.WebRoot = webFolder;
		SceneManager.BuildScenes.Clear();
		SceneManager.BuildScenes.AddRange(new[] { Scenes.Loading, Scenes.Lobby, "Gameplay", "TutorialLoading", "BoatCustomer", "RaceEditor" });
		EngineSettings.SceneBuilders[Scenes.Loading] = Scenes.BuildLoading;
		EngineSettings.SceneBuilders[Scenes.Lobby] = Scenes.BuildLobby;
		EngineSettings.SceneBuilders["Gameplay"] = Scenes.BuildGameplay;
	}
}
