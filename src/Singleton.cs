/*
 * Base for MonoBehaviours that keep one static Instance per type. Init adopts an existing object
 * of type T found in a scene, or otherwise creates a GameObject with the component, then activates
 * it and can reparent it. Awake destroys later duplicates unless m_cancelSingletonBehavior is set,
 * and with m_isAutoInit it registers itself and runs Init. Destroy removes the object and clears
 * Instance.
 */
using UnityEngine;
using AlvaRen.Common.Protocol;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	[Header("Singleton")]
	[SerializeField]
	protected bool m_isAutoInit = false;
	[SerializeField]
	protected bool m_cancelSingletonBehavior = false;

	public static T Instance
	{
		get; private set;
	}

	public static void Init(Transform parent = null)
	{
		if (Singleton<T>.Instance == null)
		{
			var instances = Resources.FindObjectsOfTypeAll<T>();
			if (instances != null)
			{
				foreach (var candidate in instances)
				{
					// FindObjectsOfTypeAll also returns prefabs and assets; the valid-scene check
					// keeps only objects placed in a scene.
					if (candidate.gameObject.scene.IsValid())
					{
						Singleton<T>.Instance = candidate;
						break;
					}
				}
			}
		}

		if (Singleton<T>.Instance == null)
		{
			var go = GameObject.Instantiate(new GameObject(typeof(T).Name));
			Singleton<T>.Instance = go.AddComponent(typeof(T)) as T;
		}

		if (Singleton<T>.Instance != null)
		{
			Singleton<T>.Instance.gameObject.SetActive(true);
			Debug.Log("<color=#00ff00ff>" + typeof(T).Name + " initialized</color>", Singleton<T>.Instance.gameObject);

			if (parent != null)
			{
				// Passing false keeps the local transform values rather than preserving the world
				// position.
				Singleton<T>.Instance.gameObject.transform.SetParent(parent, false);
			}
		}
	}

	public static void Destroy()
	{
		if (Singleton<T>.Instance != null)
		{
			if (Singleton<T>.Instance.gameObject != null)
			{
				Destroy(Singleton<T>.Instance.gameObject);
			}
		}

		// Instance is cleared even when there was no object to destroy, so the next Init searches
		// or creates again.
		Singleton<T>.Instance = null;
	}

	void Awake()
	{
		var hasInstance = Singleton<T>.Instance != null;

		// If there's an instance and it's not me...
		if (!m_cancelSingletonBehavior && hasInstance && Singleton<T>.Instance != this)
		{
			// destroy myself
			GameObject.Destroy(gameObject);
		}
		else
		{
			if (m_isAutoInit && !hasInstance)
			{
				m_cancelSingletonBehavior = false;
				// Setting Instance first makes Init skip its search and creation, so it only
				// activates, logs and leaves the parent unchanged.
				Singleton<T>.Instance = this as T;
				Singleton<T>.Init();
			}

			OnAwake();
		}
	}

	protected virtual void OnAwake()
	{
	}
}
