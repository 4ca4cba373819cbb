/*
 * Downloads images from URLs in coroutines, copies each into a mipmapped, clamped texture and
 * passes it to the callbacks registered for that URL. Load records the callback, then either
 * starts a download or queues the URL while the in-flight list is full. When a download ends, the
 * URL leaves the in-flight list, its callbacks run and are cleared, and a frame later the next
 * queued URL goes back through Load. A static flag can keep results in a capped dictionary so
 * repeat loads skip the download.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoatsLogoLoader : MonoBehaviour
{
	/// <summary>
	/// Cache entry; Texture is null when the download failed.
	/// </summary>
	public struct CachedTexture
	{
		public string Url;

		public Texture2D Texture;
	}

	/// <summary>
	/// Static, so it applies to every loader; failed, null results are cached too.
	/// </summary>
	public static bool ShouldUseRuntimeCache = false;

	public const int MaxNumCachedTextures = 100;

	public const int MaxConcurrentNumLoadingTextures = 1;

	private Dictionary<string, CachedTexture> m_cacheTexturesIndex = new Dictionary<string, CachedTexture>();

	private List<string> m_loadingTextures = new List<string>();

	private List<string> m_pushLoadingTextures = new List<string>();

	/// <summary>
	/// A delegate already listed for a URL is not added again, so repeated Load calls with it fire
	/// it once.
	/// </summary>
	private Dictionary<string, List<System.Action<Texture2D>>> m_loadingCallbacks = new Dictionary<string, List<System.Action<Texture2D>>>();

	private void OnDisable()
	{
		_Reset();
	}

	public void Load(string url, System.Action<Texture2D> callback = null)
	{
		if (callback != null)
		{
			List<System.Action<Texture2D>> value;
			if (!m_loadingCallbacks.TryGetValue(url, out value) || value == null)
			{
				m_loadingCallbacks[url] = new List<System.Action<Texture2D>>();
				m_loadingCallbacks[url].Add(callback);
			}
			else if (!value.Contains(callback))
			{
				m_loadingCallbacks[url].Add(callback);
			}
		}
		// A URL already downloading only needed its callback recorded above.
		if (m_loadingTextures.Contains(url))
		{
			return;
		}
		// With two or more in flight, the URL is queued once and started later from _CallCallback.
		if (m_loadingTextures.Count > 1)
		{
			if (!m_pushLoadingTextures.Contains(url))
			{
				m_pushLoadingTextures.Add(url);
			}
		}
		else
		{
			m_loadingTextures.Add(url);
			StartCoroutine(_Load(url));
		}
	}

	public void SetLogoToImage(Texture2D texture, Image image)
	{
		// The sprite spans the whole texture, pivot centred, at 1 pixel per unit.
		image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
	}

	private void _Reset()
	{
		StopAllCoroutines();
		m_loadingCallbacks.Clear();
		m_loadingTextures.Clear();
	}

	private void _RefreshCache()
	{
		// The loop trims only above the cap: 101 entries drop the last listed key, leaving 100.
		if (m_cacheTexturesIndex.Count >= MaxNumCachedTextures)
		{
			List<string> list = new List<string>(m_cacheTexturesIndex.Keys);
			while (list.Count > MaxNumCachedTextures)
			{
				string item = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				m_cacheTexturesIndex.Remove(item);
			}
		}
	}

	private IEnumerator _Load(string url)
	{
		if (ShouldUseRuntimeCache && m_cacheTexturesIndex.TryGetValue(url, out var cachedTexture))
		{
			yield return _OnLoaded(url, cachedTexture.Texture);
			yield break;
		}
		WWW www = new WWW(url);
		yield return www;
		// On error the texture stays null, skipping the copy below.
		Texture2D texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
		if (texture !=  null)
		{
			// The copy enables mipmaps, which Apply then builds.
			Texture2D texture2D = new Texture2D(texture.width, texture.height, texture.format, true);
			texture2D.SetPixels(texture.GetPixels(0, 0, texture.width, texture.height));
			texture = texture2D;
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.anisoLevel = 4;
			texture.Apply();
		}
		if (ShouldUseRuntimeCache)
		{
			CachedTexture value = default(CachedTexture);
			value.Texture = texture;
			value.Url = url;
			m_cacheTexturesIndex.Add(url, value);
			_RefreshCache();
		}
		yield return _OnLoaded(url, texture);
	}

	private IEnumerator _OnLoaded(string url, Texture2D texture)
	{
		int num = m_loadingTextures.IndexOf(url);
		if (num > -1)
		{
			m_loadingTextures.RemoveAt(num);
		}
		yield return _CallCallback(url, texture);
	}

	private IEnumerator _CallCallback(string url, Texture2D texture)
	{
		// A failed download calls back with no texture.
		if (!string.IsNullOrEmpty(url))
		{
			if (m_loadingCallbacks.TryGetValue(url, out var value))
			{
				int num = value?.Count ?? 0;
				for (int i = 0; i < num; i++)
				{
					value[i]?.Invoke(texture);
				}
				m_loadingCallbacks[url].Clear();
			}
			yield return null;
			// Load may queue this URL again if two downloads are still running.
			if (m_pushLoadingTextures.Count > 0)
			{
				url = m_pushLoadingTextures[0];
				m_pushLoadingTextures.RemoveAt(0);
				Load(url);
			}
		}
	}
}
