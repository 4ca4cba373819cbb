using UnityEngine;
using AlvaRen.Common.Protocol;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;

#if UNITY_WEBGL
using System.Runtime.InteropServices;
#endif

public class Constants
{
    public const float KnotsMs = 0.5144445f;
    public const float DegToRad = 0.0174532924f;
    public const float RadToDeg = 57.29578f;
	public const float Gravity = 9.81f;
	public const float WaterDensity = 1025f;
	public const float MetersInNauticalMile = 1852f;
    public const float MeterToUnityUnits = 1f;
    public const int ReachingMinAngle = 60;
    public const int ReachingMaxAngle = 120;

	public const string EmptyPassword = "__empty__";
	public const string IMG_NAME = "Img";
	public const string FLAGS_URL = "https://static.sailrace.example/ressources/flags-iso/flat/{0}/{1}.png";

	public const string ServiceBaseUrl = "/core/Service/ServiceCaller.php";
	public const string GamePrefixUrl = "https://inshore.sailrace.example";
	public const string DevGamePrefixUrl = "https://inshore-dev.sailrace.example";
    public const string DefaultLocaUrl = "https://static.sailrace.example/localisations/%version%_%language%.xml";
    public const string DefaultLocaUrlJson = "http://static.sailrace.example/localisations/{0}_{1}.json?{2}";

	public const string PortalServicePrefixUrl = "https://www.sailrace.example";
	public const string DevPortalServicePrefixUrl = "https://www-dev.sailrace.example";
	public const string PortalServiceMobilePrefix = "/iphone";

    public const string VsrBaseUrl = "https://vsr.sailrace.example/api/v1/users?page=%pageNum%&per_page=%perPage%&q=%searchQuery%&country_id=%countryId%";
    public const string RankingBaseUrl = "https://static.sailrace.example/rankings/%raceId%/%legId%/ranking_%pageNum%.json";

    public const string BoatBundlePrefix = "vrships-";

	public const string AssetBundleServerUrl = "https://static.sailrace.example/alvarentest/last/AssetBundles/";
	public const string AssetBundleServerUrlDev = "https://static-dev.sailrace.example/alvarentest/last/AssetBundles/";
	public const string AssetBundleVersionedURLDev = "https://static.sailrace.example/inshore/assetBundles/preview/";
	public const string AssetBundleVersionedURLProd = "https://static.sailrace.example/inshore/assetBundles/live/";
    public const string MatchMakingFileName = "MatchmakingInfos.json";
	
    public static string TUTORIAL_GAME_SETTINGS_URL = "https://static.sailrace.example/inshore/settings/serverSettings.json";

    public static string ANDROID_MARKET_URL = "https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";
    public static string IOS_MARKET_URL = "https://itunes.apple.com/app/YOUR_IOS_APP_NAME/idYOUR_IOS_APP_ID";

    public static int IMG_MAX_CACHE_DURATION_IN_HOURS = 500;

	public const string BoatPrefabWindowMenuPath = "BoatEditor/1. BoatPrefab";
	public const string CollisionWindowMenuPath = "BoatEditor/2. Collisions";
	public const string BoatConfigWindowMenuPath = "BoatEditor/3. BoatConfig";

	public static string GetPortalURL(bool isProd)
	{
		string url = isProd ? PortalServicePrefixUrl : DevPortalServicePrefixUrl;
		return url + PortalServiceMobilePrefix;
	}

	public static string GetSexSymbol(string sex)
	{
		if ((null != sex) && (0 < sex.Length))
		{
			if (sex == "M")
			{
				return "♂";
			}
			if (sex == "F")
			{
				return "♀";
			}
		}

		return string.Empty;
	}

	public static string GetGameURL(bool isProd)
	{
		return isProd ? GamePrefixUrl : DevGamePrefixUrl;
	}

	public static string GetGameServiceURL(bool isProd)
	{
		return GetGameURL (isProd) + ServiceBaseUrl;
	}

	public static string MARKET_URL
	{
		get
		{
			return ANDROID_MARKET_URL;
		}
	}
		
	public static KeyValuePair<string, string> GetAnalyticsKeyAndSecret ()
	{
		string key = string.Empty;
		string secret = string.Empty;
#if UNITY_IPHONE
		key = "YOUR_IOS_ANALYTICS_KEY";
		secret = "YOUR_IOS_ANALYTICS_SECRET";
#elif UNITY_ANDROID
		key = "YOUR_ANDROID_ANALYTICS_KEY";
		secret = "YOUR_ANDROID_ANALYTICS_SECRET";
#else
		key = "YOUR_ANDROID_ANALYTICS_KEY";
		secret = "YOUR_ANDROID_ANALYTICS_SECRET";
#endif
		return new KeyValuePair<string, string> (key, secret);
	}
	
