using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Tests.Support
{
	/// <summary>
	/// Runs the game as the start program does: the engine pointed at a data folder of the test's own
	/// and at the web folder, the Loading scene built, then frames on the simulated clock. Disposing it
	/// clears the engine's world.
	/// </summary>
	public sealed class GameRun : IDisposable
	{
		public readonly string DataFolder;
		public readonly List<string> Exceptions = new List<string>();
		public readonly List<string> Errors = new List<string>();

		GameRun(string dataFolder)
		{
			EngineLoop.Reset();
			NewProcess();
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			Program.Setup(DataFolder, Path.Combine(AppContext.BaseDirectory, "web"));
			Application.logMessageReceived += _OnLog;
		}

		void _OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stackTrace);
			else if (type == LogType.Error) Errors.Add(condition);
		}

		/// <summary>The game's static fields as a new process has them, read before any test runs.</summary>
		static readonly Dictionary<FieldInfo, object> s_initialStatics = new Dictionary<FieldInfo, object>();
		/// <summary>The static collections that a new process starts empty.</summary>
		static readonly HashSet<FieldInfo> s_initiallyEmpty = new HashSet<FieldInfo>();

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void ReadInitialStatics()
		{
			foreach (var f in GameStatics())
			{
				s_initialStatics[f] = f.GetValue(null);
				if (s_initialStatics[f] is System.Collections.ICollection c && c.Count == 0) s_initiallyEmpty.Add(f);
			}
		}

		static IEnumerable<FieldInfo> GameStatics()
		{
			const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var types = new HashSet<Type>(typeof(GameManager).Assembly.GetTypes());
			// a generic class keeps its statics in each closed form: those the game's classes derive from
			foreach (var type in types.ToList())
				for (Type b = type.BaseType; b != null; b = b.BaseType)
					if (b.IsConstructedGenericType && !b.ContainsGenericParameters) types.Add(b);
			foreach (var type in types)
			{
				Type outer = type;
				while (outer.DeclaringType != null) outer = outer.DeclaringType;
				// the Photon stand-in is compiled with the game and clears itself on EngineLoop.Reset
				if (type.ContainsGenericParameters || outer.Name.StartsWith("Photon") || outer.Name == "NetworkingPeer") continue;
				foreach (var f in type.GetFields(statics))
					if (!f.IsLiteral) yield return f;
			}
		}

		/// <summary>Gives the game's static fields back the values a new process starts with (earlier runs in
		/// this test process left theirs: caches, listeners, counters); collections that started empty are emptied.</summary>
		static void NewProcess()
		{
			foreach (var pair in s_initialStatics)
			{
				object now = pair.Key.GetValue(null), initial = pair.Value;
				bool wasEmpty = s_initiallyEmpty.Contains(pair.Key);
				if (initial is System.Collections.IDictionary d && wasEmpty && now == initial) d.Clear();
				else if (initial is System.Collections.IList l && !l.IsFixedSize && wasEmpty && now == initial) l.Clear();
				else if (!pair.Key.IsInitOnly) pair.Key.SetValue(null, initial);
			}
		}

		/// <summary>Starts the game from its first scene (a new data folder unless one is given).</summary>
		public static GameRun Start(string dataFolder = null)
		{
			var run = new GameRun(dataFolder);
			EngineLoop.LoadFirstScene(Scenes.Loading);
			return run;
		}

		/// <summary>Starts the game and plays until the lobby counts as loaded with a signed-in player:
		/// on a first run the player taps "guest" on the login menu.</summary>
		public static GameRun ToLobby(string dataFolder = null)
		{
			var run = Start(dataFolder);
			bool ok = EngineLoop.RunUntil(() =>
			{
				if (Scenes.GuestButtonShown && !GameSparks.Core.GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			}, 60f);
			if (!ok) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			return run;
		}

		public bool Until(Func<bool> condition, float maxSeconds = 20f) { return EngineLoop.RunUntil(condition, maxSeconds); }
		public void Run(float seconds) { EngineLoop.Run(seconds); }

		public void Dispose()
		{
			Application.logMessageReceived -= _OnLog;
			EngineLoop.Reset();
		}
	}
}
