// Stand-in for UnityEngine (engine, not rebuilt): GameObject, its components, activation, tags and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal Scene m_scene;
		internal bool m_isAsset;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components) : this(name, components, true) { }

		internal GameObject(string name, Type[] components, bool register)
		{
			this.name = name;
			m_scene = SceneManager.GetActiveScene();
			bool rect = components.Contains(typeof(RectTransform));
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.Attach(this);
			m_components.Add(m_transform);
			EngineLoop.Register(this);
			foreach (var t in components)
				if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here; Unity reports an error for a tag that is not
		/// defined in the Tag Manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is accepted here; Unity only allows layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return m_activeSelf; } }
		public Scene scene { get { return m_scene; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.parent)
					if (!t.gameObject.m_activeSelf || t.gameObject.m_isAsset) return false;
				return !m_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed) return;
			bool parentActive = m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy;
			if (!value && parentActive) EngineLoop.Deactivate(this);
			m_activeSelf = value;
			if (value && parentActive) EngineLoop.Activate(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform)) ReplaceTransform(new RectTransform());
				return m_transform;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			if (componentType.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 && GetComponent(componentType) != null)
				return null;
			var c = AttachNew(componentType);
			if (activeInHierarchy) EngineLoop.ActivateComponent(c);
			return c;
		}

		internal Component AttachNew(Type componentType)
		{
			if (componentType.IsAbstract) throw new ArgumentException("Cannot add an abstract component: " + componentType);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			m_components.Add(c);
			EngineLoop.Register(c);
			return c;
		}

		void ReplaceTransform(Transform t)
		{
			var old = m_transform;
			t.Attach(this);
			t.CopyLocalFrom(old);
			t.TakeHierarchyFrom(old);
			m_components[m_components.IndexOf(old)] = t;
			m_transform = t;
			old.m_destroyed = true;
		}

		internal void RemoveComponent(Component c) { m_components.Remove(c); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return ComponentsInChildren(type, includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)ComponentsInParent(typeof(T), includeInactive).FirstOrDefault(); }
		public Component GetComponentInParent(Type type) { return ComponentsInParent(type, false).FirstOrDefault(); }

		IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (var c in GetComponents(type)) yield return c;
			foreach (Transform child in m_transform)
				foreach (var c in child.gameObject.ComponentsInChildren(type, includeInactive)) yield return c;
		}

		IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
		{
			for (Transform t = m_transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.GetComponents(type)) yield return c;
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in m_components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_destroyed)
					received |= EngineLoop.Send(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		/// <summary>
		/// options is only passed down to the children, and each object's own SendMessage call uses
		/// DontRequireReceiver, so no missing-receiver error is ever logged here; Unity logs one
		/// under RequireReceiver when nothing in the hierarchy receives the message.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeInHierarchy) return;
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_transform.Children()) child.gameObject.BroadcastMessage(methodName, parameter, options);
		}

		// ---- find ----
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var root in EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
				{
					var t = root.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that is not defined simply matches nothing here; Unity throws a UnityException for
		/// it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineLoop.AllGameObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

		internal override void OnDestroyInternal()
		{
			base.OnDestroyInternal();
		}
	}
}
