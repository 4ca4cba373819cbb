/*
 * Drives a lobby ranking panel for one challenge. After Show, it fetches a page of the top
 * ranking, then the local user's ranking, then the user's per-race details, and renders them into
 * pooled row displayers. Each response comes either from a static one-minute cache or from
 * GameSparksManager. The three fetches are chained through callbacks, and each callback stops if
 * the panel is no longer shown. The chain ends in _OnLoaded, which clears the loading state and
 * decides whether the general or the personal panel is visible. A toggle and a dropdown switch
 * between the world ranking and a national section keyed by the selected MNAInfo, pagination
 * buttons move the page index and re-request, and Update rebuilds the personal view whenever the
 * challenge opens or closes while shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TMPro;
using Services.GameSparks;
using GameSparks.Core;

/// <summary>
/// Many serialized references are used without a null check (for example m_labelTitle,
/// m_loadingIconGameObject, m_paginationContainer and the page buttons), so they must be assigned
/// in the inspector; the others are optional and guarded.
/// </summary>
public class LobbyMenuRanking : MonoBehaviour
{
    /// <summary>
    /// One cache entry, keyed by challenge id, page number and national section, with three
    /// response slots filled independently. Because it is a struct, a changed copy must be written
    /// back into the list, as _SetCachedRequestResult does.
    /// </summary>
    private struct CachedRequestRanking
    {
        public int ChallengeId;
        /// <summary>
        /// Set one minute ahead whenever a previously empty slot is filled; replacing a filled slot
        /// leaves it unchanged.
        /// </summary>
        public DateTime Expiration;
        /// <summary>
        /// Zero-based page index for top-ranking entries; -1 for user ranking and details entries,
        /// and for top rankings that came without pagination.
        /// </summary>
        public int PageNumber;
        /// <summary>
        /// Country of the selected MNA in national mode, otherwise the country of a default
        /// MNAInfo.
        /// </summary>
        public string nationalSection; 
        public ResponseGetChallengeTopRanking TopRanking;
        public ResponseGetChallengeUserRanking UserRanking;
        public ResponseGetChallengeUserRankingDetails UserRankingDetails;
    }
    
    /// <summary>
    /// NONE is used by _SetCachedRequestResult to find an entry with the matching key whichever of
    /// its slots are filled.
    /// </summary>
    private enum CachedRequestType
    {
        NONE,
        topRanking,
        userRanking,
        userRankingDetails
    }

    /// <summary>
    /// Count is not a real panel; it is the number of panels, used for wraparound by the previous
    /// and next buttons.
    /// </summary>
    public enum Panel
    {
        General,
        Personal,
        Count
    }

    public static int EntryCount = 20;

    [Header("Challenge Display")]
    [SerializeField] private LobbyMenuRace m_raceEventDisplayer;
    [SerializeField] private LobbyMenuRace m_racePermanentDisplayer;

    [Header("Panel Display Common")]
    [SerializeField] private TextMeshProUGUI m_labelTitle;
    [SerializeField] private TextMeshProUGUI m_labelHypen;
    [SerializeField] private TextMeshProUGUI m_labelSubtitle;
    [SerializeField] private GameObject m_loadingIconGameObject;

    [Header("Panel Display General")]
    [SerializeField] private GameObject m_generalRankingContainer;
    [SerializeField] private GameObject m_personalRankingContainer;
    [SerializeField] private GameObject m_emptyPersonalRankingContainer;
    [SerializeField] private RectTransform m_generalRankingListContent;
    [SerializeField] private ScrollRect m_generalRankingListScrollRect;
    [SerializeField] private Slider m_generalRankingListSlider;
    [SerializeField] private RacePanelRankingPlayerDisplayer m_generalRankingLocalPlayerDisplayer;
    /// <summary>
    /// Row pool rebuilt in Show from the list content's children; entry 0 is the template cloned
    /// when a page needs more rows.
    /// </summary>
    private List<RacePanelRankingPlayerDisplayer> m_generalRankingDisplayers;

    [Header("Panel Display Personal")]
    [SerializeField] private TextMeshProUGUI m_labelPointTitle;
    [SerializeField] private TextMeshProUGUI m_labelRankTitle;
    [SerializeField] private TextMeshProUGUI m_labelRewardTitle;
    [SerializeField] private TextMeshProUGUI m_labelPointValue;
    [SerializeField] private TextMeshProUGUI m_labelRankValue;
    [SerializeField] private TextMeshProUGUI m_labelRewardValue;
    [SerializeField] private RectTransform m_personalRankingListContent;
    [SerializeField] private ScrollRect m_personalRankingListScrollRect;
    [SerializeField] private Slider m_personalRankingListSlider;
    /// <summary>
    /// Same pooling as the general rows: two-race rows used when a general ranking container
    /// exists.
    /// </summary>
    private List<RacePanelRankingDisplayerRow> m_personalRankingDisplayers;
    /// <summary>
    /// Rows with one race each, newest first, used when there is no general ranking container.
    /// </summary>
    private List<RacePanelLocalUserRankingDisplayer> m_personalLocalUserRankingDisplayers;

    [Header("PriceButton")]
    [SerializeField] private GameObject priceButton;
    [SerializeField] private TextMeshProUGUI priceButtonText;

    [Header("Buttons")]
    [SerializeField] private GameObject m_nextPreviousButtonsContainer;

    [SerializeField] private UnityEngine.UI.Button m_playButton;
    [SerializeField] private UnityEngine.UI.Button m_podiumButton;
    [SerializeField] private UnityEngine.UI.Button m_playerHistoryButton;
    [SerializeField] private UnityEngine.UI.Button m_cameraButton;
    [SerializeField] private UnityEngine.UI.Button m_infoButton;
    [Header("Ranking Buttons")]
    [SerializeField] private GameObject tabsContainer;
    [SerializeField] private Toggle worldTALRIRIXToggle;
    [SerializeField] private Toggle countryTALRIRIXToggle;
    [SerializeField] private Dropdown countryTALRIRIXDropdown;
    [SerializeField] private Image leagueIcon;
    [SerializeField] private Image countryIcon;
    [Header("Pagination")]
    [SerializeField] private SpriteSwapButton m_btnPageNext;
    [SerializeField] private SpriteSwapButton m_btnPagePrevious;
    [SerializeField] private TextMeshProUGUI m_labelPageNumber;
    [SerializeField] private GameObject m_paginationContainer;
    /// <summary>
    /// When set, pagination is hidden in the personal empty-state paths and shown only while the
    /// empty container is active.
    /// </summary>
    [SerializeField] private bool m_shouldHidePaginationIfEmpty;

    /// <summary>
    /// True from Show until OnDisable; every response callback checks it and drops late responses.
    /// </summary>
    private bool m_isShown;
    /// <summary>
    /// True from _RequestRankings until _OnLoaded; Update and panel switching wait on it.
    /// </summary>
    private bool m_isLoading;

    private LobbyMenuScreen.RaceInfo m_raceInfos;
    /// <summary>
    /// Stays null until a user ranking response holds an entry for the current challenge.
    /// </summary>
    private ResponseGetChallengeUserRanking.Data? m_userRankingData;
    private ResponseGetChallengeUserRankingDetails m_userRankingDetails;
    private Panel m_currentPanel;
    /// <summary>
    /// Last availability computed by _UpdatePersonalRanking, compared each frame to detect the
    /// challenge opening or closing.
    /// </summary>
    private bool m_previousChallengeAvailabilityStatus;
    private Action<int> m_playCallback;

    /// <summary>
    /// Static, so shared by every instance; emptied by ClearCachedRequest, which OnDestroy of any
    /// instance calls.
    /// </summary>
    private static List<CachedRequestRanking> _CachedRequests = new List<CachedRequestRanking>();

    /// <summary>
    /// False means world ranking; true means the section of selectedMNA.
    /// </summary>
    private bool isNational;
    private MNAInfo selectedMNA;
    /// <summary>
    /// Zero-based page sent with top-ranking requests; reset to 0 by _ResetPagination.
    /// </summary>
    private int m_currentPageIndex;
    private MNAInfos MNAInfos;

    public static void ClearCachedRequest()
    {
        // Assigns a fresh list, dropping every cached entry for every challenge.
        _CachedRequests = new List<CachedRequestRanking>();
    }

    public LobbyMenuRace RaceDisplayer
    {
        get
        {
            // Nothing is displayed before Show assigns race infos.
            if(m_raceInfos == null)
            {
                return null;
            }

            // The displayer from LobbyMenuInfoManager, when it returns one, replaces the
            // serialized event displayer, so the same lookup is repeated in _Reset and
            // _InitRaceDisplayer.
            if(LobbyMenuInfoManager.GetPublicEventDisplayer())
                m_raceEventDisplayer = LobbyMenuInfoManager.GetPublicEventDisplayer();

            // The event displayer has priority; the permanent one is returned only if the event
            // one is inactive and the permanent one is active.
            if (m_raceEventDisplayer.gameObject.activeSelf)
            {
                return m_raceEventDisplayer;
            }
            if (m_racePermanentDisplayer && m_racePermanentDisplayer.gameObject.activeSelf)
            {
                return m_racePermanentDisplayer;
            }
            return null;
        }
    }


    /// <summary>
    /// Runs each time the object is activated, including the SetActive(true) inside Show, so
    /// labels, the MNA selection and the section controls are rebuilt on every show.
    /// </summary>
    void OnEnable()
    {
        //keep only score stats until rank goes back
        m_labelHypen.enabled = true;
        m_labelSubtitle.enabled = true;

        var translationManager = TranslationManager.Instance;

        // Labels are blanked when TranslationManager.Instance is null.
        if (translationManager == null)
        {
            m_labelTitle.text = string.Empty;
            m_labelSubtitle.text = string.Empty;
            m_labelPointTitle.text = string.Empty;
            m_labelRankTitle.text = string.Empty;
            m_labelRewardTitle.text = string.Empty;
            m_labelSubtitle.text = string.Empty;
        }
        else
        {
            m_labelTitle.text = translationManager.Get("ranking_new");
            m_labelSubtitle.text = translationManager.Get("lobby_info_title_challenge");

            m_labelPointTitle.text = translationManager.Get("points");
            m_labelRankTitle.text = translationManager.Get("ranking_new");
            m_labelRewardTitle.text = (translationManager.Get("reward"));
        }

        // PlayerManager.Instance is used without a null check, so it must exist before the panel
        // is enabled.
        MNAInfos = PlayerManager.Instance.MNAInfos;

        // selectedMNA is replaced only by a valid default; otherwise it keeps the value from an
        // earlier dropdown choice or enable.
        if (MNAInfos.DefaultMNA != null && MNAInfos.DefaultMNA.Value.IsValid)
        {
            selectedMNA = MNAInfos.DefaultMNA.Value;
        }

        // Every enable starts in world mode; the toggle below is set to match.
        isNational = false;

        var validMna = selectedMNA;

        // validMna only decides whether the section tabs and icons are shown; selectedMNA itself
        // is not changed here.
        if (!selectedMNA.IsValid && MNAInfos.DefaultMNA != null)
        {
            validMna = MNAInfos.DefaultMNA.Value;
        }
        
        if (validMna.IsValid)
        {
            if (tabsContainer != null)
            {
                tabsContainer.SetActive(true);
            }

            if (leagueIcon != null && !String.IsNullOrEmpty(validMna.logo))
            {
                // Loads the league logo asynchronously through a coroutine, so the icon updates
                // some frames later.
                StartCoroutine(ImageUtils.LoadAndSetToImage(validMna.logo, leagueIcon));
            }

            if (countryIcon != null)
            {
                var countryUrl = CountryHelper.GetFlagUrl(validMna.country);
                if (!String.IsNullOrEmpty(countryUrl))
                {
                    StartCoroutine(ImageUtils.LoadAndSetToImage(countryUrl, countryIcon));
                }
            }

            // World and country toggles are set to opposite values so that exactly one matches the
            // world mode set above.
            if (worldTALRIRIXToggle != null)
            {
                worldTALRIRIXToggle.isOn = !isNational;
            }

            if (countryTALRIRIXToggle != null)
            {
                // Listeners are added on every enable and removed in OnDisable.
                countryTALRIRIXToggle.onValueChanged.AddListener(SwitchTALRIRIXSection);
                // Setting isOn after adding the listener calls SwitchTALRIRIXSection(bool) only if
                // the value actually changes; OnDisable leaves the toggle off, so normally no
                // request is made here.
                countryTALRIRIXToggle.isOn = isNational;
            }

            if (countryTALRIRIXDropdown != null)
            {
                // Options are cleared first so repeated enables do not stack duplicate countries.
                countryTALRIRIXDropdown.ClearOptions();
                // The dropdown is visible only when other sections may be viewed, but is cleared
                // in either case.
                countryTALRIRIXDropdown.gameObject.SetActive(MNAInfos.CanViewOthers);
                if (MNAInfos.CanViewOthers)
                {
                    List<Dropdown.OptionData> optionList = new List<Dropdown.OptionData>();

                    if (MNAInfos.mine.IsValid)
                    {
                        // Option text is the country name, which SwitchTALRIRIXSection maps back to an
                        // MNA.
                        optionList.Add(new Dropdown.OptionData(MNAInfos.mine.country));
                    }

                    // Options follow the order of MNAInfos.others after the player's own section,
                    // and the option index is what SwitchTALRIRIXSection(int) receives.
                    for (int i = 0; i < MNAInfos.others.Count; i++)
                    {
                        optionList.Add(new Dropdown.OptionData(MNAInfos.others[i].country));
                    }

                    // AddOptions is skipped when there is nothing to add, leaving the dropdown
                    // empty.
                    if (optionList.Count > 0)
                    {
                        countryTALRIRIXDropdown.AddOptions(optionList);
                    }
                }

                // Removed again in OnDisable, so listeners do not accumulate over repeated
                // enables.
                countryTALRIRIXDropdown.onValueChanged.AddListener(SwitchTALRIRIXSection);
            }
        }
        else
        {
            // Without any valid MNA, section switching is hidden and the panel stays in world
            // mode.
            if (tabsContainer != null)
            {
                tabsContainer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Dropdown handler. The selection is reset before validation, so an out-of-range index or a
    /// country without a matching MNA leaves selectedMNA reset and requests nothing.
    /// </summary>
    public void SwitchTALRIRIXSection(int leagueIdx)
    {
        selectedMNA.Reset();
        if (leagueIdx >= 0 && leagueIdx < countryTALRIRIXDropdown.options.Count)
        {
            var optionData = countryTALRIRIXDropdown.options[leagueIdx];
            // Trimmed so surrounding whitespace in the option text does not prevent the country
            // lookup.
            var countryName = optionData.text.Trim();

            var extMNA = MNAInfos.GetInfoFromCountry(countryName);
            if(extMNA != null)
            {
                if(countryTALRIRIXToggle != null)
                {
                    // The toggle is turned on without firing the bool handler, so the rankings
                    // are requested only once, below, after the selected MNA is assigned.
                    countryTALRIRIXToggle.SetIsOnWithoutNotify(true);
                }

                // Assigned before _RequestRankings so the national cache key and request use this
                // country.
                selectedMNA = extMNA.Value;
                
                if (leagueIcon != null && !String.IsNullOrEmpty(selectedMNA.logo))
                {
                    StartCoroutine(ImageUtils.LoadAndSetToImage(selectedMNA.logo, leagueIcon));
                }

                isNational = true;
                _RequestRankings();
            }
        }
    }

    /// <summary>
    /// Toggle handler: true requests the section of the current selectedMNA, false the world
    /// ranking; in both cases the page index stays as it is.
    /// </summary>
    private void SwitchTALRIRIXSection(bool isNational)
    {
        this.isNational = isNational;
        _RequestRankings();
    }

    void OnDisable()
    {
        // Clearing m_isShown makes any pending ranking callbacks return without touching the UI.
        m_isShown = false;
        m_isLoading = false;
        m_currentPanel = Panel.General;
        m_playCallback = null;

        // A slider value of 0 maps to the top of each list; calling the handlers applies that to
        // the scroll rects so the next show starts at the top.
        m_generalRankingListSlider.normalizedValue = 0f;
        m_personalRankingListSlider.normalizedValue = 0f;
        OnGeneralRankingSliderValueChanged();
        OnPersonalRankingSliderValueChanged();

        isNational = false;

        // The listener is removed before isOn is cleared, so turning the toggle off here makes no
        // request.
        if (countryTALRIRIXToggle != null)
        {
            countryTALRIRIXToggle.onValueChanged.RemoveListener(SwitchTALRIRIXSection);
            countryTALRIRIXToggle.isOn = false;
        }
        if (countryTALRIRIXDropdown != null)
        {
            countryTALRIRIXDropdown.onValueChanged.RemoveListener(SwitchTALRIRIXSection);
        }

    }

    void OnDestroy()
    {
        // Empties the static cache for all instances, not only for this one.
        ClearCachedRequest();
    }

    void Update()
    {
        // Nothing is rebuilt while a request chain is running; _OnGetChallengeUserRankingDetails
        // does the forced rebuild at its end.
        if (m_isLoading)
        {
            return;
        }

        if (m_personalRankingContainer == null)
        {
            return;
        }

        // Without shouldForce this returns early unless the challenge availability changed, so
        // rows are rebuilt only when the challenge opens or closes while shown.
        _UpdatePersonalRanking();
    }

    /// <summary>
    /// Entry point: resets the panel, shows the race displayer and starts the ranking request
    /// chain. shouldForce re-runs everything even when already shown.
    /// </summary>
    public void Show(LobbyMenuScreen.RaceInfo raceInfos, Action<int> playCallback = null, bool shouldForce = false)
    {
        if(raceInfos == null)
        {
            return;
        }

        // A second Show while shown is ignored unless forced, so callers must pass shouldForce to
        // switch challenges.
        if(m_isShown && !shouldForce)
        {
            return;
        }

        // The callback is replaced before the loading check, so a forced Show for the challenge
        // already loading only swaps the callback.
        m_playCallback = playCallback;

        if (m_isLoading)
        {
            if(m_raceInfos != null && m_raceInfos.challengeId == raceInfos.challengeId)
            {
                return;
            }
        }

        // MNAInfos is the value stored by OnEnable; section tabs are shown only for TALRIRIX races
        // that are not play-offs.
        if(tabsContainer != null && MNAInfos.IsValid)
        {
            tabsContainer.gameObject.SetActive(raceInfos.isTALRIRIX && !raceInfos.isPlayOff);
        }

        // Inactive children are included so rows cloned during earlier shows are reused instead of
        // cloned again.
        m_generalRankingDisplayers = new List<RacePanelRankingPlayerDisplayer>(m_generalRankingListContent.GetComponentsInChildren<RacePanelRankingPlayerDisplayer>(includeInactive: true));
        m_personalRankingDisplayers = new List<RacePanelRankingDisplayerRow>(m_personalRankingListContent.GetComponentsInChildren<RacePanelRankingDisplayerRow>(includeInactive: true));
        m_personalLocalUserRankingDisplayers = new List<RacePanelLocalUserRankingDisplayer>(m_personalRankingListContent.GetComponentsInChildren<RacePanelLocalUserRankingDisplayer>(includeInactive: true));
        m_nextPreviousButtonsContainer.SetActive(false);

        // _Reset clears m_raceInfos, so it has to run before the new race infos are assigned.
        _Reset(); 

        m_raceInfos = raceInfos;

        m_isShown = true;

        if(priceButton && priceButtonText)
        {
            // For example a price of 50 shows "-50"; a price of 0 or less hides the button.
            if(m_raceInfos.nextRacePrice > 0)
            {
                priceButton.SetActive(true);
                priceButtonText.text = "-" + m_raceInfos.nextRacePrice.ToString();
            }
            else
            {
                priceButton.SetActive(false);
            }
        }

        if (m_generalRankingContainer)
        {
            m_generalRankingContainer.SetActive(false);
        }
        else
        {
            // Without a general container only the personal panel can exist; _OnLoaded keeps it
            // selected.
            m_currentPanel = Panel.Personal;
        }

        if (m_personalRankingContainer != null)
        {
            m_personalRankingContainer.SetActive(false);
        }

        if(m_emptyPersonalRankingContainer != null)
        {
            m_emptyPersonalRankingContainer.SetActive(false);
        }

        // Activating the object runs OnEnable here if it was inactive, before the race displayer
        // is set up.
        gameObject.SetActive(true);

        // Returns without requesting rankings only when m_raceInfos is null, which the earlier
        // guard already rules out.
        if (!_InitRaceDisplayer())
        {
            return;
        }

        _RequestRankings();
    }

    public void Hide(bool shouldReset = false)
    {
        // Deactivating runs OnDisable, which marks the panel hidden so in-flight responses are
        // ignored.
        gameObject.SetActive(false);

        if (shouldReset)
        {
            // Also hides the race displayers and clears the race infos and ranking data.
            _Reset();
        }
    }

    public void OnBtnPreviousClick()
    {
        if(!m_isShown)
        {
            return;
        }

        // Steps backwards with wraparound: from General (0) the value -1 becomes Count - 1, that
        // is Personal.
        int value = (int)m_currentPanel - 1;

        if (value < 0)
        {
            value = (int)Panel.Count - 1;
        }

        m_currentPanel = (Panel)value;

        // The new panel is stored but shown only when _OnLoaded runs at the end of the current
        // load.
        if (m_isLoading)
        {
            return;
        }

        // Re-applies the panel without new requests; true keeps the navigation buttons available.
        _OnLoaded(true);
    }

    public void OnBtnNextClick()
    {
        if (!m_isShown)
        {
            return;
        }

        // Steps forward with wraparound: from Personal (1) the value 2 reaches Count and becomes
        // General (0).
        int value = (int)m_currentPanel + 1;

        if (value >= (int)Panel.Count)
        {
            value = 0;
        }

        m_currentPanel = (Panel)value;

        if (m_isLoading)
        {
            return;
        }

        _OnLoaded(true);
    }

    public void OnGeneralRankingSliderValueChanged()
    {
        // The slider runs top to bottom while the scroll rect runs bottom to top, so the value is
        // inverted: a slider at 0.25 scrolls to 0.75. The clamps below keep it in 0 to 1.
        float verticalNormalizedPosition = 1f - m_generalRankingListSlider.normalizedValue;

        if(verticalNormalizedPosition < 0f)
        {
            verticalNormalizedPosition = 0f;
        }
        else if(verticalNormalizedPosition > 1f)
        {
            verticalNormalizedPosition = 1f;
        }

        m_generalRankingListScrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
    }

    public void OnGeneralScrollRectValueChanged()
    {
        // Inverse of the slider handler, so that scrolling the list moves the slider: a scroll
        // position of 0.75 gives a slider value of 0.25.
        float normalizedValue = 1f - m_generalRankingListScrollRect.verticalNormalizedPosition;

        if (normalizedValue < 0f)
        {
            normalizedValue = 0f;
        }
        else if (normalizedValue > 1f)
        {
            normalizedValue = 1f;
        }

        m_generalRankingListSlider.normalizedValue = normalizedValue;
    }

    public void OnPersonalRankingSliderValueChanged()
    {
        // Same inversion and clamping as the general list, for the personal list.
        float verticalNormalizedPosition = 1f - m_personalRankingListSlider.normalizedValue;

        if (verticalNormalizedPosition < 0f)
        {
            verticalNormalizedPosition = 0f;
        }
        else if (verticalNormalizedPosition > 1f)
        {
            verticalNormalizedPosition = 1f;
        }

        m_personalRankingListScrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
    }

    public void OnPersonalScrollRectValueChanged()
    {
        // Mirrors OnGeneralScrollRectValueChanged for the personal list.
        float normalizedValue = 1f - m_personalRankingListScrollRect.verticalNormalizedPosition;

        if (normalizedValue < 0f)
        {
            normalizedValue = 0f;
        }
        else if (normalizedValue > 1f)
        {
            normalizedValue = 1f;
        }

        m_personalRankingListSlider.normalizedValue = normalizedValue;
    }

    /// <summary>
    /// Returns the panel to its pre-Show state: page 0, all rows hidden, race displayers hidden,
    /// race infos and ranking data cleared, and default values in the personal labels.
    /// </summary>
    private void _Reset()
    {
        _ResetPagination();

        _ResetDisplayers();

        m_generalRankingLocalPlayerDisplayer.gameObject.SetActive(false);

        // Refreshed from LobbyMenuInfoManager so that the displayer being hidden is the one
        // RaceDisplayer would return.
        if (LobbyMenuInfoManager.GetPublicEventDisplayer())
            m_raceEventDisplayer = LobbyMenuInfoManager.GetPublicEventDisplayer();
        
        m_raceEventDisplayer.gameObject.SetActive(false);

        if (m_racePermanentDisplayer)
        {
            m_racePermanentDisplayer.gameObject.SetActive(false);
        }

        m_raceInfos = null;
        m_userRankingData = null;
        m_userRankingDetails = null;

        // Defaults shown until a user ranking arrives: no points, no rank, no reward.
        m_labelPointValue.text = "0.0";
        m_labelRankValue.text = "-";
        m_labelRewardValue.text = "0";

        if (m_personalRankingContainer != null)
        {
            m_personalRankingContainer.SetActive(false);
        }

        if(m_emptyPersonalRankingContainer != null)
        {
            m_emptyPersonalRankingContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Only hides rows; rows are reactivated or re-initialised when the next response is rendered.
    /// Null entries, such as destroyed objects, are skipped.
    /// </summary>
    private void _ResetDisplayers()
    {
        int i, l;
        GameObject obj;
        RacePanelRankingPlayerDisplayer generalRankingDisplayer;
        RacePanelRankingDisplayerRow personalRankingDisplayer;
        RacePanelLocalUserRankingDisplayer personalLocalUserRankingDisplayer;

        // A null list, as before the first Show, counts as zero rows.
        for (i = 0, l = (m_generalRankingDisplayers != null ? m_generalRankingDisplayers.Count : 0); i < l; ++i)
        {
            generalRankingDisplayer = m_generalRankingDisplayers[i];
            if(generalRankingDisplayer == null)
            {
                continue;
            }

            obj = generalRankingDisplayer.gameObject;
            obj.SetActive(false);
        }

        for (i = 0, l = (m_personalRankingDisplayers != null ? m_personalRankingDisplayers.Count : 0); i < l; ++i)
        {
            personalRankingDisplayer = m_personalRankingDisplayers[i];
            if (personalRankingDisplayer == null)
            {
                continue;
            }

            obj = personalRankingDisplayer.gameObject;
            obj.SetActive(false);
        }

        for (i = 0, l = (m_personalLocalUserRankingDisplayers != null ? m_personalLocalUserRankingDisplayers.Count : 0); i < l; ++i)
        {
            personalLocalUserRankingDisplayer = m_personalLocalUserRankingDisplayers[i];
            if (personalLocalUserRankingDisplayer == null)
            {
                continue;
            }

            obj = personalLocalUserRankingDisplayer.gameObject;
            obj.SetActive(false);
        }

        if (m_emptyPersonalRankingContainer != null)
        {
            m_emptyPersonalRankingContainer.SetActive(false);
        }

        if(m_generalRankingLocalPlayerDisplayer != null)
        {
            m_generalRankingLocalPlayerDisplayer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// First step of the chain: top ranking, then user ranking, then details, and finally
    /// _OnLoaded. Requires m_raceInfos to be set.
    /// </summary>
    private void _RequestRankings()
    {
        m_isLoading = true;

        m_loadingIconGameObject.SetActive(true);

        // Cleared so a rank from an earlier section or page is not shown if the new user ranking
        // has no entry for this challenge.
        m_userRankingData = null;

        // Rows are hidden while loading; rows not used by the new page remain hidden afterwards.
        _ResetDisplayers();

        // World requests use the default MNAInfo, whose country is both the request's section and
        // the cache key.
        var selectedMNALocal = isNational ? selectedMNA : default(MNAInfo);

        // The top ranking is cached per page, so returning to a page within a minute reuses its
        // response.
        CachedRequestRanking? cachedRequest = _CheckIfRequestIsCached(m_raceInfos.challengeId, CachedRequestType.topRanking, m_currentPageIndex, selectedMNALocal.country);

        if (cachedRequest != null)
        {
            // A cached response goes through the same handler as a live one, synchronously inside
            // this call.
            _OnGetChallengeTopRanking(cachedRequest.Value.TopRanking);

        }
        else
        {
            // The response arrives later through _OnGetChallengeTopRanking, which ignores it if
            // the panel was hidden meanwhile.
            GameSparksManager.Instance.GetChallengeTopRankingWithPagination(_OnGetChallengeTopRanking, m_raceInfos.challengeId, m_currentPageIndex, selectedMNALocal.country,
                m_raceInfos.isMatch);
        }
    }

    private void _OnGetChallengeTopRanking(ResponseGetChallengeTopRanking response)
    {
        // Set the callback only if still shown
        if (!m_isShown)
        {
            return;
        }

        // With no response or an error, the empty-state text explains why: "too late" once the end
        // timestamp is set and passed, otherwise "too early".
        if (response == null || response.HasError)  // could be empty if local user does not have score available
        {
            Debug.LogWarning("has error and can't proceed further, setting value");

            TranslationManager translationManager = TranslationManager.Instance;

            if (translationManager != null)
            {
                TextMeshProUGUI textMeshProUGUI = m_emptyPersonalRankingContainer.GetComponentInChildren<TextMeshProUGUI>();

                if (textMeshProUGUI != null)
                {
                    textMeshProUGUI.text =
                        (translationManager != null && m_raceInfos != null)
                            ? translationManager.Get(
                                TimeUtils.UnixTimeStampNowByTicks >= m_raceInfos.EndTS && m_raceInfos.EndTS > 0
                                    ? "challenge_no_ranking_too_late"
                                    : "challenge_no_ranking_too_early"
                            )
                            : null;
                }
            }
        }

        // A null pagination hides the page controls.
        var pagination = response != null ? response.Pagination : null;
        _UpdatePagination(pagination);

        PlayerManager playerManager = PlayerManager.Instance;

        MNAInfo selectedMNALocal = isNational ? selectedMNA : default(MNAInfo);

        
        // A null response, a missing PlayerManager or missing race infos end the chain through
        // _OnLoaded(false) without caching anything.
        if (_InitGeneralRankingDisplay(response != null && playerManager != null && m_raceInfos != null ? response : null))
        {
            // Stored under CurrentPageNumber - 1, which matches the zero-based m_currentPageIndex
            // used for lookup: page number 1 is stored as 0. Without pagination it is stored under
            // -1.
            _SetCachedRequestResult(m_raceInfos.challengeId, CachedRequestType.topRanking, response,
                pagination != null
                    ? pagination.CurrentPageNumber - 1
                : - 1,
                selectedMNALocal.country
                );


            // User ranking and details are cached under page -1, so moving between pages reuses
            // them instead of requesting them again.
            CachedRequestRanking? cachedRequest = _CheckIfRequestIsCached(m_raceInfos.challengeId,
                CachedRequestType.userRanking, -1, selectedMNALocal.country);

            if (cachedRequest != null)
            {
                _OnGetChallengeUserRanking(cachedRequest.Value.UserRanking);

            }
            else
            {
                GameSparksManager.Instance.GetChallengeUserRanking(_OnGetChallengeUserRanking,
                    m_raceInfos.challengeId, null, selectedMNALocal.country, m_raceInfos.isMatch);
            }
        }
        else
        {
            _OnLoaded(false);
        }
    }

    /// <summary>
    /// Second step: picks the entry for this challenge, caches the response if valid, then asks for
    /// the details.
    /// </summary>
    private void _OnGetChallengeUserRanking(ResponseGetChallengeUserRanking response)
    {
        // Set the callback only if still shown
        if (!m_isShown || m_raceInfos == null)
        {
            return;
        }

        MNAInfo selectedMNALocal = isNational ? selectedMNA : default(MNAInfo);

        if (response != null && response.IsValid)
        {
            // Responses can hold several challenges; the first entry with a matching id is used,
            // and without one m_userRankingData stays null.
            for (int i = 0, l = response.data != null ? response.data.Length : 0; i < l; ++i)
            {
                ResponseGetChallengeUserRanking.Data rankingData = response.data[i];
                if (rankingData.challengeId == m_raceInfos.challengeId)
                {
                    m_userRankingData = rankingData;
                    break;
                }
            }


            // Only valid responses are cached; the details are requested whether or not this
            // response was valid.
            _SetCachedRequestResult(m_raceInfos.challengeId, CachedRequestType.userRanking, response, - 1, selectedMNALocal.country);

        }

        // We need to have details in order to be able to display the race infos
        CachedRequestRanking? cachedRequest = _CheckIfRequestIsCached(m_raceInfos.challengeId, CachedRequestType.userRankingDetails, - 1, selectedMNALocal.country);

        if (cachedRequest != null)
        {
            _OnGetChallengeUserRankingDetails(cachedRequest.Value.UserRankingDetails);

        }
        else
        {
            GameSparksManager.Instance.GetChallengeUserRankingDetails(_OnGetChallengeUserRankingDetails,
                m_raceInfos.challengeId);
        }
    }

    /// <summary>
    /// Last step: caches non-null details, stores them, forces a personal rebuild and finishes the
    /// load.
    /// </summary>
    private void _OnGetChallengeUserRankingDetails(ResponseGetChallengeUserRankingDetails response)
    {
        // Set the callback only if still shown
        if (!m_isShown || m_raceInfos == null)
        {
            return;
        }

        if (response != null)
        {
            MNAInfo selectedMNALocal = isNational ? selectedMNA : default(MNAInfo);

            _SetCachedRequestResult(m_raceInfos.challengeId, CachedRequestType.userRankingDetails, response, - 1, selectedMNALocal.country);
        }

        // Assigned even when null; _UpdatePersonalRanking then returns false and the load ends as
        // a failure.
        m_userRankingDetails = response;

        _OnLoaded(_UpdatePersonalRanking(true));
    }

    /// <param name="shouldForce">This parameter allows updating even if the current state of the challenge availability did not change.</param>
    /// <returns>If successful true, otherwise false</returns>
    private bool _UpdatePersonalRanking(bool shouldForce = false)
    {
        // Set the callback only if still shown
        if (!m_isShown || m_raceInfos == null)
        {
            // Also guards the per-frame calls from Update between loads.
            return false;
        }

        Color raceColor = m_raceInfos.color;
        int personalRankingDisplayersCount = 0;

        if (m_personalRankingContainer != null)
        {
            long endRaceTimeStamp = m_raceInfos.EndTS;
            long startRaceTimeStamp = m_raceInfos.StartTS;
            bool isChallengeAvailable = true;

            // The challenge counts as available unless both timestamps are positive; then it is
            // available from the start inclusive to the end exclusive, compared in the unit of
            // TimeUtils.UnixTimeStampNowByTicks.
            if (endRaceTimeStamp > 0 && startRaceTimeStamp > 0)
            {
                long currentUnixTimeStampInMilliseconds = TimeUtils.UnixTimeStampNowByTicks;

                isChallengeAvailable = (currentUnixTimeStampInMilliseconds >= startRaceTimeStamp && currentUnixTimeStampInMilliseconds < endRaceTimeStamp);
            }

            // Unforced calls from Update stop here while availability is unchanged, returning
            // false.
            if (!shouldForce && m_previousChallengeAvailabilityStatus == isChallengeAvailable)
            {
                return false;
            }

            m_previousChallengeAvailabilityStatus = isChallengeAvailable;

            if (m_userRankingData != null)
            {


                var userRankingData = m_userRankingData.Value;
                int rank = userRankingData.rank;

                // Points are shown with one decimal: 12.34 becomes 123.4, rounds to 123 and shows
                // "12.3".
                m_labelPointValue.text = (Mathf.Round(userRankingData.points * 10) / 10f).ToString("0.0");
                // A rank of zero or less means not ranked and shows "-".
                m_labelRankValue.text = (rank > 0 ? StringUtils.FormatRank(rank, TranslationManager.Instance) : "-");
            }

            if (m_userRankingDetails != null)
            {

                // General ranking
                if (m_generalRankingContainer != null)
                {
                    // With a general ranking container, each personal row shows two races, and
                    // while the challenge is open one extra slot holds the play action.
                    var races = m_userRankingDetails.races;
                    int racesLength = races != null ? races.Length : 0;
                    int personalRankingDisplayersLen = m_personalRankingDisplayers != null ? m_personalRankingDisplayers.Count : 0;
                    RacePanelRankingDisplayerRow personalRankingDisplayer;

                    // Number of slots: for example 3 races while open gives 4 slots and rows at 0
                    // and 2; 2 races while open gives 3 slots and rows at 0 and 2, the second
                    // holding only the play slot.
                    int itLen = isChallengeAvailable ? (racesLength + 1) : racesLength;
                    // When closed, rows receive no play action and the extra slot is not counted.
                    System.Action playAction = isChallengeAvailable ? _OnPlayeButtonClick : default(System.Action);

                    // iterate over every 2 value
                    for (int raceIdx = 0; raceIdx < itLen; raceIdx += 2)
                    {
                        // More rows are needed than pooled: the first pooled row is cloned, so at
                        // least one row must exist under the personal list content.
                        if (personalRankingDisplayersCount >= personalRankingDisplayersLen)
                        {
                            personalRankingDisplayer = Instantiate<RacePanelRankingDisplayerRow>(m_personalRankingDisplayers[0]);
                            personalRankingDisplayer.gameObject.transform.SetParent(m_personalRankingListContent, false);
                            m_personalRankingDisplayers.Add(personalRankingDisplayer);
                            ++personalRankingDisplayersLen;
                        }
                        else
                        {
                            personalRankingDisplayer = m_personalRankingDisplayers[personalRankingDisplayersCount];
                        }

                        // Index equal to the race count: the row holds only the play slot (index
                        // -1 when closed).
                        if (raceIdx == racesLength)
                        {
                            personalRankingDisplayer.Init(playAction, raceColor, isChallengeAvailable ? raceIdx : -1, -1, null, null);
                            ++personalRankingDisplayersCount;
                        }
                        else if (raceIdx == racesLength - 1)
                        {
                            personalRankingDisplayer.Init(playAction, raceColor, raceIdx, isChallengeAvailable ? raceIdx + 1 : -1, races[raceIdx], null);
                            ++personalRankingDisplayersCount;
                        }
                        else
                        {
                            personalRankingDisplayer.Init(playAction, raceColor, raceIdx, raceIdx + 1, races[raceIdx], races[raceIdx + 1]);
                            ++personalRankingDisplayersCount;
                        }
                    }
                }
                else
                {

                    // Without a general container, one row per race is filled from the last race
                    // to the first.
                    ResponseGetChallengeUserRankingDetails.Race[] races = m_userRankingDetails.races;
                    int racesLength = races != null ? races.Length : 0;
                    int localUserRankingDisplayersLen = m_personalLocalUserRankingDisplayers != null ? m_personalLocalUserRankingDisplayers.Count : 0;
                    RacePanelLocalUserRankingDisplayer localUserRankingDisplayer;

                    // Counts down: for 3 races the rows hold races 2, 1 and 0 in that order.
                    for (int i = racesLength; --i >= 0;)
                    {
                        if (personalRankingDisplayersCount >= localUserRankingDisplayersLen)
                        {
                            // Cloned from the first pooled row, which must exist under the
                            // personal list content.
                            localUserRankingDisplayer = Instantiate<RacePanelLocalUserRankingDisplayer>(m_personalLocalUserRankingDisplayers[0]);
                            localUserRankingDisplayer.gameObject.transform.SetParent(m_personalRankingListContent, false);
                            m_personalLocalUserRankingDisplayers.Add(localUserRankingDisplayer);
                            ++localUserRankingDisplayersLen;
                        }
                        else
                        {
                            localUserRankingDisplayer = m_personalLocalUserRankingDisplayers[personalRankingDisplayersCount];
                        }

                        localUserRankingDisplayer.Init(i, races[i]);

                        // Marks the row of the race whose index equals the minimum race count for
                        // ranking: with 5 races and a minimum of 3 it is the second row, holding
                        // race 3.
                        if(m_raceInfos.minRacesForRanking == i)
                        {
                            localUserRankingDisplayer.SetSeparator(m_raceInfos.isMatch);
                        }

                        ++personalRankingDisplayersCount;
                    }
                }
            }
        }
        // Shows the local player's own line at the general list when its Init accepts the data;
        // otherwise the empty-state rules below apply.
        if (m_generalRankingLocalPlayerDisplayer.Init(m_userRankingData, m_raceInfos.minRacesForRanking, false, false, true, m_raceInfos.isMatch))
        {
            m_generalRankingLocalPlayerDisplayer.gameObject.SetActive(true);

            if (m_emptyPersonalRankingContainer != null)
            {
                m_emptyPersonalRankingContainer.SetActive(false);
            }
        }
        else
        {
            // When hide ends up true, the empty-state container is shown, not hidden.
            bool hide = false;
            if (m_emptyPersonalRankingContainer != null)
            {



                TranslationManager translationManager = TranslationManager.Instance;

                if (translationManager != null)
                {

                    TextMeshProUGUI textMeshProUGUI = m_emptyPersonalRankingContainer.GetComponentInChildren<TextMeshProUGUI>();

                    if (textMeshProUGUI != null)
                    {
                        // Same "too late" or "too early" choice as in _OnGetChallengeTopRanking,
                        // from the end timestamp.
                        textMeshProUGUI.text =
                            (translationManager != null && m_raceInfos != null)
                                ? translationManager.Get(
                                    TimeUtils.UnixTimeStampNowByTicks >= m_raceInfos.EndTS && m_raceInfos.EndTS > 0
                                        ? "challenge_no_ranking_too_late"
                                        : "challenge_no_ranking_too_early"
                                )
                                : null;

                        hide = true;
                    }
                }
            }

            int racesLength = m_userRankingDetails?.races?.Length ?? 0;
            // Without a general container, the empty state depends only on whether any races
            // exist, overriding the text step above.
            if (!m_generalRankingContainer)
            {
                if(racesLength == 0)
                {
                    hide = true;
                }
                else
                {
                    hide = false;
                }
            }
            else
            {
                // With a general container, races without user ranking data switch the message to
                // the key for that case, and hide keeps its value from the text step.
                if(racesLength != 0 && m_userRankingData == null)
                {
                    var translationManager = TranslationManager.Instance;
                    if (translationManager && m_emptyPersonalRankingContainer != null)
                    {

                        // The empty-state container is optional, so it is null-checked here too.
                        TextMeshProUGUI textMeshProUGUI = m_emptyPersonalRankingContainer.GetComponentInChildren<TextMeshProUGUI>();
                        textMeshProUGUI.text = translationManager.Get("challenge_no_ranking_all_dnf");
                    }

                }
            }

            // When the empty state is not used, the container is turned off and, if configured,
            // pagination is hidden and both page buttons disabled.
            if (!hide)
            {
                if (m_emptyPersonalRankingContainer != null)
                {
                    m_emptyPersonalRankingContainer.SetActive(false);
                }
                if (m_shouldHidePaginationIfEmpty)
                {
                    if (m_paginationContainer.activeSelf)
                    {
                        m_paginationContainer.SetActive(false);
                    }
                    m_btnPageNext.IsEnabled = false;
                    m_btnPagePrevious.IsEnabled = false;
                }
            }
            else if (m_emptyPersonalRankingContainer != null)
            {
                m_emptyPersonalRankingContainer.SetActive(true);
            }
        }

        // True whenever details are loaded, even with no races, so that _OnLoaded treats the load
        // as successful.
        return m_userRankingDetails != null;
    }

    /// <summary>
    /// Attaches the shared buttons to the event displayer, then shows the permanent displayer for
    /// virtual races or the event displayer otherwise; returns false only without race infos.
    /// </summary>
    private bool _InitRaceDisplayer()
    {
        if(m_raceInfos == null)
        {
            return false;
        }

        // Buttons go to the serialized event displayer before it may be replaced below by the one
        // from LobbyMenuInfoManager.
        m_raceEventDisplayer.CameraButton = m_cameraButton;
        m_raceEventDisplayer.PlayButton = m_playButton;
        m_raceEventDisplayer.MyHistoryButton = m_playerHistoryButton;
        m_raceEventDisplayer.PodiumButton = m_podiumButton;
        m_raceEventDisplayer.InfoButton = m_infoButton;
        
        // Virtual races use the permanent displayer when one is assigned; otherwise they fall
        // through to the event displayer.
        if(m_raceInfos.isVirtualRace && m_racePermanentDisplayer)
        {
            m_racePermanentDisplayer.Init(m_raceInfos);
            m_racePermanentDisplayer.gameObject.SetActive(true);
            return true;
        }

        if (LobbyMenuInfoManager.GetPublicEventDisplayer())
            m_raceEventDisplayer = LobbyMenuInfoManager.GetPublicEventDisplayer();

        m_raceEventDisplayer.Init(m_raceInfos);
        m_raceEventDisplayer.gameObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Renders one page of the top ranking into the pooled rows; true whenever a response and race
    /// infos exist, even with zero players.
    /// </summary>
    private bool _InitGeneralRankingDisplay(ResponseGetChallengeTopRanking rankingData)
    {
        if (rankingData == null || m_raceInfos == null)
        {
            return false;
        }

        ResponseGetChallengeTopRanking.Player[] data = rankingData.data;
        ResponseGetChallengeTopRanking.Player rankData;
        RacePanelRankingPlayerDisplayer generalRankingDisplayer;
        // With pagination, Count is the number of rows of this page: the extra entry asked for to
        // detect a next page is left out.
        int playerCount = data != null ? (rankingData.Pagination != null ? rankingData.Pagination.Count : data.Length) : 0;
        int generalRankingDisplayersCount = 0;
        int generalRankingDisplayersLen = m_generalRankingDisplayers.Count;

        // Rows past playerCount were hidden by _ResetDisplayers before the request and stay
        // hidden, so only this page's players are visible.
        for (int playerIdx = 0; playerIdx < playerCount; ++playerIdx)
        {
            rankData = data[playerIdx];

            if (generalRankingDisplayersCount >= generalRankingDisplayersLen)
            {
                // More players than pooled rows: the first row is cloned and parented with
                // worldPositionStays false so it lays out like the others; this needs at least one
                // row under the list content.
                generalRankingDisplayer = Instantiate<RacePanelRankingPlayerDisplayer>(m_generalRankingDisplayers[0]);
                generalRankingDisplayer.gameObject.transform.SetParent(m_generalRankingListContent, false);
                m_generalRankingDisplayers.Add(generalRankingDisplayer);
                ++generalRankingDisplayersLen;
            }
            else
            {
                generalRankingDisplayer = m_generalRankingDisplayers[generalRankingDisplayersCount];
            }

            generalRankingDisplayer.Init(rankData, m_raceInfos.minRacesForRanking, m_raceInfos.StartTS, false, - 1, false, m_raceInfos.isMatch);
            generalRankingDisplayer.gameObject.SetActive(true);

            ++generalRankingDisplayersCount;
        }

        return true;
    }

    /// <summary>
    /// Ends a load or re-applies the current panel: hides the loading icon, decides whether panel
    /// switching is offered and activates the matching container with its title.
    /// </summary>
    private void _OnLoaded(bool success)
    {
        m_isLoading = false;

        m_loadingIconGameObject.SetActive(false);

        bool hasPersonalRankingContainer = m_personalRankingContainer != null;

        // Failure, no personal container, no race infos or no details: switching is hidden and the
        // empty state is shown.
        if (!success || !hasPersonalRankingContainer || m_raceInfos == null || m_userRankingDetails == null)
        {
            m_nextPreviousButtonsContainer.SetActive(false);

            if (m_emptyPersonalRankingContainer != null)
            {
                m_emptyPersonalRankingContainer.SetActive(true);
            }
        }
        else
        {
            bool canSwitch = true;

            // With no races, switching is offered only while the challenge is open, using the same
            // timestamp rule as _UpdatePersonalRanking; with races it is always offered.
            if (m_userRankingDetails.races == null || m_userRankingDetails.races.Length == 0)
            {
                long endRaceTimeStamp = m_raceInfos.EndTS;
                long startRaceTimeStamp = m_raceInfos.StartTS;
                
                if (endRaceTimeStamp > 0 && startRaceTimeStamp > 0)
                {
                    long currentUnixTimeStampInMilliseconds = TimeUtils.UnixTimeStampNowByTicks;

                    canSwitch = (currentUnixTimeStampInMilliseconds >= startRaceTimeStamp &&
                                 currentUnixTimeStampInMilliseconds < endRaceTimeStamp);
                }
            }

            m_nextPreviousButtonsContainer.SetActive(canSwitch);
        }
        var translationManager = TranslationManager.Instance;
        

        // The personal panel is used only if its container exists; otherwise the general panel is
        // forced below.
        if (m_currentPanel == Panel.Personal && hasPersonalRankingContainer)
        {

            if (m_generalRankingContainer)
            {
                m_generalRankingContainer.SetActive(false);
            }

            m_personalRankingContainer.SetActive(true);

            m_labelTitle.text = (translationManager != null ? translationManager.Get("ranking_mine_new") : string.Empty);

            m_labelHypen.enabled = true;
            if (!success || !hasPersonalRankingContainer || m_raceInfos == null || m_userRankingDetails == null)
            {
                // On failure the subtitle shows a total of 0; the fallback format is used without
                // a translation manager.
                m_labelSubtitle.text = (translationManager != null ? translationManager.Get("generic_total_format", "0", "Total : {0}") : string.Format("Total : {0}", "0"));
            }
            else
            {
                // The total is the number of races in the details, for example 3 races show "Total
                // : 3" with the fallback format.
                m_labelSubtitle.text = (translationManager != null ? translationManager.Get("generic_total_format", (m_userRankingDetails.races != null ? m_userRankingDetails.races.Length : 0).ToString(), "Total : {0}") : string.Format("Total : {0}", (m_userRankingDetails.races != null ? m_userRankingDetails.races.Length : 0).ToString()));
            }

            m_labelSubtitle.enabled = true;
        }
        else
        {
            // Resets the panel to General so the state matches what is displayed, including when
            // Personal was chosen but has no container.
            m_currentPanel = Panel.General;

            m_labelTitle.text = (translationManager != null ? translationManager.Get("ranking_new") : string.Empty);

            m_labelHypen.enabled = true;
            m_labelSubtitle.enabled = true;

            if (m_personalRankingContainer != null)
            {
                m_personalRankingContainer.SetActive(false);
            }

            if (m_generalRankingContainer)
            {
                m_generalRankingContainer.SetActive(true);
            }
        }
    }

    private void _OnPlayeButtonClick()
    {
        // Clicks are ignored while hidden, while loading, or without race infos or a play
        // callback.
        if (!m_isShown || m_isLoading || m_raceInfos == null || m_playCallback == null)
        {
            return;
        }

        // The callback receives the challenge id of the shown race.
        m_playCallback(m_raceInfos.challengeId);
    }

    public void OnInfoRankingButtonClick()
    {
        var translationManager = TranslationManager.Instance;
        // %race_count% is replaced with the race count needed for ranking. For TALRIRIX races, %N% is
        // replaced with the number of whole days the challenge is open.
        GenericPopupDialog.Instance.Show(translationManager.Get("lobby_info_explanation_header", string.Empty, "Règles classement"),
        translationManager.Get("lobby_info_explanation_new").Replace("%race_count%", m_raceInfos.minRacesForRanking.ToString())
        + (m_raceInfos.isTALRIRIX ? "\n\n" + translationManager.Get("lobby_info_explanation_new_talririx").Replace("%N%", LobbyMenuScreen.NumOfDayOpenRoundedDown(m_raceInfos.StartTS, m_raceInfos.EndTS).ToString()) : string.Empty), null, true);
    }
    
    /// <summary>
    /// Stores a response in the static cache: fills the matching slot of each entry that has the
    /// same challenge, page and section, or adds a new entry with a one-minute expiration.
    /// </summary>
    private void _SetCachedRequestResult(int challengeId, CachedRequestType requestType, object value, int pageNumber, string nationalSection)
    {
        // The lookup key uses the current section mode, which matches the nationalSection callers
        // pass since they compute it the same way.
        var selectedMNALocal = isNational ? selectedMNA : default(MNAInfo);

        // NONE matches an unexpired entry with this key whichever slots are filled; an expired
        // match is removed by the lookup and a new entry is created.
        CachedRequestRanking? request = _CheckIfRequestIsCached(challengeId, CachedRequestType.NONE, pageNumber, selectedMNALocal.country);
        if (request != null)
        {
            for (int i = 0; i < _CachedRequests.Count; i++)
            {
                if (request.Value.ChallengeId == _CachedRequests[i].ChallengeId)
                {
                    if (request.Value.PageNumber == _CachedRequests[i].PageNumber)
                    {
                        if (request.Value.nationalSection == _CachedRequests[i].nationalSection)
                        {
                            CachedRequestRanking cachedRequestRanking = _CachedRequests[i];

                            if (requestType == CachedRequestType.topRanking)
                            {
                                // The expiration is renewed only when this slot was empty, so
                                // overwriting a filled slot does not extend the entry's life.
                                if (cachedRequestRanking.TopRanking == null)
                                {
                                    cachedRequestRanking.Expiration = DateTime.Now.AddMinutes(1);
                                }

                                cachedRequestRanking.TopRanking = value as ResponseGetChallengeTopRanking;
                            }

                            if (requestType == CachedRequestType.userRanking)
                            {
                                if (cachedRequestRanking.UserRanking == null)
                                {
                                    cachedRequestRanking.Expiration = DateTime.Now.AddMinutes(1);
                                }

                                cachedRequestRanking.UserRanking = value as ResponseGetChallengeUserRanking;
                            }

                            if (requestType == CachedRequestType.userRankingDetails)
                            {
                                if (cachedRequestRanking.UserRankingDetails == null)
                                {
                                    cachedRequestRanking.Expiration = DateTime.Now.AddMinutes(1);
                                }

                                cachedRequestRanking.UserRankingDetails = value as ResponseGetChallengeUserRankingDetails;
                            }

                            // Writes the changed struct copy back into the list.
                            _CachedRequests[i] = cachedRequestRanking;
                        }
                    }
                }
            }
        }
        else
        {
            // New entry: only the slot matching requestType is filled; the others stay null until
            // later responses are stored.
            CachedRequestRanking cachedRequestRanking = new CachedRequestRanking();
            cachedRequestRanking.ChallengeId = challengeId;

            if (requestType == CachedRequestType.topRanking)
            {
                cachedRequestRanking.TopRanking = value as ResponseGetChallengeTopRanking;
            }

            if (requestType == CachedRequestType.userRanking)
            {
                cachedRequestRanking.UserRanking = value as ResponseGetChallengeUserRanking;
            }

            if (requestType == CachedRequestType.userRankingDetails)
            {
                cachedRequestRanking.UserRankingDetails = value as ResponseGetChallengeUserRankingDetails;
            }

            cachedRequestRanking.Expiration = DateTime.Now.AddMinutes(1);
            cachedRequestRanking.PageNumber = pageNumber;
            cachedRequestRanking.nationalSection = nationalSection;

            _CachedRequests.Add(cachedRequestRanking);
        }
    }

    /// <summary>
    /// Finds the first entry matching challenge, page and section. Returns it only if unexpired and
    /// holding the requested slot (any entry for NONE); otherwise returns null.
    /// </summary>
    private CachedRequestRanking? _CheckIfRequestIsCached(int challengeId, CachedRequestType requestType, int pageNumber, string nationalSection = null)
    {


        foreach (CachedRequestRanking request in _CachedRequests)
        {
            if (request.ChallengeId == challengeId)
            {
                if (request.PageNumber == pageNumber)
                {
                    if (request.nationalSection == nationalSection)
                    {
                        // Expired entries are removed on lookup. The loop breaks at once because
                        // continuing to enumerate a List after modifying it throws
                        // InvalidOperationException.
                        if (request.Expiration < DateTime.Now)
                        {
                            var res = _CachedRequests.Remove(request);
                            break;
                        }

                        if (requestType == CachedRequestType.topRanking)
                        {
                            if (request.TopRanking != null)
                            {
                                return request;
                            }
                        }

                        if (requestType == CachedRequestType.userRanking)
                        {
                            if (request.UserRanking != null)
                            {
                                return request;
                            }
                        }

                        if (requestType == CachedRequestType.userRankingDetails)
                        {
                            if (request.UserRankingDetails != null)
                            {
                                return request;
                            }
                        }

                        if (requestType == CachedRequestType.NONE)
                        {
                            return request;
                        }
                        // Only the first entry with a matching key is considered; if it lacks the
                        // requested slot, no further entries are checked.
                        break;
                    }
                }
            }
        }



        return null;
    }

    /// <summary>
    /// Called from _Reset on every Show: back to page 0 and pagination hidden until a response says
    /// there are more pages.
    /// </summary>
    private void _ResetPagination()
    {
        m_currentPageIndex = 0;

        if (m_paginationContainer.activeSelf)
        {
            m_paginationContainer.SetActive(false);
        }

        m_labelPageNumber.text = null;

        // Listeners are removed before being added so repeated Shows do not call _NextPage or
        // _PreviousPage more than once per click.
        m_btnPageNext.Button.onClick.RemoveAllListeners();
        m_btnPagePrevious.Button.onClick.RemoveAllListeners();

        m_btnPageNext.Button.onClick.AddListener(_NextPage);
        m_btnPagePrevious.Button.onClick.AddListener(_PreviousPage);
    }

    private void _NextPage()
    {
        // The page buttons' own enabled state gates the click, so disabled buttons do nothing.
        if (!m_btnPageNext.IsEnabled)
        {
            return;
        }
        // Both buttons stay disabled until _UpdatePagination re-enables them from the next
        // response, which blocks repeated clicks during a load.
        m_btnPageNext.IsEnabled = false;
        m_btnPagePrevious.IsEnabled = false;
        m_currentPageIndex++;
        if (m_generalRankingContainer != null)
        {
            m_generalRankingContainer.SetActive(false);
        }

        _ResetDisplayers();

        _RequestRankings();
    }

    private void _PreviousPage()
    {
        if (!m_btnPagePrevious.IsEnabled)
        {
            return;
        }
        m_btnPageNext.IsEnabled = false;
        m_btnPagePrevious.IsEnabled = false;
        // Clamped so the page index never goes below 0.
        m_currentPageIndex = Mathf.Max(m_currentPageIndex - 1, 0);
        if (m_generalRankingContainer != null)
        {
            m_generalRankingContainer.SetActive(false);
        }

        _ResetDisplayers();

        _RequestRankings();
    }

    /// <summary>
    /// Enables the page buttons from the response and shows the page label while another page
    /// exists, otherwise hides the pagination container.
    /// </summary>
    private void _UpdatePagination(PaginationData pagination)
    {

        if (pagination != null)
        {
            m_btnPageNext.IsEnabled = pagination.HasNextPage;
            m_btnPagePrevious.IsEnabled = pagination.HasPreviousPage;

            if (m_btnPageNext.IsEnabled || m_btnPagePrevious.IsEnabled)
            {
                // With m_shouldHidePaginationIfEmpty set, pagination is shown only while the
                // empty-state container is active or missing.
                if (!m_shouldHidePaginationIfEmpty
                    || m_emptyPersonalRankingContainer == null
                    || m_emptyPersonalRankingContainer.activeSelf)
                {
                    if (!m_paginationContainer.activeSelf)
                    {
                        m_paginationContainer.SetActive(true);
                    }
                    // The label uses the one-based page number from the response, for example page
                    // number 2 gives "page 2" with the fallback format.
                    var stringTemplate = TranslationManager.Instance != null ?
                        TranslationManager.Instance.Get("generic_page_number", pagination.CurrentPageNumber.ToString(), "page {0}") :
                        string.Format("page {0}", pagination.CurrentPageNumber.ToString());

                    if (!string.IsNullOrEmpty(stringTemplate))
                    {
                        // Lowercased so the label reads the same whatever case the translation
                        // uses.
                        m_labelPageNumber.text = stringTemplate.ToLower();
                    }
                    else
                    {
                        m_labelPageNumber.text = null;
                    }
                    return;
                }
            }

            // Single page, or hidden by the empty-state rule: the container is hidden but the
            // button states set above remain.
            if (m_paginationContainer.activeSelf)
            {
                m_paginationContainer.SetActive(false);
            }
        }
        else if (m_paginationContainer.activeSelf)
        {
            m_paginationContainer.SetActive(false);
        }


    }

};
