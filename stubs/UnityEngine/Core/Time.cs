// Stand-in for UnityEngine (engine, not rebuilt): Time on a simulated fixed-step clock, so runs are deterministic.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_levelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// This follows the simulated clock and does not move within a frame; in Unity it reads
		/// real elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
		public static bool inFixedTimeStep { get; internal set; }

		internal static void Advance(float frameTime)
		{
			frameCount++;
			unscaledDeltaTime = frameTime;
			unscaledTime += frameTime;
			deltaTime = frameTime * timeScale;
			time += deltaTime;
		}

		internal static void ResetClock()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = s_levelLoadTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
