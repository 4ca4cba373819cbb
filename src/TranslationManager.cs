/*
 * Loads translation texts keyed "section.key" for the current language, one JSON file per positive
 * entry in translationUrlVersions, and serves them through Get. ChangeLanguage resets all state,
 * starts one download coroutine per file and counts completions; once the count reaches zero,
 * IsCurrentLanguageLoaded becomes true and languageChanged fires. The list of supported languages
 * comes from a separate request started by InitSupportedLang, after which the stored preferred
 * language is applied again. The chosen language is saved through PlayerPrefsManager, and a
 * separate localisation version in PlayerPrefs decides whether a reload can be skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class TranslationManager : PlayerPrefsManager<TranslationManager>
{
  public const SystemLanguage DefaultLanguage = SystemLanguage.English;

  /// <summary>
  /// Keys without a section are looked up under this section; for example "play" becomes
  /// "obraren2.play".
  /// </summary>
  private const string OBRAREN2_PART_PREFIX = "obraren2";

  /// <summary>
  /// Number of translation files still outstanding; reduced for skipped versions and once per
  /// finished download.
  /// </summary>
  int m_numXMLsToLoad = 0;

  private Dictionary<string, string> translations      = new Dictionary<string, string>();
  const string                       LanguageKey       = "Language";

  /// <summary>
  /// Each positive entry is a file version placed in a download URL; zero or negative entries are
  /// skipped.
  /// </summary>
  [SerializeField] int[] translationUrlVersions = new int[]{900, 14};
  [SerializeField] UnityEvent languageChanged = new UnityEvent();
  
  /// <summary>
  /// One completion callback per URL; cleared on each language change together with the coroutines
  /// that would call it.
  /// </summary>
  private Dictionary<string, Action> loadedCallbacks = new Dictionary<string, Action>();

  /// <summary>
  ///   <para>Project may not have loaded the desired language and calling ToString will return the wrong language. Please use this to know when the project has loaded the desired language </para>
  /// </summary>
  /// <value><c>true</c> if current language is loaded; otherwise, <c>false</c>.</value>
  public bool IsCurrentLanguageLoaded { get; private set; }
  
  public bool LangSupportedLoaded { get; private set; }

  public List<SupportedLanguage> SupportedLanguages { get; private set; }

  public event UnityAction LanguageChanged
  {
    add{ languageChanged.AddListener(value); }
    remove{ languageChanged.RemoveListener(value); }
  }
  
  public SystemLanguage CurrentLanguage { get; private set; }
  
  protected override void OnAwake()
  {
    this.LangSupportedLoaded        = false;
    this.CurrentLanguage       = SystemLanguage.English;
    this.SupportedLanguages    = new List<SupportedLanguage>();

    base.OnAwake();
  }

  /// Initialize class
  /// OnReady completes when the JSON with available languages is loaded
  public void InitSupportedLang()
  {
    this.StartCoroutine(this.LoadSupportedLang());
  }

  public bool ContainsKey(string key)
  {
    if (!key.Contains("."))
    {
      key = OBRAREN2_PART_PREFIX + "." + key;
    }
    key = key.Trim();
    return this.translations.ContainsKey(key);
  }

  public string Get(string id, string arg0 = "", string defaultValue="")
  {
    // A null or empty id returns defaultValue, and a missing key returns defaultValue, or a marker
    // containing the id when defaultValue is null. arg0 fills {0}, e.g. a stored "Score: {0}" with
    // "5" gives "Score: 5"; malformed braces make string.Format throw. Literal backslash-n and
    // backslash-t become a newline and a tab.
    if(string.IsNullOrEmpty(id)){
      return defaultValue;
    }
    if (!id.Contains("."))
    {
      id = OBRAREN2_PART_PREFIX + "." + id;
    }
    id = id.Trim();
    string newValue;
    if (!(this.translations.TryGetValue(id, out newValue)))
    {
      newValue = defaultValue == null ? "__UNKNOWN__ id: " + id : defaultValue;
    }
    if (!string.IsNullOrEmpty(arg0))
    {
      newValue = string.Format(newValue, arg0);
    }
    return newValue.Replace("\\n", "\n").Replace("\\t", "\t");
  }

  protected override void OnSave()
  {
    // The language is stored as its integer enum value.
    this.SetInt(LanguageKey, (int)this.CurrentLanguage);
  }

  protected override void OnLoad()
  {
    // With no saved value the device language is used; forcing makes ChangeLanguage reload even
    // when the version and language are unchanged.
    int rawLanguage = this.GetInt(LanguageKey, (int)Application.systemLanguage);
    this.ChangeLanguage((SystemLanguage)rawLanguage, true);
  }
  
  public void ChangeLanguage(SystemLanguage language, bool shouldForce=false, string localizationVersion = null)
  {
    SupportedLanguage supportedLanguage;
    // Unsupported languages fall back to English before anything else is decided.
    if(!language.IsSupported(out supportedLanguage)){
      Debug.Log(("Language " + language.ToString() + " is not supported, changing to " + SystemLanguage.English.ToString()), this);
      language = SystemLanguage.English;
    }
    
    // Without an explicit version, the player's localisation version is used, or an empty string
    // when no player details exist.
    if (localizationVersion == null)
    {
      PlayerDetails playerDetails = GameSparksManager.Instance != null ? GameSparksManager.Instance.playerDetails : null;
      localizationVersion = playerDetails != null ? playerDetails.localisationVersion : string.Empty;
    }

    string storedLocalisationVersionKey = "obraren.localisationVersion";
    string storedLocalisationVersion = PlayerPrefs.GetString(storedLocalisationVersionKey);
    // A new non-empty version is saved and always reloads; the same version skips the reload only
    // when not forced and the language is unchanged. An empty version falls back to the stored one
    // for the URL.
    if (!string.IsNullOrEmpty(localizationVersion))
    {
      if (storedLocalisationVersion != localizationVersion)
      {
        PlayerPrefs.SetString(storedLocalisationVersionKey, localizationVersion);
        PlayerPrefs.Save();
      }
      else if (!shouldForce)
      {
        // no language change so forget about the whole thing
        if (language == this.CurrentLanguage)
        {
          Debug.LogFormat("Trying to change to language {0}, but it is the current one".ColorTo("ffdd22"), language.ToString());
          return;
        }
      }
     
    }
    
    else
    {
      localizationVersion = storedLocalisationVersion;
    }


    // Coroutines are stopped before the dictionary and counter are reset, so downloads from an
    // earlier change cannot write translations or decrement the new count; ResetCulture makes
    // Languages.GetCulture rebuild for the new language.
    this.IsCurrentLanguageLoaded = false;
    this.StopAllCoroutines();
    this.loadedCallbacks.Clear();
    this.m_numXMLsToLoad = 0;
    this.translations.Clear();
    Languages.ResetCulture();
    Debug.Log("Changing language from " + this.CurrentLanguage + " to " + language, this);

    
    this.CurrentLanguage = language;
    
    // Recomputed after any English fallback; its lc value forms the language part of each file
    // URL.
    bool currentLangSupported = SystemLanguageExtension.IsSupported(this.CurrentLanguage, out supportedLanguage);

    Debug.LogWarning("currentLangSupported: " + currentLangSupported);

    // Downloads finish no earlier than a later frame, so skipped entries are subtracted before any
    // completion runs: {900, 14} waits for 2 files, {900, 0} for 1.
    this.m_numXMLsToLoad = this.translationUrlVersions.Length;
    if (this.m_numXMLsToLoad > 0)
    {
      bool hasValidXML = false;

      for (int i = 0; i < translationUrlVersions.Length; i++)
      {
        int version = translationUrlVersions[i];
        if (version <= 0)
        {
          this.m_numXMLsToLoad--;
          continue;
        }

        hasValidXML = true;
        string lang = supportedLanguage.lc;
        string dateTime = localizationVersion;
        DateTime now = System.DateTime.Now;
        // Without a localisation version the current year and month are used; the query is the app
        // version and that value with dots replaced, e.g. "1.2" and "5" give "1_2_5".
        if (string.IsNullOrEmpty(dateTime))
        {
          dateTime = now.ToString("yyyy_MM");
        }
        dateTime = string.Format("{0}_{1}", Application.version, dateTime).Replace(".", "_");
        string url2 = string.Format("http://static.example/localisations/{0}_{1}.json?{2}", version.ToString(), lang, dateTime);
      
        this.LoadLanguageWithUrl(url2, this._OnOneFileLoaded);
      }

      // When every entry was skipped, loading completes at once with an empty dictionary.
      if (!hasValidXML)
      {
        this._OnLoaded();
      }
    } 
    
    else
    {
      this._OnLoaded();
    }
  }

  void _OnLoaded()
  {
    this.IsCurrentLanguageLoaded = true;
    if (this.languageChanged != null)
    {
      this.languageChanged.Invoke();
    }
  }

  void LoadLanguageWithUrl(string url, Action callback = null)
  {
    // Requesting the same URL twice keeps only the latest callback.
    this.loadedCallbacks[url] = callback;
    this.StartCoroutine(this.LoadLocalizationJson(url));
  }

  /// <summary>
  /// Failed downloads still call this, so the count always reaches zero once every started file has
  /// answered; only the last one triggers _OnLoaded.
  /// </summary>
  void _OnOneFileLoaded()
  {
    this.m_numXMLsToLoad--;
    if (this.m_numXMLsToLoad > 0)
    {
      return;
    }

    this.m_numXMLsToLoad = 0;
    
    this._OnLoaded();
  }
  
  private IEnumerator LoadSupportedLang()
  {
    // The request is disposed when the block ends; if no request is returned, nothing happens and
    // LangSupportedLoaded stays false.
    using(UnityWebRequest getLangSupportedCallback = GameSparksManager.CallbackLangSupported())
    {
      if(getLangSupportedCallback != null)
      {
        yield return getLangSupportedCallback.SendWebRequest();
        
        string json = getLangSupportedCallback.downloadHandler != null ? getLangSupportedCallback.downloadHandler.text : null;

        if(!string.IsNullOrEmpty(json))
        {
          // Expects an object whose "res" holds an "availableLanguages" list; entries that are not
          // objects or lack a parsable system language are dropped, and a body of another shape
          // leaves the previous list in place.
          var dict = (MiniJSON.Json.Deserialize(json) as Dictionary<string, object>);
          
          if(dict != null && dict.ContainsKey("res"))
          {
            dict = (dict["res"] as Dictionary<string, object>);
            
            if(dict != null && dict.ContainsKey("availableLanguages"))
            {
              List<object> availableList = dict["availableLanguages"] as List<object>;

              if(availableList != null)
              {
                this.SupportedLanguages = new List<SupportedLanguage>();
                foreach(object a in availableList)
                {
                  Dictionary<string, object> dictAvail = a as Dictionary<string, object>;
                  if(dictAvail != null)
                  {
                    SupportedLanguage supLang = new SupportedLanguage().FromJsonDict(dictAvail);
                    if(supLang.IsValid)
                    {
                      this.SupportedLanguages.Add(supLang);
                    }
                  }
                }
              }
            }
          }

          // Set for any non-empty body, even when no languages could be read from it.
          this.LangSupportedLoaded = true;

          SupportedLanguage language;
          // Read with the same key and default as OnLoad; the call is not forced, so it returns
          // early when the version and language are unchanged.
          SystemLanguage preferredLanguage = (SystemLanguage)this.GetInt(LanguageKey, (int)Application.systemLanguage);
          if(SystemLanguageExtension.IsSupported(preferredLanguage, out language))
          {
            // changes language when supported languages are retrieved because it may have failed to load before.
            ChangeLanguage(preferredLanguage);
          }
        }
        else
        {
          Debug.LogWarning("JSON is null" + getLangSupportedCallback.downloadHandler.data);
        }
      }
    }
  }

  private IEnumerator LoadLocalizationJson(string url)
  {
    WWW www = new WWW(url);
    yield return www;
    
    // On a download error nothing is parsed, but the callback below still runs so the file counts
    // as finished.
    if (string.IsNullOrEmpty(www.error))
    {
      string text = www.text;
      this.ParseJsonResponse(text);
    }

    if(this.loadedCallbacks.ContainsKey(url) && this.loadedCallbacks[url] != null)
    {
      this.loadedCallbacks[url].Invoke();
      this.loadedCallbacks.Remove(url);
    }
  }

  /// <summary>
  /// Flattens the "sections" object into "section.key" entries with trimmed names, skipping empty
  /// values; later files overwrite equal keys. Any exception is logged and false returned, leaving
  /// entries added before the failure in place.
  /// </summary>
  private bool ParseJsonResponse(string response)
  {
    try
    {
      GSData data = new GSData(GSJson.From(response) as Dictionary<string, object>);
      if (data.ContainsKey("sections"))
      {
        GSData gsdatas = data.GetGSData("sections");
        foreach (KeyValuePair<string, object> kv in gsdatas.BaseData)
        {
          GSData section = gsdatas.GetGSData(kv.Key);
          if (section != null)
          {
            foreach (KeyValuePair<string, object> kvtxt in section.BaseData)
            {
              string key = section.GetString(kvtxt.Key);
              string finalKey;
              if (!string.IsNullOrEmpty(key))
              {
                finalKey = kv.Key.Trim() + "." + kvtxt.Key.Trim();
                this.translations[finalKey] = key;
              }
            }
          }
        }
      }

      return true;
    }
    
    catch (System.Exception ex)
    {
      Debug.Log("Error on localization deserialization : " + ex.Message, this);
      Debug.LogException(ex, this);
      return false;
    }
  }
}
