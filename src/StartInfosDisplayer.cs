/*
 * Fills in the race venue's place name, country name and flag. Start waits until GameplayManager
 * exists with its level config loaded, then uses the location from the server challenge config. If
 * any link in that chain is null it runs _ClientFallback instead, which polls GameplayManager once
 * a second for the current challenge and reads its location. In both paths a missing country code
 * hides the flag; otherwise the flag image is loaded from an asset bundle using the flag- prefix
 * and the code.
 */
using UI.Screens;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartInfosDisplayer : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI PlaceName;
    [SerializeField]
    private TextMeshProUGUI CountryName;
    [SerializeField]
    private Image CountryFlag;

    private Services.GameSparks.Challenge currentChallenge;

    private IEnumerator Start()
    {
        // wait for the game manager to aquire challenge config
        yield return new WaitUntil(() => Singleton<GameplayManager>.Instance != null && Singleton<GameplayManager>.Instance.LevelConfigLoaded);

        var serverGameConfig = Singleton<GameplayManager>.Instance.LevelConfig;
        var serverChallengeConfig = serverGameConfig != null ? serverGameConfig.Challenge : null;
        var serverLocation = serverChallengeConfig != null ? serverChallengeConfig.Location : null;

        // fallback on client-side method
        if (serverLocation == null)
        {
            // Yielding the enumerator runs the fallback as a nested coroutine, and Start ends once
            // it finishes.
            yield return _ClientFallback();
            yield break;
        }

        // else get location infos from server
        if (PlaceName != null)
        {
            PlaceName.text = serverLocation.Name;
        }
        if (CountryName != null)
        {
            // A missing country leaves the country label empty.
            CountryName.text = serverLocation.Country != null ? serverLocation.Country.Name : string.Empty;
        }
        if (CountryFlag != null)
        {
            if(serverLocation.Country == null || string.IsNullOrEmpty(serverLocation.Country.IOC))
            {
                CountryFlag.gameObject.SetActive(false);
            }
            else
            {
                LobbyMenuScreen.LoadImageFromAB("flag-", serverLocation.Country.IOC, CountryFlag, null);
            }
        }
    }

    IEnumerator _ClientFallback()
    {
        Services.GameSparks.Challenge? challenge = null;
        // The first check happens only after a one-second wait, and the loop keeps polling until
        // GetCurrentChallenge returns a value.
        while (!challenge.HasValue)
        {
            yield return new WaitForSeconds(1);
            if (Singleton<GameplayManager>.Instance != null)
            {
                challenge = Singleton<GameplayManager>.Instance.GetCurrentChallenge();
            }
        }
        currentChallenge = challenge.Value;
        if (PlaceName)
        {
            // Null and empty names both blank the label.
            if (string.IsNullOrEmpty(currentChallenge.location.name))
            {
                PlaceName.text = string.Empty;
            }
            else
            {
                PlaceName.text = currentChallenge.location.name;
            }
        }
        if (CountryName)
        {
            if (string.IsNullOrEmpty(currentChallenge.location.country.name))
            {
                CountryName.text = string.Empty;
            }
            else
            {
                CountryName.text = currentChallenge.location.country.name;
            }
        }
        if (CountryFlag)
        {
            if (string.IsNullOrEmpty(currentChallenge.location.country.ioc))
            {
                CountryFlag.gameObject.SetActive(false);
            }
            else
            {
                LobbyMenuScreen.LoadImageFromAB("flag-", currentChallenge.location.country.ioc, CountryFlag, null);
            }
        }
    }
}
