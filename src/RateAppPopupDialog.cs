/*
 * Asks the player to rate the app once enough races are played, and stores the answer in player
 * prefs. It shows itself after a lobby is joined, or whenever OnRatingWanted is invoked, unless
 * the player already answered, a "later" date is still in the future, or the shop is open. Yes and
 * no end the asking for good, while later sets a date before which it stays silent.
 */
using GameSparks.Api.Responses;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RateAppPopupDialog : SimplePopupDialog<RateAppPopupDialog>
{
    public struct RateKeys
    {
        /// <summary>
        /// Set to 1 on confirm and 2 on refusal; ShouldShowUp treats any value above 0 as answered.
        /// </summary>
        public static string HasRatedKey = "HasRatedApp";
        /// <summary>
        /// Unix time in seconds before which the popup stays silent; the default 0 never blocks.
        /// </summary>
        public static string AskRateDateKey = "AskRateDateApp";
    }

    public static System.Action<bool> OnRatingWanted;

    [SerializeField] protected Button confirmButton = null;
    [SerializeField] protected Button noButton = null;
    [SerializeField] protected Button laterButton = null;

    [SerializeField] protected int minNbRaceToShow = 10;
    [SerializeField] protected float showPopupDelay = 1.5f;
    [SerializeField] protected int laterDelayInHours = 72;

    bool isShowing = false;

    protected override void OnAwake()
    {
        blocking = false;
        // The static action lets other code request the popup; OnDestroy removes this
        // subscription.
        OnRatingWanted += Show;
    }

    IEnumerator Start()
    {
        // Subscribes only once the network manager exists, checking again each frame until then.
        yield return new WaitWhile(() => NetworkManager.Instance == null);
        NetworkManager.Instance.OnLobbyJoined += OnLobbyJoined;
    }
    void OnLobbyJoined(bool isAvailable)
    {
        // isShowing stops a second lobby join from starting another delayed show while one is
        // pending.
        if(isAvailable && !isShowing)
        {
            StartCoroutine(DelayedShow());
        }
    }

    public bool PassTest()
    {
        if(GameSparksManager.Instance == null)
        {
            return false;
        }

        // For example, with the default of 10, a player with 9 races is never asked.
        return GameSparksManager.Instance.playerDetails.elo.nbRace >= minNbRaceToShow;
    }

    IEnumerator DelayedShow(bool force = false)
    {
        isShowing = true;
        yield return new WaitUntil(() => GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null);
        if (PassTest())
        {
            yield return new WaitForSeconds(showPopupDelay);
            Show(force);
        }
        isShowing = false;
    }

    public void Show(bool force = false)
    {
        CurrenciesManager currencyManager = CurrenciesManager.Instance;
        if (!Visible)
        {
            if (ShouldShowUp() || force)
            {
                // The popup stays hidden while the shop is open; a missing currencies manager does
                // not block it.
                if (currencyManager == null || !currencyManager.IsShopOpen)
                {
                    SetButton(confirmButton, confirmRating);
                    SetButton(noButton, noRating);
                    SetButton(laterButton, laterRating);
                    SoundsManager.Instance.PlaySound(SoundAction.Popup);

                    base.Show();
                }
            }
        }
    }

    bool ShouldShowUp()
    {
        if (PlayerPrefs.GetInt(RateKeys.HasRatedKey, 0) > 0)
            return false;

        if(PlayerPrefs.GetInt(RateKeys.AskRateDateKey, 0) > TimeUtils.UnixTimeStampNowInSecs)
        {
            return false;
        }

        return true;
    }

    private void confirmRating()
    {
        Application.OpenURL(Constants.MARKET_URL);
        PlayerPrefs.SetInt(RateKeys.HasRatedKey, 1);
        Hide();
    }

    private void noRating()
    {
        PlayerPrefs.SetInt(RateKeys.HasRatedKey, 2);
        Hide();
    }

    private void laterRating()
    {
        // For example, the default 72 hours adds 259200 seconds to the current time.
        int popupshow = (int)TimeUtils.UnixTimeStampNowInSecs + (laterDelayInHours * 3600);
        PlayerPrefs.SetInt(RateKeys.AskRateDateKey, popupshow);
        Hide();
    }

    public void OnAvoidPopup()
    {
        laterRating();
    }

    private void OnDestroy()
    {
        OnRatingWanted -= Show;
        if (NetworkManager.Instance != null)
            NetworkManager.Instance.OnLobbyJoined -= OnLobbyJoined;
        StopAllCoroutines();
    }
}
