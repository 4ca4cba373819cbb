/*
 * Builds flag image URLs from country codes and loads them into this network image. SetupCountry
 * formats the inspector address, or the default one, with the configured size. The static helpers
 * serve callers that only need a URL string.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountryHelper : NetworkImage
{
  public enum FlagSize
  {
    Fs16 = 16,
    Fs24 = 24,
    Fs32 = 32,
    Fs48 = 48,
    Fs64 = 64
  }

  [SerializeField]
  private string address;
  [SerializeField]
  private FlagSize size = FlagSize.Fs64;

  private static string defaultAddress = "http://static.flagsource.example/ressources/flags-iso/flat/{0}/{1}.png";
  private static string defaultBoatAddress = "http://static.flagsource.example/inshore/images/boat_flags/{0}.png?v={1}";

  public void SetupCountry(string country)
  {
    // Null or empty codes are ignored, leaving the current image untouched.
    if (!string.IsNullOrEmpty(country))
    {
      string url = GetFlagUrl(country, size, address);
      this.SetupPath(url);
    }
  }

  public static string GetFlagUrl(string country, FlagSize flagSize = FlagSize.Fs64, string address = null)
  {
    if (string.IsNullOrEmpty(address))
    {
      address = defaultAddress;
    }
    // Placeholder {0} receives the pixel size and {1} the upper-cased code, so Fs32 with "fr"
    // formats "32" and "FR".
    return string.Format(address, ((int)flagSize).ToString(), country.ToUpper());
  }

  public static string GetBoatFlagUrl(string country)
  {
    // Without player details, the version placeholder is filled with an empty string.
    string flagsVersion = string.Empty;
    if (Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null)
    {
      flagsVersion = Singleton<GameSparksManager>.Instance.playerDetails.boatFlagsVersion;
    }
    return string.Format(defaultBoatAddress, country.ToLower(), flagsVersion);
  }

  private void OnEnable()
  {
    if (hideInitialSpriteOnSetup)
    {
      Image.enabled = false;
    }
  }

  private void OnDisable()
  {
    if (Singleton<PlayerManager>.Instance != null)
    {
      // Detaching from country changes stops a disabled flag from reloading.
      Singleton<PlayerManager>.Instance.OnCountryChanged -= SetupCountry;
    }
  }
}
