using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// System language extension.
/// </summary>
public static class SystemLanguageExtension
{
  /// <summary>
  /// Determines whether the system language is supported.
  /// </summary>
  /// <returns><c>true</c> if supported language; otherwise, <c>false</c>.</returns>
  /// <param name="language">Language.</param>
  /// <param name="supportedLanguage"> supported language object if found</param>
  public static bool IsSupported(this SystemLanguage language, out SupportedLanguage supportedLanguage)
  {
    // The loaded list is searched first; only English and French have built-in entries when it
    // lacks the language.
    supportedLanguage = new SupportedLanguage();
    if(TranslationManager.Instance != null){
      foreach(SupportedLanguage available in TranslationManager.Instance.SupportedLanguages){
        if(available.systemLanguage == language){
          supportedLanguage = available;
          return true;
        }
      }
    }

    switch (language)
    {
      default:
        return false;
      case SystemLanguage.English:
        supportedLanguage = new SupportedLanguage { code = "GB", lc = "EN", label = "English" };
        return true;
      case SystemLanguage.French:
        supportedLanguage = new SupportedLanguage { code = "FR", lc = "FR", label = "French" };
        return true;
    }
  }

  public static string GetCode(this SystemLanguage language)
  {
    SupportedLanguage supportedLanguage;
    if (IsSupported(language, out supportedLanguage))
    {
      return supportedLanguage.lc;
    }
    // An unsupported language falls back to the device language, and then to "EN".
    if (IsSupported(Application.systemLanguage, out supportedLanguage))
    {
      return supportedLanguage.lc;
    }
    return "EN";
  }
}

public struct SupportedLanguage
{
  public string        code;
  public string        label;
  /// <summary>
  /// Throws when label is null, for example on a default value.
  /// </summary>
  public string        tag => label.ToLower();
  public string lc;
  public SystemLanguage systemLanguage;

  public bool IsValid {
    get{
      return systemLanguage != SystemLanguage.Unknown;
    }
  } 

  /// <summary>
  /// Creates SupportedLanguage object from a dictionary. Cannot create SupportedLanguage not valid through this function. If invalid, calling ".IsValid" will return false.
  /// </summary>
  /// <returns>The SupportedLanguage object.</returns>
  /// <param name="dict">dictionary.</param>
  public SupportedLanguage FromJsonDict(Dictionary<string, object> dict)
  {
    systemLanguage = SystemLanguage.Unknown;
    if (dict == null)
    {
      return this;
    }
    if (dict.ContainsKey("code"))
    {
      this.code = dict["code"].ToString();
    }
    if (dict.ContainsKey("label"))
    {
      this.label = dict["label"].ToString().Trim();
    }
    if (dict.ContainsKey("systemLanguageCode"))
    {
      // When parsing fails, the language is set back to SystemLanguage.Unknown so the entry is
      // not valid.
      if (!Enum.TryParse<SystemLanguage>(dict["systemLanguageCode"].ToString().Trim(), out systemLanguage))
      {
        systemLanguage = SystemLanguage.Unknown;
      }
    }
    if (dict.ContainsKey("lc"))
    {
      this.lc = dict["lc"].ToString();
    }
    return this;
  }

  public override string ToString()
  {
    return JsonUtility.ToJson(this);
  }
}
