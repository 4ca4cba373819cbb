/*
 * Downloads images by URL and turns them into sprites, caching one sprite per URL and merging
 * concurrent requests so each URL is fetched once. Each GetSprite call runs a coroutine: an empty
 * URL gets the default sprite, a cached URL answers at once, and a URL already downloading has the
 * callback added to the pending multicast delegate in downloads. When the download ends, the
 * sprite is cached and every waiting callback is invoked together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class SpritesManager: Singleton<SpritesManager>
{
  public Sprite DefaultSprite => this.defaultSprite;

  [SerializeField] Sprite defaultSprite = null;

  Dictionary<string, Sprite> sprites     = new Dictionary<string, Sprite>();
  Dictionary<string, Action<Sprite>> downloads = new Dictionary<string, Action<Sprite>>();

  public void GetSprite(string url, Action<Sprite> onReady, bool shouldUseMipmaps = true)
  {
    this.StartCoroutine(this.Download(url, onReady, shouldUseMipmaps));
  }

  IEnumerator Download(string url, Action<Sprite> onReady, bool shouldUseMipmaps = true)
  {
    Sprite sprite = this.defaultSprite;
    if (string.IsNullOrEmpty(url))
    {
      Callback(sprite, onReady);
    }
    else if (this.sprites.TryGetValue(url, out sprite))
    {
      Callback(sprite, onReady);
    }
    else if (this.downloads.ContainsKey(url))
    {
      // Joins the pending download; this callback runs when the first request for the URL
      // finishes.
      this.downloads[url] += onReady;
    }
    else
    {
      this.downloads.Add(url, onReady);
      WWW www = new WWW(url);
      yield return www;
      Texture2D tex = string.IsNullOrEmpty(www.error) ? www.texture : null;
      if (tex == null)
      {
        sprite = this.defaultSprite;
      }
      else
      {
        // The copy is created with the mipmap flag set, and Apply below generates its mipmap
        // levels.
        if (shouldUseMipmaps)
        {
          Texture2D tex2 = new Texture2D(tex.width, tex.height, tex.format, true);
          tex2.SetPixels(tex.GetPixels(0, 0, tex.width, tex.height));
          tex = tex2;
        }
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.Apply();
        // The pivot is the centre, given as a fraction of the size.
        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        sprite.name = url;
      }
      // Failed downloads cache the default sprite too, so later requests for that URL get it
      // without another fetch.
      this.sprites.Add(url, sprite);

      Action<Sprite> download;
      // The delegate is taken out of downloads before invoking, so a callback that requests the
      // same URL hits the cache.
      if (this.downloads.TryGetValue(url, out download))
      {
        this.downloads.Remove(url);
        Callback(sprite, download);
      }
    }
  }

  static void Callback(Sprite sprite, Action<Sprite> callback)
  {
    callback?.Invoke(sprite);
  }
}
