// Stand-in for UnityEngine.SceneManagement (engine, not rebuilt). Scenes are not written: loading a scene
// unloads the objects not kept by DontDestroyOnLoad, makes the named scene active, builds what
// EngineSettings.SceneBuilders holds for it and raises sceneLoaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int m_handle;
		internal string m_name;
		internal bool m_loaded;

		public int handle { get { return m_handle; } }
		public string name { get { return m_name; } }
		public bool isLoaded { get { return m_loaded; } }
		public bool IsValid() { return m_handle != 0; }
		public GameObject[] GetRootGameObjects() { return EngineLoop.Roots(this); }
		public override bool Equals(object other) { return other is Scene s && s.m_handle == m_handle; }
		public override int GetHashCode() { return m_handle; }
	}

	public static class SceneManager
	{
		static int s_nextHandle = 1;
		static Scene s_active;
		static readonly List<Scene> s_loaded = new List<Scene>();
		internal static readonly Scene DontDestroyOnLoadScene = new Scene { m_handle = -1, m_name = "DontDestroyOnLoad", m_loaded = true };

		/// <summary>Scene names in build order (stand-in setting), for the int overloads and buildIndex.</summary>
		public static readonly List<string> BuildScenes = new List<string>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static Scene GetActiveScene()
		{
			if (s_active.m_handle == 0) s_active = Create("", LoadSceneMode.Single);
			return s_active;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineLoop.RequestSceneLoad(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineLoop.RequestSceneLoad(sceneName, mode); }

		internal static Scene Create(string name, LoadSceneMode mode)
		{
			var scene = new Scene { m_handle = s_nextHandle++, m_name = name, m_loaded = true };
			if (mode == LoadSceneMode.Single)
			{
				foreach (var old in s_loaded.ToArray()) { s_loaded.Remove(old); if (old.m_handle != 0) sceneUnloaded?.Invoke(old); }
				var previous = s_active;
				s_active = scene;
				s_loaded.Add(scene);
				if (previous.m_handle != 0) activeSceneChanged?.Invoke(previous, scene);
			}
			else s_loaded.Add(scene);
			return scene;
		}

		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }

		internal static void ResetScenes() { s_loaded.Clear(); s_active = default(Scene); }
	}
}
