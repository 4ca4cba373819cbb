/*
 * Shows the race's sponsor logo in spectator mode. OnEnable starts a coroutine that deactivates
 * the object when no GameplayManager exists. Otherwise it makes sure a BoxCollider2D is present
 * and calls _SetupLogo every 0.5 s until it succeeds. _SetupLogo succeeds only once the level
 * config is loaded and the game is in spectator mode, taking the logo path from the challenge
 * whose id matches the room's ChallengeID. OpenSponsorUrl opens SponsorUrl when it is set.
 */
using UI.Screens;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RaceLogo : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private NetworkImage networkImage;

    private BoxCollider2D coll2D;
    public string SponsorUrl = string.Empty;
    public string LogoUrl = "http://static.example/images/logo.png";

    #region MonoBehaviour

    private void OnEnable()
    {
        StartCoroutine(_TryRaceLogoSetup());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    #endregion

    private bool _SetupLogo()
    {
        // Clears the image path on every attempt, including failed ones, so nothing stale shows
        // while waiting.
        if (networkImage)
        {
            networkImage.SetupPath(string.Empty);
        }
        if (Singleton<GameplayManager>.Instance.LevelConfigLoaded && NetworkManager.IsSpectatorMode)
        {
            var id = Singleton<GameplayManager>.Instance.LevelConfig.Room.ChallengeID;
            // If several challenges share the id the last match wins; with no match LogoUrl keeps
            // its previous value.
            for (int i = 0; i < Singleton<PlayerManager>.Instance.Challenges.Count; i++)
            {
                if (Singleton<PlayerManager>.Instance.Challenges[i]._id == id)
                {
                    Services.GameSparks.Challenge chal = Singleton<PlayerManager>.Instance.Challenges[i];
                    LogoUrl = chal.description.ingame_picture;
                }
            }

            if (button)
            {
                // The sponsor button is only shown when there is a URL to open.
                button.gameObject.SetActive(!string.IsNullOrEmpty(SponsorUrl));
            }
            if (networkImage)
            {
                networkImage.SetupPath(LogoUrl);
                networkImage.gameObject.SetActive(!string.IsNullOrEmpty(LogoUrl));
            }
            return true;
        }
        return false;
    }

    private IEnumerator _TryRaceLogoSetup()
    {
        if (Singleton<GameplayManager>.Instance == null)
        {
            gameObject.SetActive(false);
            yield break;
        }
        coll2D = gameObject.GetComponent<BoxCollider2D>();
        if (coll2D == null)
        {
            coll2D = gameObject.AddComponent<BoxCollider2D>();
        }
        // Outside spectator mode this never succeeds, so polling continues for as long as the
        // object stays enabled.
        while (!_SetupLogo())
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void OpenSponsorUrl()
    {
        if (!string.IsNullOrEmpty(SponsorUrl))
        {
            Application.OpenURL(SponsorUrl);
        }
    }
}
