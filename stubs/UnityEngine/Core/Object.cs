// Stand-in for UnityEngine (engine, not rebuilt): the base of every engine object, its lifetime
// (destroyed objects compare equal to null), Instantiate (clones a hierarchy with its serialized
// fields) and the Find* queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextId;
		/// <summary>
		/// IDs here count up from 1 for every object, assets included; Unity gives objects created
		/// at runtime negative instance IDs.
		/// </summary>
		readonly int m_id = System.Threading.Interlocked.Increment(ref s_nextId);
		internal bool m_destroyed;
		string m_name = string.Empty;

		public virtual string name { get { return m_name; } set { m_name = value ?? string.Empty; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return m_id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- lifetime ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.ScheduleDestroy(obj, Time.time + Mathf.Max(0f, t));
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here and assets are destroyed like any object; Unity
		/// refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsNull(obj)) EngineLoop.DestroyNow(obj);
		}
		internal virtual void OnDestroyInternal() { m_destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.m_scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
		}

		// ---- queries ----
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return EngineLoop.FindAll(type, false); }

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, true, position, rotation); }

		static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				// An object that is neither a GameObject nor a Component comes back as a shallow
				// copy of every field, serialized or not; Unity's copy carries only its serialized
				// data.
				var copy = (Object)original.MemberwiseCloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(sourceGo, map);
			clone.name = sourceGo.name + "(Clone)";
			clone.m_isAsset = false;
			foreach (var pair in map)
				if (pair.Key is Component src && !(src is Transform))
					FieldCopier.CopyFields(src, (Component)pair.Value, map);
			if (parent != null) clone.transform.SetParent(parent, worldSpace);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			if (clone.activeInHierarchy) EngineLoop.Activate(clone);
			return map[original];
		}

		object MemberwiseCloneObject()
		{
			var copy = MemberwiseClone();
			typeof(Object).GetField("m_id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, System.Threading.Interlocked.Increment(ref s_nextId));
			return copy;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes, false);
			go.m_activeSelf = src.m_activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyLocalFrom(src.transform);
			foreach (var c in src.m_components)
			{
				if (c is Transform) continue;
				var cc = go.AttachNew(c.GetType());
				if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
				map[c] = cc;
			}
			foreach (Transform child in src.transform)
			{
				var childClone = CloneTree(child.gameObject, map);
				childClone.transform.SetParentRaw(go.transform);
			}
			return go;
		}
	}

	/// <summary>Field copy with Unity's serialization rules, used by Instantiate and JsonUtility.</summary>
	internal static class FieldCopier
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static IEnumerable<FieldInfo> SerializedFields(Type t)
		{
			for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(Flags))
					if (IsSerialized(f)) yield return f;
		}

		public static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType);
		}

		public static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsArray) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			// Nested collections such as List<List<int>> or an array of lists pass this check;
			// Unity does not serialize nested collections.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
			return t.IsValueType && t.Namespace == "UnityEngine" || t.IsSerializable || typeof(Events.UnityEventBase).IsAssignableFrom(t);
		}

		public static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map, depth + 1));
		}

		static object CloneValue(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			// A null field stays null in the copy; Unity's serializer fills a null field of a
			// serializable plain class with a new instance.
			if (v == null) return null;
			if (v is Object o) return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
			// The copy takes the value's runtime type, so a derived instance stays derived; Unity
			// serializes a plain class by the field's declared type, and a derived instance comes
			// back as the base type.
			Type vt = v.GetType();
			if (vt.IsPrimitive || vt.IsEnum || v is string) return v;
			if (depth > 10) return null;
			if (v is Array arr)
			{
				var copy = Array.CreateInstance(vt.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), vt.GetElementType(), map, depth + 1), i);
				return copy;
			}
			if (v is IList list && vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(vt);
				foreach (var item in list) copy.Add(CloneValue(item, vt.GetGenericArguments()[0], map, depth + 1));
				return copy;
			}
			// A UnityEvent field comes out as a new empty event here; Unity's copy keeps the
			// event's persistent listeners.
			if (v is Events.UnityEventBase) return Activator.CreateInstance(vt);
			if (!IsSerializableType(vt)) return vt.IsValueType ? v : null;
			object dst = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
			if (vt.IsValueType && vt.Namespace == "UnityEngine") return v;
			CopyFields(v, dst, map, depth);
			return dst;
		}
	}
}
