/*
 * Loads images through the legacy WWW API into Texture2D objects, then optionally turns them into
 * sprites on UI Images. Textures are looked up first in an optional in-memory dictionary, then in
 * a file under Application.persistentDataPath younger than IMG_MAX_CACHE_DURATION_IN_HOURS, and
 * last on the network. The MonoBehaviour overload of LoadImage unpacks an ImageLoaderOptions and
 * starts one of the coroutines. LoadAndSetToImage wraps the core coroutine with a callback into
 * SetTextureToImage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using static Constants;

/// <summary>
/// callback is used only when no target Image is given; the image path supplies its own callback.
/// </summary>
public class ImageLoaderOptions
{
  /// <summary>
  /// shouldUseMipmaps copies the downloaded texture into a new texture that has mipmaps
  /// </summary>
  public bool shouldUseMipmaps = true;
  public bool shouldPreserveAspect = true;
  public Action<Texture2D> callback = null;
  public float pixelsPerUnit = 10f;
  public bool setAsEnabled = true;
  public bool shouldDisableIfEmpty = true;
  public bool shouldCacheRuntime = false;
  public bool shouldCallCallbackOnFailure = false;
  public bool isOverrideSprite = false;
}

public static class ImageUtils
{
  /// <summary>
  /// Entries are added only when shouldCacheRuntime is set, and no method here removes them.
  /// </summary>
  private static Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();


  /// <summary>
  /// The caller hosts the coroutine, so destroying or deactivating it stops the load.
  /// </summary>
  public static void LoadImage(MonoBehaviour caller, string url, Image targetImage = null, ImageLoaderOptions options = null)
  {
    if (options == null)
      options = new ImageLoaderOptions();
    if (targetImage == null)
    {
      caller.StartCoroutine(LoadImage(url,
                                      options.callback,
                                      options.shouldUseMipmaps,
                                      options.shouldCallCallbackOnFailure,
                                      options.shouldCacheRuntime));
      return;
    }
    caller.StartCoroutine(LoadAndSetToImage(url, targetImage, options.shouldCacheRuntime, options.shouldUseMipmaps, options.shouldCallCallbackOnFailure, options.shouldPreserveAspect, options.isOverrideSprite, options.pixelsPerUnit, options.setAsEnabled, options.shouldDisableIfEmpty));
  }


  /// <summary>
  /// A null customCacheKey falls back to url. An empty key skips loading, and the callback then
  /// gets null only if shouldCallCallbackOnFailure is set. preventLoadFromCache skips the memory
  /// entry and deletes any disk copy, which forces a network download.
  /// </summary>
  public static IEnumerator LoadImage(string url, Action<Texture2D> callback = null, bool shouldUseMipmaps = true, bool shouldCallCallbackOnFailure = false, bool shouldCacheRuntime = false, bool preventLoadFromCache = false, string customCacheKey = null)

  {
    Texture2D texture = null;
    Texture2D cachedTexture = null;

    if (customCacheKey == null)
      customCacheKey = url;

    if (!string.IsNullOrEmpty(customCacheKey))
    {
      if (!preventLoadFromCache && TextureCache.ContainsKey(customCacheKey))
      {
        cachedTexture = TextureCache[customCacheKey];
        // A destroyed cached texture compares equal to null, so the load falls through to disk or
        // network.
        if (cachedTexture != null)
          texture = cachedTexture;
      }
      if (texture == null)
      {
        const bool cacheFiles = true;
        bool fromCache = false;

        WWW www = null;
        string filePath = string.Empty;

        if (cacheFiles)
        {
          filePath = Application.persistentDataPath;
          // The file name is a 64-bit hash of the key, so urls sharing a custom key share one
          // file.
          filePath = filePath + "/" + HashCode.GetInt64HashCode(customCacheKey);
          if (File.Exists(filePath))
          {
            DateTime lastWrote = File.GetLastWriteTimeUtc(filePath);
            DateTime now = DateTime.UtcNow;
            double hoursSinceLastWrote = now.Subtract(lastWrote).TotalHours;
            // An expired or bypassed file is deleted, but filePath is kept so the fresh download
            // is written back to it.
            if (preventLoadFromCache || hoursSinceLastWrote > IMG_MAX_CACHE_DURATION_IN_HOURS)
            {
              File.Delete(filePath);
            }
            else
            {
              string fileURL = "file:///" + filePath;
              www = new WWW(fileURL);
              fromCache = true;
            }
          }
        }

        if (www == null)
        {
          www = new WWW(url);
        }

        yield return www;

        if (www.error == null)
        {
          // The check runs on url, not the key. Throwing ends the coroutine before the disk write
          // and the callback.
          if (url.Contains(".gif"))
            throw new NotImplementedException("Gif are not supported for download yet");

          // Only network results are written. A disk hit therefore leaves the file's timestamp
          // alone, and the cache still expires on schedule.
          if (cacheFiles && !fromCache)
          {
            string path = filePath;
            File.WriteAllBytes(path, www.bytes);
          }

          texture = www.texture;

          // The pixels are copied into a new texture created with mipmaps; the Apply below builds
          // the mip levels.
          if (shouldUseMipmaps)
          {
            Texture2D mipmapedTexture = new Texture2D(texture.width, texture.height, texture.format, true);
            mipmapedTexture.SetPixels(texture.GetPixels(0, 0, texture.width, texture.height));
            texture = mipmapedTexture;
          }
          texture.wrapMode = TextureWrapMode.Clamp;
          texture.Apply();
          cachedTexture = texture;
          yield return null;
        }
        else
        {
          Debug.Log("WWW.error for " + url + " : " + www.error);
        }
        www.Dispose();
      }
    }
    // A failed load leaves texture null.
    if (texture != null)
    {
      if (shouldCacheRuntime && cachedTexture != null)
      {
        TextureCache[customCacheKey] = cachedTexture;
      }
      if (callback != null)
        callback(texture);
    }
    else if (shouldCallCallbackOnFailure)
    {
      if (callback != null)
        callback(texture);
    }


    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// If shouldCallCallbackOnFailure is set, a null texture reaches SetTextureToImage, which clears
  /// the image only when isOverrideSprite is set.
  /// </summary>
  public static IEnumerator LoadAndSetToImage(string url, Image image, bool shouldCacheRuntime = false, bool shouldUseMipmaps = true, bool shouldCallCallbackOnFailure = false, bool shouldPreserveAspect = true, bool isOverrideSprite = false, float pixelsPerUnit = 10f, bool setAsEnabled = true, bool shouldDisableIfEmpty = true, bool preventLoadFromCache = false, string customCacheKey = null)
  {
    return LoadImage(url, (texture) =>
    {
      SetTextureToImage(texture, image, shouldPreserveAspect, isOverrideSprite, pixelsPerUnit, setAsEnabled, shouldDisableIfEmpty);
    }, shouldUseMipmaps, shouldCallCallbackOnFailure, shouldCacheRuntime, preventLoadFromCache, customCacheKey);
  }

  /// <summary>
  /// A null texture leaves sprite untouched and returns false. Otherwise sprite becomes a
  /// whole-texture sprite with a centered pivot.
  /// </summary>
  public static bool SetTextureToSprite(ref Sprite sprite, Texture2D texture, float pixelsPerUnit = 10)
  {
    if (texture == null)
      return false;
    int width = texture.width;
    int height = texture.height;
    sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
    return true;
  }

  /// <summary>
  /// With a null texture this returns false and leaves the image alone, unless isOverrideSprite is
  /// set. In that case the override is cleared, and shouldDisableIfEmpty wins over setAsEnabled.
  /// </summary>
  public static bool SetTextureToImage(Texture2D texture, Image image, bool shouldPreserveAspect = true, bool isOverrideSprite = false, float pixelsPerUnit = 10f, bool setAsEnabled = true, bool shouldDisableIfEmpty = false)
  {
    if (image == null)
      return false;
    if (texture == null)
    {
      if (isOverrideSprite)
      {
        image.overrideSprite = null;
        if (shouldDisableIfEmpty)
          image.enabled = false;
        else if (setAsEnabled)
          image.enabled = true;
        return true;
      }
      return false;
    }

    int width = texture.width;
    int height = texture.height;
    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
    image.preserveAspect = shouldPreserveAspect;
    if (isOverrideSprite)
    { // Outside this call use image.overrideSprite = null to reset it; this keeps the old sprite and just overrides it
      image.overrideSprite = sprite;
    }
    else
    {
      image.sprite = sprite;
    }
    if (setAsEnabled)
      image.enabled = true;

    return true;
  }

  /// <summary>
  /// Returns the top-left pixel with alpha set to 1, or black for a null or zero-height texture.
  /// With eraseColor, the top-left 2x2 block is painted with the pixel at x = 2 of the top row.
  /// </summary>
  public static Color GetColorFromFirstPixel(Texture2D tex, bool eraseColor = false)
  {
    if (tex != null && tex.height > 0)
    {
      Color c = tex.GetPixel(0, tex.height - 1);
      Color c2 = tex.GetPixel(2, tex.height - 1);
      
      if(eraseColor)
      {
        tex.SetPixel(0, tex.height - 1, c2);
        tex.SetPixel(1, tex.height - 1, c2);
        tex.SetPixel(0, tex.height - 2, c2);
        tex.SetPixel(1, tex.height - 2, c2);
        tex.Apply();
      }
      c.a = 1;
      return c;
    }
    return Color.black;
  }

  /// <summary>
  /// Samples every second pixel in both directions and skips any pixel with a channel at 0.95 or
  /// above. For example, a 4x4 texture samples (0,0), (0,2), (2,0) and (2,2). The result's alpha is
  /// 1.
  /// </summary>
  public static Color GetAverageColor(Texture2D tex)
  {
    int count = 0;
    Color pixelColor = tex.GetPixel(150, 150);
    float r = 0;
    float g = 0;
    float b = 0;
    for (int i = 0; i < tex.width; i += 2)
    {
      for (int j = 0; j < tex.height; j += 2)
      {
        pixelColor = tex.GetPixel(i, j);
        if (pixelColor.r < 0.95f && pixelColor.g < 0.95f && pixelColor.b < 0.95f)
        {
          r += pixelColor.r;
          g += pixelColor.g;
          b += pixelColor.b;
          count++;
        }
      }
    }
    return new Color(r / count, g / count, b / count);
  }

}
