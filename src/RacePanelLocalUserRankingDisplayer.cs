/*
 * Shows one race row of the local user's ranking: race number, rank or DSQ/DNF, participant count,
 * and points multiplied by 10. Init resets the labels to "-", hides the row for a negative index
 * or missing details, and stripes the background by index.
 */
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component used to display a single race state for the Race panel.
/// </summary>
public class RacePanelLocalUserRankingDisplayer : MonoBehaviour
{
    #region Properties

    #region Labels

    [Header("Labels")]
    [SerializeField] private TextMeshProUGUI m_raceLabel;
    [SerializeField] private TextMeshProUGUI m_rankLabelValue;
    [SerializeField] private TextMeshProUGUI m_opposingPlayerNumValue;
    [SerializeField] private TextMeshProUGUI m_pointLabel;

    #endregion

    #region Images

    [Header("Images")]
    [SerializeField] private Image m_backgroundImage;
    [SerializeField] private GameObject m_separator;

    #endregion

    #endregion

    #region Private Attributes

    private RectTransform m_rectTransform;

    #endregion

    #region Unity Messages

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // Background is shown on even sibling positions, producing alternating stripes.
        m_backgroundImage.enabled = m_rectTransform.GetSiblingIndex() % 2 == 0;
    }

    #endregion

    #region Public Functions

    public void Init(
        int index = -1,
        ResponseGetChallengeUserRankingDetails.Race? raceRankingDetailsNullable = null)
    {
        // Reset runs first so any early return leaves the labels at "-".
        _Reset();

        if (index < 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        bool showRaceState = raceRankingDetailsNullable.HasValue;
        // Without details the row is hidden, but its race label is still filled below.
        if (!showRaceState)
        {
            gameObject.SetActive(false);
        }

        TranslationManager translationManager = TranslationManager.Instance;
        // Without a translation manager, every label stays "-".
        if (translationManager == null)
            return;

        // index is zero-based, so index 0 displays as race 1.
        m_raceLabel.text = $"{translationManager.Get("race")} {index + 1}";

        if (showRaceState)
        {
            ResponseGetChallengeUserRankingDetails.Race raceRankingDetails = raceRankingDetailsNullable.Value;
            // Any state other than "F" counts as not finished: "Q" shows DSQ and anything else
            // DNF, and points are still shown.
            if (raceRankingDetails.finalState != "F")
            {
                m_rankLabelValue.text = raceRankingDetails.finalState == "Q" ? "DSQ" : "DNF";
                m_opposingPlayerNumValue.text = $"{raceRankingDetails.nbPlayers} {translationManager.Get("participants")}";
                // Points are displayed ×10, e.g. 7 shows as "70".
                m_pointLabel.text = raceRankingDetails.points * 10 + "";

                return;
            }

            int finalRank = raceRankingDetails.finalRank;
            // A rank of zero or less shows "-".
            m_rankLabelValue.text = finalRank > 0 ? StringUtils.FormatRank(finalRank, translationManager) : "-";
            m_opposingPlayerNumValue.text = $"{raceRankingDetails.nbPlayers} {translationManager.Get("participants")}";
            m_pointLabel.text = raceRankingDetails.points * 10 + "";
        }

        // Index-based striping overrides the sibling-based striping set in OnEnable; DSQ/DNF rows
        // return before this point.
        if (index > -1)
            m_backgroundImage.enabled = index % 2 == 0;
    }

    public void SetSeparator()
    {
        SetSeparator(false);
    }

    /// <summary>
    /// A match (isMatch true) hides the separator, and the parameterless overload shows it.
    /// </summary>
    public void SetSeparator(bool isMatch)
    {
        m_separator.SetActive(!isMatch);
    }

    #endregion

    #region Private Functions

    private void _Reset()
    {
        m_pointLabel.text = "-";
        m_rankLabelValue.text = "-";
        m_opposingPlayerNumValue.text = "-";
        m_raceLabel.text = "-";
        m_separator.SetActive(false);
    }

    #endregion
}
