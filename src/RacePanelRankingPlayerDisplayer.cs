/*
 * Fills one row of a ranking list from one of four data sources: a qualified-player entry, a user
 * ranking, a top-ranking player or the local player's details. Each Init overload first clears the
 * row with _Reset and picks the regular or match headers with _SetHeaders. It then toggles which
 * labels are visible, writes their texts and requests the flag sprite from SpritesManager, which
 * delivers it later through _OnGetFlagSprite. The row keeps the shown user's id so OpenInfoCard
 * can open that player's card. Rows alternate their background by sibling index on enable, or by
 * an explicit index, unless a caller asked to keep it hidden.
 */
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RacePanelRankingPlayerDisplayer : MonoBehaviour
{
    [Header("Images")]
    [SerializeField] private Image m_backgroundImage;
    [SerializeField] private Image m_flagImage;
    [SerializeField] private Image m_raceCompletedImage;
    [SerializeField] private GameObject m_certifiedImage;

    [Header("Labels")]
    [SerializeField] private TextMeshProUGUI m_rankLabel;
    [SerializeField] private TextMeshProUGUI m_nameLabel;
    [SerializeField] private TextMeshProUGUI m_valueLabel;
    [SerializeField] private TextMeshProUGUI m_raceCountLabel;
    [SerializeField] private TextMeshProUGUI m_averageValueLabel;
    [SerializeField] private TextMeshProUGUI m_maxValueLabel;
    [SerializeField] private TextMeshProUGUI m_levelLabel;
    [SerializeField] private TextMeshProUGUI m_pointsLabel;
    [SerializeField] private TextMeshProUGUI m_labelValueDelta;
    [SerializeField] private TextMeshProUGUI m_labelPointsDelta;
    [SerializeField] private TextMeshProUGUI m_labelQualificationDate;

    private RectTransform m_rectTransform;
    /// <summary>
    /// Set by every Init overload except the top-player one, which keeps the value left by the
    /// previous call. While true, the alternating-background logic in OnEnable and in the
    /// top-player Init leaves the background untouched.
    /// </summary>
    private bool m_shouldKeepBackgroundHidden;

    [Header("Setup")]
    [SerializeField] private int m_nameMaxNumChars = 16;

    [Header("Headers")]
    [SerializeField] private System.Collections.Generic.List<GameObject> m_headersRegular = new System.Collections.Generic.List<GameObject>();
    [SerializeField] private System.Collections.Generic.List<GameObject> m_headersMatch = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// Holds the user id of the player shown in this row. An empty string means no player is bound,
    /// and OpenInfoCard then does nothing.
    /// </summary>
    private string IdForInfoCard = string.Empty;

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        if (!m_shouldKeepBackgroundHidden) {
            // Stripes the list by position: rows at sibling index 0, 2, 4 show the background, and
            // odd rows hide it.
            m_backgroundImage.enabled = m_rectTransform.GetSiblingIndex() % 2 == 0;
        }
    }

    /// <summary>
    /// Shows a qualified player with a date instead of a rank. The rank, value, max, points and
    /// both delta labels are hidden, and the qualification date is written with the short "d" date
    /// format. It returns false only for null data. The numRaces parameter is not read here. The
    /// level label stays blank when xp is 0 or less.
    /// </summary>
    public bool Init(ResponseGetTalririxQualified.Data data, int numRaces = 16, bool shouldKeepBackgroundHidden = false)
    {
        // The assignment inside the condition stores the flag and, only when it is true, hides the
        // background. A false value does not re-enable it; that is left to OnEnable striping.
        if ((m_shouldKeepBackgroundHidden = shouldKeepBackgroundHidden))
        {
            m_backgroundImage.enabled = false;
        }

        // The reset runs before the null check, so a row that returns false is still cleared to
        // placeholders.
        _Reset();
        _SetHeaders(false);

        if (data == null) {
            return false;
        }

        if (m_valueLabel != null) {
            m_valueLabel.gameObject.SetActive(false);
        }

        if (m_maxValueLabel != null) {
            m_maxValueLabel.gameObject.SetActive(false);
        }

        if (m_pointsLabel != null) {
            m_pointsLabel.gameObject.SetActive(false);
        }

        if (m_labelValueDelta != null) {
            m_labelValueDelta.gameObject.SetActive(false);
        }

        if (m_labelPointsDelta != null) {
            m_labelPointsDelta.gameObject.SetActive(false);
        }

        m_rankLabel.gameObject.SetActive(false);

        if (m_labelQualificationDate != null) {
            m_labelQualificationDate.gameObject.SetActive(true);
            m_labelQualificationDate.text = TimeUtils.TimeStampToDateTimeString(data.dateQualified, "d");
        }

        _SetNameField(data.name);
        if (m_certifiedImage) {
            m_certifiedImage.SetActive(data.isCertified);
        }

        IdForInfoCard = data.userId;

        if (data.country != null)
        {
            // The URL uses size "64" and the upper-cased country code. The flag stays disabled
            // from _Reset until the sprite callback arrives.
            string url = string.Format("https://static.flags-cdn.example/ressources/flags-iso/flat/{0}/{1}.png", "64", data.country.ToUpper());
            Singleton<SpritesManager>.Instance.GetSprite(url, _OnGetFlagSprite, true);
        }

        if (m_levelLabel != null) {
            m_levelLabel.text = data.xp > 0 ? data.xp.ToString() : string.Empty;
        }

        return true;
    }

    /// <summary>
    /// Binds a row to an optional user ranking entry. It returns true only when the entry exists
    /// and has a positive rank, so callers can tell whether the user is actually ranked.
    /// </summary>
    public bool Init(
        ResponseGetChallengeUserRanking.Data? userRankingDataNullable,
        int numRaces = 16,
        bool isElo = false,
        bool talririx = false,
        bool shouldKeepBackgroundHidden = false,
        bool isMatch = false
    ) {

        if ((m_shouldKeepBackgroundHidden = shouldKeepBackgroundHidden))
        {
            m_backgroundImage.enabled = false;
        }

        _Reset();
        _SetHeaders(isMatch);

        // The reset and header choice above still apply when there is no entry, leaving a cleared
        // placeholder row.
        if (!userRankingDataNullable.HasValue) {
            return false;
        }
        var userRankingData = userRankingDataNullable.Value;

        var playerDetails = Singleton<GameSparksManager>.Instance.playerDetails;
        if (userRankingData.country != null && playerDetails != null)
        {
            // For the local player, the flag comes from their DisplayedCountry rather than the
            // country stored in the ranking entry. If no player details are loaded, no flag is
            // requested at all.
            string flag = userRankingData.userId == playerDetails.UserId ? playerDetails.DisplayedCountry.ToUpper() : userRankingData.country.ToUpper();
            string url = string.Format("https://static.flags-cdn.example/ressources/flags-iso/flat/{0}/{1}.png", "64", flag);
            Singleton<SpritesManager>.Instance.GetSprite(url, _OnGetFlagSprite, true);
        }

        if (m_valueLabel != null) {
            // In talririx mode the points and points-delta labels replace the value, max and
            // value-delta labels; the two sets are always shown exclusively.
            m_valueLabel.gameObject.SetActive(!talririx);
        }

        if (m_maxValueLabel != null) {
            m_maxValueLabel.gameObject.SetActive(!talririx);
        }

        if (m_pointsLabel != null) {
            m_pointsLabel.gameObject.SetActive(talririx);
        }

        if (m_labelValueDelta != null) {
            m_labelValueDelta.gameObject.SetActive(!talririx);
        }

        if (m_labelPointsDelta != null) {
            m_labelPointsDelta.gameObject.SetActive(talririx);
        }

        if (m_labelQualificationDate != null) {
            m_labelQualificationDate.gameObject.SetActive(false);
        }

        m_rankLabel.gameObject.SetActive(true);
        // For example, rank 7 shows "7." and rank 0 or below shows "-.".
        m_rankLabel.text = (userRankingData.rank > 0 ? userRankingData.rank.ToString() : "-") + ".";

        _SetNameField(userRankingData.userName, talririx ? Constants.GetSexSymbol(userRankingData.sex) : null);
        if (m_certifiedImage) {
            m_certifiedImage.SetActive(userRankingData.isCertified);
        }

        IdForInfoCard = userRankingData.userId;

        if (m_labelValueDelta != null) {
            // Non-negative deltas get an explicit plus sign, so 5 gives "+5" and 0 gives "+0".
            // Negative values carry their own minus, so -3 gives "-3".
            m_labelValueDelta.text = string.Format("{0}{1}", userRankingData.last < 0 ? string.Empty : "+", userRankingData.last);
        }

        if (m_labelPointsDelta != null) {
            // Points deltas are stored in tenths: 25 gives "+2.5" and -15 gives "-1.5".
            m_labelPointsDelta.text = string.Format("{0}{1}", userRankingData.lastPoints < 0 ? string.Empty : "+", (userRankingData.lastPoints / 10f).ToString("0.0"));
        }

        if (m_valueLabel != null) {
            // Elo scores outside talririx are whole numbers; otherwise points are tenths, e.g. 1234
            // shows "123.4".
            m_valueLabel.text = isElo && !talririx ? ((int)userRankingData.points).ToString() : (userRankingData.points / 10f).ToString("0.0");
        }

        if (m_pointsLabel != null) {
            // The points label always uses the tenths scale, whatever isElo says.
            m_pointsLabel.text = (userRankingData.points / 10f).ToString("0.0");
        }

        if (m_raceCountLabel)
        {
            m_raceCountLabel.text = userRankingData.nbRaces.ToString();
        }

        if (m_raceCountLabel && m_raceCompletedImage)
        {
            // A player below the required race count sees the number, for example 12 of 16 shows
            // "12". Reaching or passing it swaps the number for the completed image.
            if (userRankingData.nbRaces < numRaces)
            {
                m_raceCompletedImage.enabled = false;
                m_raceCountLabel.enabled = true;
            }
            else
            {
                m_raceCompletedImage.enabled = true;
                m_raceCountLabel.enabled = false;
            }
        }

        if (m_averageValueLabel != null) {
            // In match mode this column shows the win ratio instead of the overall average, both
            // to one decimal.
            m_averageValueLabel.text = isMatch ? userRankingData.winRatio.ToString("0.0") : userRankingData.overallAvg.ToString("0.0");
        }

        if (m_maxValueLabel != null) {
            // Uses the same scale as the value label: a max of 1500 shows "1500" for Elo outside
            // talririx and "150.0" otherwise.
            m_maxValueLabel.text = isElo && !talririx ? ((int)userRankingData.max).ToString() : (userRankingData.max / 10f).ToString("0.0");
        }

        if (m_levelLabel != null) {
            m_levelLabel.text = userRankingData.xp.ToString();
        }

        return userRankingData.rank > 0;
    }

    /// <summary>
    /// Fills a row from a top-ranking entry using the same label rules as the user-ranking
    /// overload, but returns nothing. Because it does not set m_shouldKeepBackgroundHidden, the
    /// flag left by an earlier Init still governs the background.
    /// </summary>
    public void Init(ResponseGetChallengeTopRanking.Player topPlayerData, int numRaces = 16, long startDate = 0, bool isElo = false, int idx = -1, bool talririx = false, bool isMatch = false)
    {
        _Reset();
        _SetHeaders(isMatch);

        if (m_valueLabel != null)    {
            m_valueLabel.gameObject.SetActive(!talririx);
        }

        if (m_maxValueLabel != null) {
            m_maxValueLabel.gameObject.SetActive(!talririx);
        }

        if (m_pointsLabel != null) {
            m_pointsLabel.gameObject.SetActive(talririx);
        }

        if (m_labelValueDelta != null) {
            m_labelValueDelta.gameObject.SetActive(!talririx);
        }

        if (m_labelPointsDelta != null) {
            m_labelPointsDelta.gameObject.SetActive(talririx);
        }

        if (m_labelQualificationDate != null) {
            m_labelQualificationDate.gameObject.SetActive(false);
        }

        m_rankLabel.gameObject.SetActive(true);

        var playerDetails = Singleton<GameSparksManager>.Instance.playerDetails;
        if (topPlayerData.country != null && playerDetails != null)
        {
            string flag = topPlayerData.userId == playerDetails.UserId ? playerDetails.DisplayedCountry.ToUpper() : topPlayerData.country.ToUpper();
            string url = string.Format("https://static.flags-cdn.example/ressources/flags-iso/flat/{0}/{1}.png", "64", flag);
            Singleton<SpritesManager>.Instance.GetSprite(url, _OnGetFlagSprite, true);
        }

        m_rankLabel.text = (topPlayerData.rank > 0 ? topPlayerData.rank.ToString() : "-") + ".";
        _SetNameField(topPlayerData.userName, talririx ? Constants.GetSexSymbol(topPlayerData.sex) : null);
        if (m_certifiedImage) {
            m_certifiedImage.SetActive(topPlayerData.isCertified);
        }

        IdForInfoCard = topPlayerData.userId;

        if (m_labelValueDelta != null) {
            m_labelValueDelta.text = string.Format("{0}{1}", topPlayerData.last < 0 ? string.Empty : "+", topPlayerData.last);
        }
        if (m_labelPointsDelta != null) {
            m_labelPointsDelta.text = string.Format("{0}{1}", topPlayerData.lastPoints < 0 ? string.Empty : "+", (topPlayerData.lastPoints / 10f).ToString("0.0"));
        }

        if (m_valueLabel != null) {
            m_valueLabel.text = isElo && !talririx ? ((int)topPlayerData.points).ToString() : (topPlayerData.points / 10f).ToString("0.0");
        }

        if (m_pointsLabel != null) {
            m_pointsLabel.text = (topPlayerData.points / 10f).ToString("0.0");
        }

        if (m_raceCountLabel)
        {
            m_raceCountLabel.text = topPlayerData.nbRaces.ToString();
        }

        if (m_raceCountLabel && m_raceCompletedImage)
        {
            if (topPlayerData.nbRaces < numRaces)
            {
                m_raceCompletedImage.enabled = false;
                m_raceCountLabel.enabled = true;
            }
            else
            {
                m_raceCompletedImage.enabled = true;
                m_raceCountLabel.enabled = false;
            }
        }

        if (m_averageValueLabel != null) {
            m_averageValueLabel.text = isMatch ? topPlayerData.winRatio.ToString("0.0") : topPlayerData.overallAvg.ToString("0.0");
        }

        if (m_maxValueLabel != null) {
            m_maxValueLabel.text = isElo && !talririx ? ((int)topPlayerData.max).ToString() : (topPlayerData.max / 10f).ToString("0.0");
        }

        if (m_levelLabel != null) {
            m_levelLabel.text = topPlayerData.xp.ToString();
        }

        // An idx of -1 leaves the background as OnEnable set it. Any other idx stripes by list
        // position instead of sibling index, so idx 3 hides the background.
        if (idx > -1 && !m_shouldKeepBackgroundHidden) {
            m_backgroundImage.enabled = idx % 2 == 0;
        }
    }

    /// <summary>
    /// Shows the local player's own Elo data as an unranked row. The rank is always "-.", the
    /// points and maximum are written without the tenths scaling, and the average column is blank.
    /// </summary>
    public void Init(PlayerDetails playerDetails, bool talririx, bool shouldKeepBackgroundHidden = false)
    {
        if ((m_shouldKeepBackgroundHidden = shouldKeepBackgroundHidden))
        {
            m_backgroundImage.enabled = false;
        }

        _Reset();
        _SetHeaders(false);

        if (m_valueLabel != null)
        {
            m_valueLabel.gameObject.SetActive(!talririx);
        }

        if (m_maxValueLabel != null) {
            m_maxValueLabel.gameObject.SetActive(!talririx);
        }

        if (m_pointsLabel != null) {
            m_pointsLabel.gameObject.SetActive(talririx);
        }

        if (m_labelQualificationDate != null) {
            m_labelQualificationDate.gameObject.SetActive(false);
        }

        m_rankLabel.gameObject.SetActive(true);

        m_rankLabel.text = "-.";
        _SetNameField(playerDetails.DisplayName);

        IdForInfoCard = playerDetails.UserId;

        m_valueLabel.text = playerDetails.elo.points.ToString();
        if (m_pointsLabel != null) {
            m_pointsLabel.text = playerDetails.elo.points.ToString();
        }

        if (m_raceCountLabel)
        {
            // The race count is written against a fixed total of 16, for example "9/16". The same
            // 16 decides when the completed image replaces it.
            m_raceCountLabel.text = playerDetails.elo.nbRace.ToString() + "/16";
        }

        if (m_raceCountLabel && m_raceCompletedImage)
        {
            if (playerDetails.elo.nbRace < 16)
            {
                m_raceCompletedImage.enabled = false;
                m_raceCountLabel.enabled = true;
            }
            else
            {
                m_raceCompletedImage.enabled = true;
                m_raceCountLabel.enabled = false;
            }
        }

        if (m_averageValueLabel != null)
        {
            m_averageValueLabel.text = string.Empty;
        }

        m_maxValueLabel.text = playerDetails.elo.maxPoints.ToString();
        m_levelLabel.text = playerDetails.XP.level.ToString();

        // Unlike the ranking overloads, the flag here comes from the player's location country.
        if (playerDetails.Location.Country != null)
        {
            string url = string.Format("https://static.flags-cdn.example/ressources/flags-iso/flat/{0}/{1}.png", "64", playerDetails.Location.Country.ToUpper());
            Singleton<SpritesManager>.Instance.GetSprite(url, _OnGetFlagSprite, true);
        }
    }

    /// <summary>
    /// Returns the row to placeholders: no bound user, no flag, "-." rank, "-" name, value and race
    /// count, and empty date and average. It does not change label visibility; each Init sets that
    /// itself afterwards.
    /// </summary>
    private void _Reset()
    {
        IdForInfoCard = string.Empty;

        m_flagImage.sprite = null;
        m_flagImage.enabled = false;

        m_rankLabel.text = "-.";
        m_nameLabel.text = "-";

        if (m_certifiedImage != null) {
            m_certifiedImage.SetActive(false);
        }

        m_valueLabel.text = "-";

        if (m_raceCountLabel)
        {
            m_raceCountLabel.text = "-";
        }

        if (m_raceCountLabel && m_raceCompletedImage)
        {
            // Defaults to showing the race count label, with the completed image hidden.
            m_raceCompletedImage.enabled = false;
            m_raceCountLabel.enabled = true;
        }

        if (m_labelQualificationDate != null) {
            m_labelQualificationDate.text = string.Empty;
        }

        if (m_averageValueLabel != null) {
            m_averageValueLabel.text = string.Empty;
        }
    }

    private void _OnGetFlagSprite(Sprite sprite)
    {
        // This is the SpritesManager callback. The flag image becomes visible only once a sprite
        // arrives.
        m_flagImage.sprite = sprite;
        m_flagImage.enabled = true;
    }

    private void _SetNameField(string name, string sexSymbol = null)
    {
        // Truncation happens before the sex symbol is appended, so the symbol and its separating
        // space are not counted in the limit.
        if (name != null && name.Length > m_nameMaxNumChars)
        {
            name = string.Format("{0}...", name.Substring(0, m_nameMaxNumChars - 3));
        }

        if (!string.IsNullOrEmpty(sexSymbol)) {
            m_nameLabel.text = string.Format("{0} {1}", name, sexSymbol);
        }
        else {
            m_nameLabel.text = name;
        }
    }
    public void OpenInfoCard() {
        // Opens the card only when a player is bound and the PlayerInfoCardManager singleton
        // exists, using Unity's object truth test on the instance.
        if (!string.IsNullOrEmpty(IdForInfoCard) && Singleton<PlayerInfoCardManager>.Instance) {
            Singleton<PlayerInfoCardManager>.Instance.Show(IdForInfoCard);
        }
    }

    /// <summary>
    /// Shows the regular header objects and hides the match ones, or the reverse when isMatch is
    /// true. Null list entries are skipped.
    /// </summary>
    private void _SetHeaders(bool isMatch = false) {

        int count;
        GameObject obj;

        count = m_headersRegular.Count;
        for (int i = 0; i < count; ++i) {

            obj = m_headersRegular[i];
            if (obj != null) {
                obj.SetActive(!isMatch);
            }
        }

        count = m_headersMatch.Count;
        for (int i = 0; i < count; ++i) {

            obj = m_headersMatch[i];
            if (obj != null) {
                obj.SetActive(isMatch);
            }
        }
    }
}
