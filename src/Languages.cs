/*
 * Converts between Unity's SystemLanguage values and .NET culture names, and builds a CultureInfo
 * from the current translation language and the player's country. GetCulture caches its result in
 * a static field until ResetCulture clears it, and TranslationManager.ChangeLanguage calls
 * ResetCulture on every language change.
 */
using System;
using System.Globalization;
using UnityEngine;

public sealed class Languages
{
  /// <summary>
  /// Recomputed on every read through _GetSystemLanguage, so it can be null when the device
  /// language is unknown or has no matching culture.
  /// </summary>
  public static string System           => _GetSystemLanguage();
  static CultureInfo  _storedCulture    = null;

  
  /// <summary>
  /// Parses by enum member name; when parsing fails English is returned, so callers get English
  /// rather than null.
  /// </summary>
  public static SystemLanguage? ToSystemLanguage(string language)
  {
    SystemLanguage result = SystemLanguage.English;
    if(Enum.TryParse<SystemLanguage>(language, out result))
    {
      return result;
    }
    return SystemLanguage.English;
  }
  
  public static string _GetSystemLanguage()
  {
    if(Application.systemLanguage == SystemLanguage.Unknown)
    {
      Debug.LogWarning("The system language of this application is Unknown");
      return null;
    }
    string appLan = Application.systemLanguage.ToString();
    // Matches the enum name against each culture's English display name, so SystemLanguage.French
    // finds the culture named "French" and returns its name "fr"; the first match in enumeration
    // order wins.
    CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
    foreach( CultureInfo cul in cultures )
    {
      if (cul.EnglishName == appLan)
      {
        return cul.Name;
      }
    }
		// We didn't find a match, so we had an unsupported language
		Debug.LogError("A system language of this application is could not be found!");
    return null;
  }
  
  public static void ResetCulture(){
    _storedCulture = null;
  }

  public static CultureInfo GetCulture()
  {
    if (_storedCulture != null)
    {
      return _storedCulture;
    }
    // Builds a name from the first two letters of the language enum name plus the country, e.g.
    // French and "CA" give "fr-CA"; if the constructor throws for that name, the fallback below is
    // used.
    if (!string.IsNullOrEmpty(Singleton<PlayerManager>.Instance.Country))
    {
      
      try{
        _storedCulture = new CultureInfo(Singleton<TranslationManager>.Instance.CurrentLanguage.ToString().Substring(0, 2).ToLower() + "-" + Singleton<PlayerManager>.Instance.Country);
      }
      catch{
        _storedCulture = null;
      }
    }
    if(_storedCulture == null){
      // The prefix comes from the English enum name, so Spanish yields "sp", which is why "sp" and
      // "es" share a case; any other prefix falls back to en-US.
      string name = Singleton<TranslationManager>.Instance.CurrentLanguage.ToString().Substring(0, 2).ToLower();
      switch (name)
      {
        case "en":
          _storedCulture = new CultureInfo("en-US");
          break;

        case "fr":
          _storedCulture = new CultureInfo("fr-FR");
          break;

        case "sp":
        case "es":
          _storedCulture = new CultureInfo("es-ES");
          break;
      
        default:
          _storedCulture = new CultureInfo("en-US");
          break;
      }
    }
    return _storedCulture;
  }
}