	public static bool OpenURL(string url, string warningPopupTitle = "", string warningPopupContent = "", string target = "_blank") {
		if (string.IsNullOrEmpty (url)) {
			return false;
		}
		if (warningPopupTitle == null) {
			warningPopupTitle = "";
		}
		if (warningPopupContent == null) {
			warningPopupContent = "";
		}
		Singleton<GenericPopupDialog>.Instance.Show(warningPopupTitle, warningPopupContent, delegate {
			Application.OpenURL(url);
        }, false);
		return true;
	}

	public static bool OpenURLSimple(string url) {
        if (string.IsNullOrEmpty (url)) {
			return false;
		}
        OpenURL (url, string.Empty, Singleton<TranslationManager>.Instance.Get("externalPage", string.Empty, string.Empty), "_blank");
		return true;
	}

    public static byte[] DecryptResponseToByteArray(byte[] cipherBytes, string keyStr, string IVStr)
    {
        if ((null == cipherBytes) || (0 >= cipherBytes.Length))
        {
            return null;
        }
        if (string.IsNullOrEmpty(keyStr))
        {
            return null;
        }
        if (string.IsNullOrEmpty(IVStr))
        {
            return null;
        }

        byte[] key = System.Text.Encoding.UTF8.GetBytes(keyStr);
        byte[] iv = System.Text.Encoding.UTF8.GetBytes(IVStr);

        using (RijndaelManaged rij = new RijndaelManaged())
        {
            rij.Key = key;
            rij.IV = iv;
            rij.BlockSize = 128;
            rij.Mode = CipherMode.CBC;
            rij.Padding = PaddingMode.None;
            ICryptoTransform crp = rij.CreateDecryptor();
            return crp.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        }
    }

    public static string DecompressResponseToString(byte[] compressedBytes)
    {
        if ((null == compressedBytes) || (0 >= compressedBytes.Length))
        {
            return null;
        }

        using (MemoryStream ms = new MemoryStream(compressedBytes))
        {
            using (Unity.IO.Compression.GZipStream decompressedStream = new Unity.IO.Compression.GZipStream(ms, Unity.IO.Compression.CompressionMode.Decompress))
            {
                using (StreamReader strReader = new StreamReader(decompressedStream, System.Text.Encoding.UTF8))
                {
                    return strReader.ReadToEnd();
                }
            }
        }
    }


	public static string IMG_STR(int i)
	{
        if (1 == i)
        {
            i = 2;
        }
		var go = GameObject.Find (IMG_NAME);
		if (go == null)
			return null;
		var img = go.GetComponent<Img> ();
		if (img == null)
			return null;
        string data = img.Get(i);
        return data;
	}

	public static bool IS_VERSION_MATCHING (string androidVersion, string iOSVersion, string webglVersion)
	{
		bool result = true;
		string matchingVersion = string.Empty;
		string[] matchingVersions = new string[]{};
		string gameVersion = string.Empty;

#if UNITY_WEBGL
		gameVersion = webglVersion;
#else
		gameVersion = Application.version;
#endif

		matchingVersion = androidVersion; // Android

#if UNITY_IPHONE
		matchingVersion = iOSVersion;
#endif
		if (!string.IsNullOrEmpty (matchingVersion)) {
			matchingVersions = matchingVersion.Split (',');
		}

		if (matchingVersions.Length > 0) {
			result = false;
			for (int i = 0; i < matchingVersions.Length; ++i) {
				if (string.Equals (matchingVersions [i], gameVersion)) {
					result = true;
					break;
				} 
			}
		}
		return result;
	}

    public static bool IsBrightColor(Color color, float offset = 0.2f)
    {
        return (1.0f + offset - (color.r * 0.299f + color.g * 0.587f + color.b * 0.114f)) < 0.5f;
    }

    public static bool IsDarkColor(Color color)
    {
        return !IsBrightColor(color, 0.2f);
    }

    public static bool IsSimilarColor(Color color1, Color color2)
    {
        return Mathf.Abs(color1.r - color2.r) < 0.05f && Mathf.Abs(color1.g - color2.g) < 0.05f && Mathf.Abs(color1.b - color2.b) < 0.05f;
    }
}
