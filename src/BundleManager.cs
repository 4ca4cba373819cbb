/*
 * Loads prefabs, textures and scenes from remote asset bundles once a server URL is set. Setup
 * with a string stores a new URL and starts a coroutine. That coroutine first compares the
 * URL-derived version with the one saved in PlayerPrefs, clearing Unity's bundle cache and the
 * prefab cache when they differ, and then loads the manifest through AssetBundleManager.
 * IsInitialized reports whether that manifest load ended without error, and every public loader
 * checks it before starting work. Results reach callers only through callbacks, with null sent on
 * failure only when the caller asks for it.
 */
using AssetBundles;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BundleManager : Singleton<BundleManager>
{
	[SerializeField]
	private bool useRemoteInEditor;

	public bool IsInitialized { get; private set; }

	private string remoteServerUrl;
	private const string LAST_DOWNLOADED_VERSION_PREF_NAME = "LastDownloadedBundleVersion";

	/// <summary>
	/// The URL's hash (the same in every run, never negative) serves as the bundle version, so any
	/// URL change counts as a new version; -1 means no URL has been set.
	/// </summary>
	private int GetCurrentVersion
	{
		get
		{
			return remoteServerUrl == null ? -1 : (int)(HashCode.GetInt64HashCode(remoteServerUrl) & int.MaxValue);
		}
	}

	private bool IsLastVersion
	{
		get
		{
			int currentVersion = GetCurrentVersion;
			if (currentVersion < 0)
			{
				return false;
			}

			// A missing key reads as 0, so on a first run any non-zero version differs and
			// triggers a cache clear.
			int lastDownloadedVersion = PlayerPrefs.GetInt(LAST_DOWNLOADED_VERSION_PREF_NAME, 0);
			return lastDownloadedVersion == currentVersion;
		}
	}

	Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();

	

	private void CheckCurrentVersion()
	{
		// This runs before the manifest load in _Start, so bundles cached under an older URL are
		// dropped before anything new is fetched.
		if (!IsLastVersion)
		{
			// Reset cached data
			prefabCache.Clear();
			Caching.ClearCache();
			Debug.LogWarning("Asset bundle cache cleaned");


			// With no URL the cache is cleared but nothing is stored.
			int currentVersion = GetCurrentVersion;
			if (currentVersion < 0)
			{
				return;
			}
			// Update last version
			PlayerPrefs.SetInt(LAST_DOWNLOADED_VERSION_PREF_NAME, GetCurrentVersion);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Only stores one of two fixed URLs and starts no initialization. A later Setup(string) with
	/// that same URL is then ignored because the URL has not changed.
	/// </summary>
	public void Setup(bool isProd)
	{
		remoteServerUrl = isProd ? "https://static.example/game/last/AssetBundles/" : "https://static-dev.example/game/last/AssetBundles/";
	}

	/// <summary>
	/// A null or empty URL is ignored, and so is a repeat of the current URL, so calling again with
	/// the same value does not reload the manifest. Any other value replaces the URL and reruns the
	/// version check and initialization.
	/// </summary>
	public void Setup(string newUrl)
	{
		if (newUrl != remoteServerUrl)
		{
			if (string.IsNullOrEmpty(newUrl))
			{
				return;	
			}
			remoteServerUrl = newUrl;
			StartCoroutine(_Start());
		}
	}

	private IEnumerator _Start()
	{
		CheckCurrentVersion();
		yield return StartCoroutine(Initialize());
	}

	/// <summary>
	/// Points AssetBundleManager at the current URL and runs its manifest operation as a nested
	/// coroutine. The WaitUntil then holds until IsDone is true, so the error state is read only
	/// after completion.
	/// </summary>
	protected IEnumerator Initialize()
	{
		AssetBundleManager.SetSourceAssetBundleURL(remoteServerUrl);
		AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
		yield return StartCoroutine(request);

		yield return new WaitUntil(() => request.IsDone());

		// A previous true is not cleared when a new URL starts loading, so it stays until this
		// line runs again.
		IsInitialized = !request.HasError();
	}

	/// <summary>
	/// Yields the nested iterator, so the load runs inside the caller's coroutine and the caller
	/// can wait for the callback. When not initialized it returns at once, sending null only if
	/// shouldCallbackIfFailed is set.
	/// </summary>
	public IEnumerator LoadGameObjectAsync(string assetBundleName, string assetName, Action<GameObject> callback = null, bool shouldCallbackIfFailed = false)
	{
		if (IsInitialized)
		{
			yield return InstantiateGameObjectAsync(assetBundleName, assetName, callback, shouldCallbackIfFailed);
		}
		else
		{
			Debug.LogWarning("Cant load the gameObject " + assetName + ", the manager isn't initialized");
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
		}
	}

	/// <summary>
	/// The load runs as a coroutine on this manager, and the result comes back only through the
	/// callback.
	/// </summary>
	public void LoadGameObject(string assetBundleName, string assetName, Action<GameObject> callback = null, bool shouldCallbackIfFailed = false)
	{
		if (!IsInitialized)
		{
			Debug.LogWarningFormat("Cant load the gameObject {0}, the manager isn't initialized", assetName);
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
			return;
		}

		StartCoroutine(InstantiateGameObjectAsync(assetBundleName, assetName, callback, shouldCallbackIfFailed));
		
	}

	public void LoadTexture2D(string assetBundleName, string assetName, Action<Texture2D> callback = null, bool shouldCallbackIfFailed = false)
	{
		if (!IsInitialized)
		{
			Debug.LogWarningFormat("Cant load the sprite {0}, the manager isn't initialized", assetName);
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
			return;
		}

		StartCoroutine(InstantiateTexture2DAsync(assetBundleName, assetName, callback, shouldCallbackIfFailed));

	}

	/// <summary>
	/// When not initialized only a warning is logged, and the callback is not called.
	/// </summary>
	public void LoadScene(string sceneAssetBundle, string levelName, bool isAdditive, Action callback = null)
	{
		if (IsInitialized)
		{
			StartCoroutine(InitializeLevelAsync(sceneAssetBundle, levelName, isAdditive, callback));
		}
		else
		{
			Debug.LogWarning("Cant load the scene " + levelName + ", the manager isn't initialized");
		}
	}

	/// <summary>
	/// The callback receives the loaded prefab asset itself; nothing is instantiated here. A null
	/// request or null asset logs an error and sends null only when shouldCallbackIfFailed is true.
	/// </summary>
	private IEnumerator InstantiateGameObjectAsync(string assetBundleName, string assetName, Action<GameObject> callback = null, bool shouldCallbackIfFailed = false)
	{
		float startTime = Time.realtimeSinceStartup;
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
		if (request == null)
		{
			Debug.LogErrorFormat("Failed AssetBundleLoadAssetOperation on {0} from the AssetBundle {1}", assetName, assetBundleName);
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
			yield break;
		}

		yield return StartCoroutine(request);

		GameObject prefab = request.GetAsset<GameObject>();
		if (prefab != null)
		{
			if (callback != null)
			{
				callback(prefab);
			}
		}
		else
		{
			Debug.LogError("Failed to GetAsset from request");
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
		}
		float elapsedTime = Time.realtimeSinceStartup - startTime;
		// The elapsed time includes waiting for the bundle download, and the message says "was
		// not" when the asset came back null.
		Debug.Log(assetName + (prefab == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");
	}

	/// <summary>
	/// Same flow as the GameObject loader with Texture2D as the requested type, but with no timing
	/// log.
	/// </summary>
	private IEnumerator InstantiateTexture2DAsync(string assetBundleName, string assetName, Action<Texture2D> callback = null, bool shouldCallbackIfFailed = false)
	{
		float startTime = Time.realtimeSinceStartup;
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(Texture2D));
		if (request == null)
		{
			Debug.LogErrorFormat("Failed AssetBundleLoadAssetOperation on {0} from the AssetBundle {1}", assetName, assetBundleName);
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
			yield break;
		}

		yield return StartCoroutine(request);

		Texture2D tex = request.GetAsset<Texture2D>();
		if (tex != null)
		{
			if (callback != null)
			{
				callback(tex);
			}
		}
		else
		{
			Debug.LogError("Failed to GetAsset from request");
			if (shouldCallbackIfFailed && callback != null)
			{
				callback(null);
			}
		}
	}

	/// <summary>
	/// A null request ends the coroutine silently, so the callback runs only after a load operation
	/// finishes.
	/// </summary>
	private IEnumerator InitializeLevelAsync(string sceneAssetBundle, string levelName, bool isAdditive, Action callback = null)
	{
		float startTime = Time.realtimeSinceStartup;
		AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
		if (request == null)
		{
			yield break;
		}

		yield return StartCoroutine(request);

		float elapsedTime = Time.realtimeSinceStartup - startTime;
		Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");
		if (callback != null)
		{
			callback();
		}
	}

}
