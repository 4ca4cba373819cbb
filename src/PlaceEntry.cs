/*
 * Fills one row of a race result list from a RaceSummaryPopup.PlayerInfo: position, name,
 * certification badge, boat level, finish time or status, interval time, flag and points. Setup
 * must run first, because it stores the player info that both SetupPoints overloads need; those
 * overloads then replace the points Setup showed. The local player's texts use highlightColor and
 * everyone else's use normalColor.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlaceEntry : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI place;
    [SerializeField]
    private TextMeshProUGUI userName;
    [SerializeField]
    private GameObject imageCertified;
    [SerializeField]
    private TextMeshProUGUI time;
    [SerializeField]
    private TextMeshProUGUI timeDiff;
    [SerializeField]
    private TextMeshProUGUI eloPoints;
    [SerializeField]
    private Image darkBackgrond;
    [SerializeField]
    private Image color;
    [SerializeField]
    private Image flag;
    [SerializeField]
    private TextMeshProUGUI boatLevel;
    [SerializeField]
    private Color highlightColor;
    [SerializeField]
    private Color normalColor;
    private RaceSummaryPopup.PlayerInfo currentPlayerInfo;

    private void Awake()
    {

    }

    /// <summary>
    /// nbPlayers defaults to 0, which hides the points block; the block is shown only for two or
    /// more players.
    /// </summary>
    public void Setup(int finishPos, RaceSummaryPopup.PlayerInfo playerInfo, bool enableDarkBG, int nbPlayers = 0)
    {
        currentPlayerInfo = playerInfo;
        if (color)
        {
            color.color = playerInfo.color;
        }
        if (flag && playerInfo.Country != null)
        {
            // The flag sprite is requested with a callback, using a URL built from a size and the
            // upper-cased country code; OnGetFlagSprite assigns and enables it.
            Singleton<SpritesManager>.Instance.GetSprite(string.Format("https://static.talriria.com/ressources/flags-iso/flat/{0}/{1}.png", "64", playerInfo.Country.ToUpper()), OnGetFlagSprite);
        }
        if (boatLevel)
        {
            var modification = Singleton<BoatStatesManager>.Instance.GetBoatModification(playerInfo.ActorId);
            var level = modification.CurrentLevel;
            // Level 0 shows the translated standard-level name, falling back to "standard"; any
            // other level shows its number.
            if (level == 0)
            {
                boatLevel.text = Singleton<TranslationManager>.Instance.Get("boat_stats_level_0_name", string.Empty, "standard");
            }
            else
            {
                boatLevel.text = level.ToString();
            }
        }
        if (place)
        {
            place.text = finishPos.ToString() + ".";
            place.color = playerInfo.isLocalPlayer ? highlightColor : normalColor;
        }
        if (userName)
        {
            userName.text = playerInfo.name;
            userName.color = playerInfo.isLocalPlayer ? highlightColor : normalColor;
        }
        if (imageCertified)
        {
            imageCertified.SetActive(playerInfo.isCertified);
        }
        float playerTime = playerInfo.finishTime;
        if (time)
        {
            switch (playerInfo.status)
            {
                case RaceSummaryPopup.PlayerStatus.Finished:
                    // Finished times are split into minutes, seconds and one tenths digit; e.g.
                    // 125.5 s gives 2, 5 and 5, shown as "02:05.5".
                    int min = (int)playerTime / 60;
                    int sec = (int)playerTime % 60;
                    int mils = (int)((playerTime - (int)playerTime) * 10);
                    time.text = min.ToString("00") + ":" + sec.ToString("00") + "." + mils.ToString("0");
                    break;
                case RaceSummaryPopup.PlayerStatus.DidNotFinish:
                    time.text = Singleton<TranslationManager>.Instance.Get("stats_dnf");
                    break;
                case RaceSummaryPopup.PlayerStatus.Disqualified:
                    time.text = Singleton<TranslationManager>.Instance.Get("stats_dsq");
                    break;
                case RaceSummaryPopup.PlayerStatus.Racing:
                    time.text = Singleton<TranslationManager>.Instance.Get("stats_rac");
                    break;
                default:
                    // Any status other than the four handled ones throws, so new statuses must be
                    // added here.
                    throw new System.ArgumentException("Not supported state");
            }
            time.color = playerInfo.isLocalPlayer ? highlightColor : normalColor;
        }
        if (timeDiff)
        {
            // The winner, or a row whose interval is not positive, repeats its time text instead
            // of a gap; this needs the time field to exist.
            if ((finishPos == 1 || playerInfo.intervalTime <= 0) && time)
            {
                timeDiff.text = time.text;
                timeDiff.gameObject.SetActive(true);
            }
            else
            {
                float chrono = playerInfo.intervalTime;
                int min = (int)chrono / 60;
                int sec = (int)chrono % 60;
                int mils = (int)((chrono - (int)chrono) * 10);
                timeDiff.text = "+ " + min.ToString("00") + ":" + sec.ToString("00") + "." + mils.ToString("0");
                // The gap, prefixed with "+ ", is shown only when both the interval and the finish
                // time are non-negative; e.g. an interval of 3.5 s shows "+ 00:03.5".
                timeDiff.gameObject.SetActive(chrono >= 0 && playerTime >= 0);
            }
            timeDiff.color = playerInfo.isLocalPlayer ? highlightColor : normalColor;
        }
        if (darkBackgrond)
        {
            darkBackgrond.enabled = enableDarkBG;
        }
        if (eloPoints)
        {
            eloPoints.transform.parent.gameObject.SetActive(nbPlayers > 1);
            eloPoints.text = playerInfo.challengePoints.ToString();
        }
    }

    /// <summary>
    /// Hides the points block first, so with fewer than two players it stays hidden. Otherwise the
    /// award is looked up by the player's LastPosition and defaults to 0 when absent; e.g. {1:10,
    /// 2:6} with LastPosition 3 shows "0".
    /// </summary>
    public void SetupPoints(System.Collections.Generic.Dictionary<int, int> pointsDef, int nbPlayers = 10)
    {
        if (eloPoints)
        {
            eloPoints.transform.parent.gameObject.SetActive(false);
        }
        if (nbPlayers < 2)
        {
            return;
        }
        if (currentPlayerInfo != null)
        {
            if (eloPoints)
            {
                int pointAwarded = 0;
                if (pointsDef.ContainsKey(currentPlayerInfo.LastPosition))
                {
                    pointAwarded = pointsDef[currentPlayerInfo.LastPosition];
                }
                eloPoints.transform.parent.gameObject.SetActive(nbPlayers > 1);
                eloPoints.text = pointAwarded.ToString();
                // A player who did not finish shows "-" in place of any points.
                if (currentPlayerInfo.status != RaceSummaryPopup.PlayerStatus.Finished)
                {
                    eloPoints.text = "-";
                }
            }
        }
    }

    /// <summary>
    /// Same display rules as the dictionary overload, with the points given directly.
    /// </summary>
    public void SetupPoints(int points, int nbPlayers = 10)
    {
        if (eloPoints)
        {
            eloPoints.transform.parent.gameObject.SetActive(false);
        }
        if (nbPlayers < 2)
        {
            return;
        }
        if (currentPlayerInfo != null)
        {
            if (eloPoints)
            {
                eloPoints.transform.parent.gameObject.SetActive(nbPlayers > 1);
                eloPoints.text = points.ToString();
                if (currentPlayerInfo.status != RaceSummaryPopup.PlayerStatus.Finished)
                {
                    eloPoints.text = "-";
                }
            }
        }
    }

    /// <summary>
    /// The flag image is enabled only once a sprite has been assigned.
    /// </summary>
    private void OnGetFlagSprite(Sprite sprite)
    {
        if (flag != null)
        {
            flag.sprite = sprite;
            flag.enabled = true;
        }
    }
}
