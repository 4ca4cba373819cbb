// Stand-in for UnityEngine (engine, not rebuilt): Application, the device facts (SystemInfo, Screen,
// Handheld, Cursor, Caching, GUIUtility) as plain values, and the Android Java bridge (no Java here).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = Hugarian
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }
	public enum CursorMode { Auto, ForceSoftware }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		internal static void RaiseLog(string condition, string trace, LogType type)
		{
			logMessageReceived?.Invoke(condition, trace, type);
			logMessageReceivedThreaded?.Invoke(condition, trace, type);
		}

		/// <summary>Settable here (stand-in): the values a device would report.</summary>
		public static string version { get; set; } = "1.0.0";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// Always false, whatever platform is set to. Unity reports true when the code runs inside
		/// the Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath { get { return EngineSettings.DataPath; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		/// <summary>
		/// Only logs the address. Unity hands it to the system so that a browser or another app
		/// opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { EngineLoop.Quit(); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "Stand-in Device";
		public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
		/// <summary>Stable per install: kept in the data folder.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(EngineSettings.DataPath, "device-id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class Screen
	{
		// a new run of the app (EngineLoop.Reset) starts at the display's own resolution again
		static Screen() { EngineLoop.OnReset += () => { width = 1920; height = 1080; }; }
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi { get; set; } = 326f;
		public static bool fullScreen { get; set; } = true;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
	}

	public static class Handheld
	{
		/// <summary>
		/// Does nothing. Unity vibrates the device on handheld platforms.
		/// </summary>
		public static void Vibrate() { }
	}

	public static class Cursor
	{
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public static class Caching
	{
		/// <summary>
		/// Reports true without clearing anything. Unity deletes the cached files.
		/// </summary>
		public static bool ClearCache() { return true; }
	}

	public class GUIUtility
	{
		/// <summary>
		/// A plain string kept in memory. Unity reads and writes the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}

	/// <summary>The Android Java bridge: there is no Java here, so calls do nothing and return defaults.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
