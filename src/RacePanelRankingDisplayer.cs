/*
 * One race cell of the race panel, showing either a rank result or a play button. Init resets the
 * cell, stores the callback and then picks a mode. Result mode applies when details exist. Play
 * mode applies when there are no details but there is a callback. The cell is hidden when neither
 * holds or the index is negative. Labels are translated in OnEnable, and a play click runs the
 * stored callback only while the cell is active.
 */
using System;
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component used to display a single race state for the Race panel.
/// </summary>
public class RacePanelRankingDisplayer : MonoBehaviour
{
    #region Properties

    #region Labels

    [Header("Labels")]
    [SerializeField] private TextMeshProUGUI m_raceLabel;
    [SerializeField] private TextMeshProUGUI m_rankLabelValue;
    [SerializeField] private TextMeshProUGUI m_rankLabelTitle;
    [SerializeField] private TextMeshProUGUI m_playLabel;

    #endregion

    #region Containers

    [Header("Containers")]
    [SerializeField] private GameObject m_rankContainer;
    [SerializeField] private GameObject m_playContainer;

    #endregion

    #region Background

    [Header("Background")]
    [SerializeField] private Image m_botLeftPart;
    [SerializeField] private Image m_botRightPart;
    [SerializeField] private Image m_rightPart;

    #endregion

    #region Color

    [Header("Color")]
    [SerializeField] private Color m_playColor;

    #endregion

    #region Button

    [Header("Button")]
    [SerializeField] private Button m_playButton;

    #endregion

    #endregion

    #region Private Attributes

    /// <summary>
    /// Gathered in Awake and enabled only in play mode, so the cursor changes only over playable
    /// cells.
    /// </summary>
    private ChangeCursorOnEnter[] m_cursorChangeComponents;

    private Action m_playCallback;

    #endregion

    #region Unity Messages

    private void Awake()
    {
        m_cursorChangeComponents = GetComponentsInChildren<ChangeCursorOnEnter>();
    }

    private void OnEnable()
    {
        // Set texts
        TranslationManager translationManager = TranslationManager.Instance;
        // Without translations, both labels are left empty.
        if (translationManager == null)
        {
            m_playLabel.text = string.Empty;
            m_rankLabelTitle.text = string.Empty;
            return;
        }

        m_playLabel.text = translationManager.Get("play");
        m_rankLabelTitle.text = translationManager.Get("ranking_place");
    }

    #endregion

    #region Public Functions

    public void Init(
        Action playCallback,
        Color challengeColor,
        int index = -1,
        ResponseGetChallengeUserRankingDetails.Race? raceRankingDetailsNullable = null)
    {
        // Reset removes earlier listeners and clears the callback, so re-initializing never stacks
        // play handlers.
        _Reset();

        m_playCallback = playCallback;

        if (index < 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        bool showRaceState = raceRankingDetailsNullable.HasValue;

        // Play mode needs a callback; with neither details nor a callback, the cell hides.
        if (!showRaceState)
        {
            if (playCallback != null)
            {
                m_botRightPart.color = m_playColor;
                m_rightPart.color = m_playColor;

                m_rankContainer.SetActive(false);
                m_playContainer.SetActive(true);

                m_botLeftPart.gameObject.SetActive(true);
                m_botRightPart.gameObject.SetActive(true);

                m_playButton.enabled = true;
                m_playButton.interactable = true;

                _SetCursorChangeCompAvailability(true);
                m_playButton.interactable = true;
                // Added after the reset, so exactly one play handler is attached per Init.
                m_playButton.onClick.AddListener(_OnButtonPlayClick);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            // Result mode tints with the challenge color and hides the bottom parts. The button
            // stays disabled from the reset.
            m_botRightPart.color = challengeColor;
            m_rightPart.color = challengeColor;

            m_rankContainer.SetActive(true);
            m_playContainer.SetActive(false);

            m_botLeftPart.gameObject.SetActive(false);
            m_botRightPart.gameObject.SetActive(false);
        }

        TranslationManager translationManager = TranslationManager.Instance;
        if (translationManager == null)
            return;

        m_raceLabel.text = $"{translationManager.Get("race")} {index + 1}";

        if (showRaceState)
        {
            ResponseGetChallengeUserRankingDetails.Race raceRankingDetails = raceRankingDetailsNullable.Value;
            if (raceRankingDetails.finalState != "F")
            {
                // DSQ/DNF also hides the rank title and halves the right part's alpha, e.g. from 1
                // to 0.5.
                m_rankLabelValue.text = raceRankingDetails.finalState == "Q" ? "DSQ" : "DNF";
                m_rankLabelTitle.gameObject.SetActive(false);

                Color color = m_rightPart.color;
                color.a = 0.5f;
                m_rightPart.color = color;
                return;
            }

            int finalRank = raceRankingDetails.finalRank;
            // A rank of zero or less shows "-".
            m_rankLabelValue.text = finalRank > 0 ? StringUtils.FormatRank(finalRank, translationManager) : "-";
        }
    }

    #endregion

    #region Private Functions

    private void _Reset()
    {
        m_rankLabelTitle.gameObject.SetActive(true);
        m_rankLabelValue.text = "-";
        m_raceLabel.text = "-";

        m_playButton.onClick.RemoveAllListeners();
        m_playButton.enabled = false;

        m_playCallback = null;

        _SetCursorChangeCompAvailability(false);
    }

    /// <summary>
    /// Null entries are skipped, and before Awake there is nothing to toggle.
    /// </summary>
    private void _SetCursorChangeCompAvailability(bool value)
    {
        if (m_cursorChangeComponents == null)
            return;

        foreach (ChangeCursorOnEnter cursorChangeComp in m_cursorChangeComponents)
        {
            if (cursorChangeComp == null)
                continue;

            cursorChangeComp.enabled = value;
        }
    }

    private void _OnButtonPlayClick()
    {
        // Clicks are ignored while the cell is inactive or has no callback.
        if (!isActiveAndEnabled || m_playCallback == null)
            return;

        m_playCallback();
    }

    #endregion
}
