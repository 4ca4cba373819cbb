// Stand-in for UnityEngine (engine, not rebuilt): Input. Nothing is pressed unless a test or the start
// presses a key, a mouse button or touches the screen through the Simulate* calls; a key pressed between
// two frames reads as "down" during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> s_downFrame = new Dictionary<KeyCode, int>();
		static readonly Dictionary<KeyCode, int> s_upFrame = new Dictionary<KeyCode, int>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static Touch[] s_touches = new Touch[0];

		public static Vector3 mousePosition { get; private set; }
		public static bool multiTouchEnabled { get; set; } = true;

		/// <summary>Presses (down = true) or releases a key (stand-in only).</summary>
		public static void SimulateKey(KeyCode key, bool down)
		{
			if (down) { if (s_held.Add(key)) s_downFrame[key] = Time.frameCount + 1; }
			else if (s_held.Remove(key)) s_upFrame[key] = Time.frameCount + 1;
		}
		/// <summary>Presses or releases a mouse button at a screen position (stand-in only).</summary>
		public static void SimulateMouse(int button, bool down, Vector3 position)
		{
			mousePosition = position;
			SimulateKey(KeyCode.Mouse0 + button, down);
		}
		/// <summary>Sets the touches the screen reports from now on (stand-in only).</summary>
		public static void SimulateTouch(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }

		internal static void ResetInput()
		{
			s_held.Clear(); s_downFrame.Clear(); s_upFrame.Clear(); s_axes.Clear();
			s_touches = new Touch[0]; mousePosition = Vector3.zero;
		}

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_downFrame.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return s_upFrame.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool GetKey(string name) { return GetKey(ToKey(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(ToKey(name)); }
		// Unity's key names: "left", "right", "up" and "down" are the arrow keys
		static KeyCode ToKey(string name) { return System.Enum.TryParse(name is "left" or "right" or "up" or "down" ? name + "arrow" : name, true, out KeyCode k) ? k : KeyCode.None; }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static float GetAxis(string axisName) { return s_axes.TryGetValue(axisName, out float v) ? v : 0f; }

		public static bool anyKey { get { return s_held.Count > 0; } }
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_touches[index]; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Equals = 61, Question = 63, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}
}
