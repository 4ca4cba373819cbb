// Stand-in for UnityEngine (engine, not rebuilt): the player loop. It keeps the live objects, sends the
// script messages by name (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy),
// runs coroutines and Invoke timers, destroys objects at the end of the frame and loads scenes.
// The start program and the tests drive it with Step/Run on a simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>Settings that point the engine at this machine.</summary>
	public static class EngineSettings
	{
		static string s_dataPath;

		/// <summary>Folder behind Application.persistentDataPath (a new temporary folder by default).</summary>
		public static string DataPath
		{
			get
			{
				if (s_dataPath == null)
				{
					s_dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					// A fresh folder is made for each process, so saved files do not outlast the
					// run; Unity's persistentDataPath stays the same from one launch to the next.
					if (string.IsNullOrEmpty(s_dataPath)) s_dataPath = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
				}
				Directory.CreateDirectory(s_dataPath);
				return s_dataPath;
			}
			set { s_dataPath = value; }
		}

		/// <summary>Folder of plain files served for the product's web hosts (WebRoot/&lt;host&gt;/&lt;path&gt;).</summary>
		public static string WebRoot { get; set; } = Environment.GetEnvironmentVariable("GAME_WEB_ROOT");

		/// <summary>Simulated seconds per frame.</summary>
		public static float FrameTime { get; set; } = 1f / 30f;

		/// <summary>What a scene holds, built when it loads (scenes themselves are not written).</summary>
		public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
	}

	public static class EngineLoop
	{
		/// <summary>Raised once a frame, after Update: stand-ins of SDKs and servers pump their queues here.</summary>
		public static event Action OnFrame;
		/// <summary>Raised by Reset: stand-ins clear their static state.</summary>
		public static event Action OnReset;

		public static int Frame { get { return Time.frameCount; } }
		public static bool QuitRequested { get; private set; }

		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<Object> s_objects = new List<Object>();
		static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

		class InvokeEntry { public MonoBehaviour Target; public string Method; public float Time; public float Rate; }

		/// <summary>A prefab asset: a GameObject outside every scene (it gets no messages) that Instantiate clones.</summary>
		public static GameObject NewPrefab(string name, params Type[] components)
		{
			var go = new GameObject(name);
			go.m_isAsset = true;
			go.m_scene = default(Scene);
			foreach (var t in components) go.AddComponent(t);
			return go;
		}

		// ---- registry ----
		internal static void Register(Object o)
		{
			if (o is GameObject go) s_gameObjects.Add(go);
			else s_objects.Add(o);
			if (o is Behaviour b) s_behaviours.Add(b);
		}

		internal static IEnumerable<GameObject> AllGameObjects() { return s_gameObjects.Where(g => !g.m_destroyed).ToArray(); }

		internal static Object[] FindAll(Type type, bool includeInactive)
		{
			IEnumerable<Object> all = type.IsAssignableFrom(typeof(GameObject)) ? s_gameObjects.Cast<Object>().Concat(s_objects) : s_objects;
			// When includeInactive is true, the objects of NewPrefab assets pass as well, since
			// only IsActive screens them out; Unity's FindObjectsOfType does not return prefab
			// assets.
			var found = all.Where(o => !o.m_destroyed && type.IsInstanceOfType(o) && (includeInactive || IsActive(o))).ToList();
			var arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		static bool IsActive(Object o)
		{
			if (o is GameObject go) return go.activeInHierarchy;
			if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy;
			return true;
		}

		/// <summary>The root objects of a scene.</summary>
		internal static GameObject[] Roots(Scene scene) { return AllGameObjects().Where(g => g.transform.parent == null && g.m_scene.handle == scene.handle).ToArray(); }

		// ---- messages ----
		internal static MethodInfo FindMethod(Type t, string name, int paramCount)
		{
			var key = (t, name, paramCount);
			if (s_methods.TryGetValue(key, out var m)) return m;
			for (Type cur = t; cur != null && m == null; cur = cur.BaseType)
				m = cur.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount && !x.IsGenericMethodDefinition);
			return s_methods[key] = m;
		}

		/// <summary>Calls a method by name on one object, as SendMessage does; true when it has one.</summary>
		public static bool Send(Object target, string method, object arg)
		{
			MethodInfo m = arg != null ? FindMethod(target.GetType(), method, 1) ?? FindMethod(target.GetType(), method, 0)
				: FindMethod(target.GetType(), method, 0) ?? FindMethod(target.GetType(), method, 1);
			if (m == null) return false;
			object result = Call(target, m, m.GetParameters().Length == 0 ? null : new[] { arg ?? DefaultOf(m.GetParameters()[0].ParameterType) });
			if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine, null);
			return true;
		}

		/// <summary>Sends a message by name to every active MonoBehaviour (as the engine and SDKs do with their callbacks).</summary>
		public static void SendToAll(string method, object arg = null)
		{
			foreach (var b in s_behaviours.ToArray())
				if (b is MonoBehaviour && !b.m_destroyed && b.m_enabledState) Send(b, method, arg);
		}

		/// <summary>Runs an engine callback; an exception is logged, as the engine does, and the loop goes on.</summary>
		static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
		}

		static void CallAll(string method, Func<Behaviour, bool> when)
		{
			foreach (var b in s_behaviours.ToArray())
			{
				if (b.m_destroyed || !when(b)) continue;
				var m = FindMethod(b.GetType(), method, 0);
				if (m != null) Call(b, m, null);
			}
		}

		// ---- activation ----
		internal static void ActivateComponent(Component c)
		{
			if (c.m_destroyed) return;
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Send(c, "Awake", null);
			}
			if (c.m_destroyed || !c.gameObject.activeInHierarchy) return;
			if (!(c is Behaviour b)) c.m_enabledState = true;
			else if (b.m_enabled && !b.m_enabledState)
			{
				b.m_enabledState = true;
				Send(b, "OnEnable", null);
			}
		}

		internal static void Activate(GameObject go)
		{
			var list = new List<Component>();
			CollectActive(go, list);
			foreach (var c in list)
				if (!c.m_destroyed && c.gameObject.activeInHierarchy) ActivateComponent(c);
		}

		static void CollectActive(GameObject go, List<Component> list)
		{
			if (!go.m_activeSelf) return;
			list.AddRange(go.m_components);
			foreach (var child in go.transform.Children()) CollectActive(child.gameObject, list);
		}

		static void CollectAll(GameObject go, List<Component> list)
		{
			list.AddRange(go.m_components);
			foreach (var child in go.transform.Children()) CollectAll(child.gameObject, list);
		}

		internal static void Deactivate(GameObject go)
		{
			var list = new List<Component>();
			CollectAll(go, list);
			foreach (var c in list)
			{
				if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
				if (!c.m_enabledState) continue;
				c.m_enabledState = false;
				if (c is Behaviour) Send(c, "OnDisable", null);
			}
		}

		internal static void Enable(Behaviour b) { b.m_enabledState = true; Send(b, "OnEnable", null); }
		internal static void Disable(Behaviour b)
		{
			if (!b.m_enabledState) return;
			b.m_enabledState = false;
			Send(b, "OnDisable", null);
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object o, float time) { s_destroyQueue.Add(new KeyValuePair<Object, float>(o, time)); }

		internal static void DestroyNow(Object o)
		{
			if (o.m_destroyed) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				var list = new List<Component>();
				CollectAll(go, list);
				foreach (var c in list)
					if (c.m_awoken && !c.m_destroyed) { c.m_awoken = false; Send(c, "OnDestroy", null); }
				foreach (var c in list) Forget(c);
				go.transform.SetParentRaw(null);
				MarkTree(go);
			}
			else if (o is Component c)
			{
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				if (c.m_enabledState) { c.m_enabledState = false; if (c is Behaviour) Send(c, "OnDisable", null); }
				if (c.m_awoken) { c.m_awoken = false; Send(c, "OnDestroy", null); }
				c.gameObject?.RemoveComponent(c);
				Forget(c);
			}
			else
			{
				if (o is ScriptableObject) { Send(o, "OnDisable", null); Send(o, "OnDestroy", null); }
				o.OnDestroyInternal();
				s_objects.Remove(o);
			}
		}

		static void MarkTree(GameObject go)
		{
			foreach (var child in go.transform.Children()) MarkTree(child.gameObject);
			go.OnDestroyInternal();
			go.transform.OnDestroyInternal();
			s_gameObjects.Remove(go);
		}

		static void Forget(Component c)
		{
			if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
			c.OnDestroyInternal();
			s_objects.Remove(c);
			if (c is Behaviour b) s_behaviours.Remove(b);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
			c.Stack.Push(routine);
			s_coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in s_coroutines.ToArray())
				if (c.Owner == (object)owner && which(c)) Finish(c);
		}

		static void Finish(Coroutine c) { c.Done = true; s_coroutines.Remove(c); }

		static void Advance(Coroutine c)
		{
			c.Phase = 0; c.ResumeFrame = 0; c.ResumeTime = 0f; c.WaitFor = null; c.WaitOp = null;
			while (!c.Done)
			{
				if (c.Stack.Count == 0) { Finish(c); return; }
				IEnumerator top = c.Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.Owner); Finish(c); return; }
				if (c.Done) return;
				if (!moved) { c.Stack.Pop(); continue; }
				object cur = top.Current;
				switch (cur)
				{
					case WaitForSeconds w: c.ResumeTime = Time.time + w.m_Seconds; c.ResumeFrame = Time.frameCount + 1; return;
					// No rendering is simulated, so a coroutine waiting for the end of the frame
					// resumes right after LateUpdate of the same frame, where Unity resumes it
					// after the frame is rendered.
					case WaitForEndOfFrame _: c.Phase = 1; c.ResumeFrame = Time.frameCount; return;
					case WaitForFixedUpdate _: c.Phase = 2; c.ResumeFrame = Time.frameCount + 1; return;
					case Coroutine other: if (!other.Done) { c.WaitFor = other; return; } continue;
					case AsyncOperation op: if (!op.isDone) { c.WaitOp = op; return; } continue;
					case IEnumerator nested: c.Stack.Push(nested); continue;
					default: c.ResumeFrame = Time.frameCount + 1; return;
				}
			}
		}

		static void RunCoroutines(int phase)
		{
			foreach (var c in s_coroutines.ToArray())
			{
				if (c.Done || c.Phase != phase) continue;
				if (c.Owner.m_destroyed || !c.Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (Time.frameCount < c.ResumeFrame || Time.time < c.ResumeTime) continue;
				if (c.WaitFor != null && !c.WaitFor.Done) continue;
				if (c.WaitOp != null && !c.WaitOp.isDone) continue;
				Advance(c);
			}
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour target, string method, float time, float rate)
		{
			s_invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.time + time, Rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour target, string method) { s_invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method)); }
		internal static bool IsInvoking(MonoBehaviour target, string method) { return s_invokes.Exists(i => i.Target == (object)target && i.Method == method); }

		static void RunInvokes()
		{
			foreach (var i in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(i) || Time.time < i.Time) continue;
				if (i.Target.m_destroyed) { s_invokes.Remove(i); continue; }
				if (i.Rate > 0f) i.Time += i.Rate; else s_invokes.Remove(i);
				var m = FindMethod(i.Target.GetType(), i.Method, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.Target.GetType().Name + "." + i.Method + " couldn't be called.");
				else Call(i.Target, m, null);
			}
		}

		// ---- scenes ----
		static string s_pendingScene;
		static LoadSceneMode s_pendingMode;
		static AsyncOperation s_pendingOp;

		internal static AsyncOperation RequestSceneLoad(string name, LoadSceneMode mode)
		{
			s_pendingScene = name; s_pendingMode = mode;
			return s_pendingOp = new AsyncOperation();
		}

		static void LoadPendingScene()
		{
			if (s_pendingScene == null) return;
			string name = s_pendingScene; var mode = s_pendingMode; var op = s_pendingOp;
			s_pendingScene = null; s_pendingOp = null;
			if (mode == LoadSceneMode.Single)
				foreach (var go in AllGameObjects().Where(g => g.transform.parent == null && !g.m_isAsset && g.m_scene.handle != SceneManager.DontDestroyOnLoadScene.handle).ToArray())
					DestroyNow(go);
			Scene scene = SceneManager.Create(name, mode);
			Time.s_levelLoadTime = Time.time;
			if (EngineSettings.SceneBuilders.TryGetValue(name, out var build)) build();
			Guard(() => SceneManager.RaiseLoaded(scene, mode));
			op.Complete();
		}

		/// <summary>Loads the first scene at once, as the player does at launch.</summary>
		public static void LoadFirstScene(string name)
		{
			RequestSceneLoad(name, LoadSceneMode.Single);
			LoadPendingScene();
		}

		// ---- the loop ----
		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			// Every frame moves the clock on by the fixed FrameTime, unlike Unity, where the
			// frame's time is measured on the real clock.
			Time.Advance(EngineSettings.FrameTime);
			// Fixed steps are not capped here: a FrameTime of 0.5 s with a fixedDeltaTime of 0.02
			// s runs 25 FixedUpdate passes in one frame, where Unity limits this catch-up through
			// Time.maximumDeltaTime.
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixedTimeStep = true;
				CallAll("FixedUpdate", b => b.m_started && b.m_enabledState);
				RunCoroutines(2);
				Time.inFixedTimeStep = false;
			}
			for (int pass = 0; pass < 10; pass++)
			{
				var pending = s_behaviours.Where(b => !b.m_destroyed && b.m_awoken && b.m_enabledState && !b.m_started).ToArray();
				if (pending.Length == 0) break;
				foreach (var b in pending)
				{
					if (b.m_destroyed || b.m_started || !b.m_enabledState) continue;
					b.m_started = true;
					var m = FindMethod(b.GetType(), "Start", 0);
					if (m == null) continue;
					object r = Call(b, m, null);
					if (r is IEnumerator routine && b is MonoBehaviour mb && !mb.m_destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, null);
				}
			}
			CallAll("Update", b => b.m_started && b.m_enabledState);
			RunInvokes();
			if (OnFrame != null)
				foreach (Action pump in OnFrame.GetInvocationList()) Guard(pump);
			RunCoroutines(0);
			CallAll("LateUpdate", b => b.m_started && b.m_enabledState);
			RunCoroutines(1);
			foreach (var d in s_destroyQueue.ToArray())
				if (d.Value <= Time.time) { s_destroyQueue.Remove(d); DestroyNow(d.Key); }
			LoadPendingScene();
		}

		/// <summary>Runs frames for the given simulated seconds, or until the application quits.</summary>
		public static void Run(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end - 1e-5f && !QuitRequested) Step();
		}

		/// <summary>Runs frames until the condition holds (true) or the simulated seconds pass (false).</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Time.time + maxSeconds;
			while (!condition())
			{
				if (Time.time >= end || QuitRequested) return false;
				Step();
			}
			return true;
		}

		internal static void Quit()
		{
			SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
			// Unlike Unity's Application.Quit, which ends the player, this only sets a flag that
			// Run and RunUntil stop on; Step still runs frames after it.
			QuitRequested = true;
		}

		/// <summary>Clears the world (for tests): every object is destroyed (with its messages), then the coroutines,
		/// timers, scenes, clock and input are reset.</summary>
		public static void Reset()
		{
			foreach (var o in s_gameObjects.Where(g => g.transform.parent == null && !g.m_destroyed).ToArray()) Guard(() => DestroyNow(o));
			foreach (var o in s_gameObjects.ToArray()) { o.OnDestroyInternal(); o.transform.OnDestroyInternal(); }
			foreach (var o in s_objects.ToArray()) o.OnDestroyInternal();
			s_gameObjects.Clear(); s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroyQueue.Clear();
			s_pendingScene = null; s_pendingOp = null;
			QuitRequested = false;
			Time.ResetClock();
			SceneManager.ResetScenes();
			PlayerPrefs.Reload();
			Input.ResetInput();
			OnReset?.Invoke();
		}
	}
}
