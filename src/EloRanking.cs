/*
 * Runs a ranking panel that shows either the Elo list or the talririx list, which can be
 * world-wide, for one chosen country, or the playoff qualified list. Init is the hub: Switch, the
 * country toggle and dropdown handlers, ToggleQualifiedPlayoff and the page buttons all end in
 * Init, which reads selectedMNA, isNational and the three page indexes. Init asks
 * GameSparksManager for the local player's row and for one page of rows, and the response
 * callbacks fill a pool of row displayers and update the pager. canSwitch is cleared by Init and
 * set again by those callbacks, so Switch does nothing while a request is pending. OnEnable loads
 * the MNAInfos that Init reads, and ResetPagination wires the page buttons.
 */
using Services.GameSparks;
using Stores;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EloRanking : MonoBehaviour
{
    #region Attributes
    [Header("Local Player")]
    [SerializeField] private RacePanelRankingPlayerDisplayer localPlayerPanel = null;

    [SerializeField] private RectTransform generalRankingListContent = null;
    [SerializeField] private ScrollRect m_generalRankingListScrollRect = null;

    [SerializeField] private GameObject eloIcon = null;
    [SerializeField] private GameObject talririxIcon = null;
    [SerializeField] private Image nationalTalririxIcon = null;
    [SerializeField] private TextMeshProUGUI challengeText = null;
    [SerializeField] private TextMeshProUGUI m_challengeSubLabel = null;
    [SerializeField] private TextMeshProUGUI closeButtonLabel = null;

    [SerializeField] private GameObject eloHeader = null;
    [SerializeField] private GameObject talririxHeader = null;
    [SerializeField] private GameObject m_qualifiedHeader = null;

    [SerializeField] private GameObject talririxMedalPlayoff = null;
    /// <summary>
    /// Inspector switch; the playoff medal also needs the player to be qualified and a current
    /// season above zero.
    /// </summary>
    [SerializeField] private bool m_canShowTalririxQualificationMedal = false;
    [SerializeField] private TextMeshProUGUI m_labelTalririxDate = null;
    [SerializeField] private GameObject m_toggleTALRIRIXQualifiedContainer = null;
    [SerializeField] private SpriteSwapButton m_buttonTALRIRIXQualifiedOn = null;

    [Header("TALRIRIX sub rankings")]
    [SerializeField] private GameObject tabsContainer = null;
    [SerializeField] private Toggle worldTALRIRIXToggle = null;
    [SerializeField] private Toggle countryTALRIRIXToggle = null;
    [SerializeField] private Dropdown countryTALRIRIXDropdown = null;

    [SerializeField] private Image countryLogo = null;
    [SerializeField] private Image leagueLogo = null;

    [Header("Pagination")]
    [SerializeField] private SpriteSwapButton m_btnPageNext = null;
    [SerializeField] private SpriteSwapButton m_btnPagePrevious = null;
    [SerializeField] private TextMeshProUGUI m_labelPageNumber = null;
    [SerializeField] private GameObject m_paginationContainer = null;

    /// <summary>
    /// Each list keeps its own page index, so returning to a list reloads the page last viewed
    /// there; 0 is the lowest index, as ResetPagination and the clamp in _PreviousPage show.
    /// </summary>
    private int m_currentPageElo = 0;
    private int m_currentPageTalririx = 0;
    private int m_currentPageQualified = 0;

    /// <summary>
    /// Set in GetUserRanking and matched in OnEloUserRequestDone to find the local player's row in
    /// the response.
    /// </summary>
    private string currentUserId = null;
    /// <summary>
    /// Pool of row displayers; element 0 is the template cloned when a page has more rows than the
    /// pool, so the content needs at least one displayer.
    /// </summary>
    private List<RacePanelRankingPlayerDisplayer> generalRankingDisplayers = null;

    private bool isTalririxRanking = false;
    /// <summary>
    /// Country chosen in the dropdown; it is reset on disable and on every dropdown change, and
    /// while it is invalid Init takes logos from DefaultMNA.
    /// </summary>
    private MNAInfo selectedMNA = new MNAInfo();
    /// <summary>
    /// True for a per-country talririx list; requests then send selectedMNA's country and season
    /// instead of an empty MNAInfo.
    /// </summary>
    private bool isNational = false;

    /// <summary>
    /// False from Init until a response callback returns.
    /// </summary>
    private bool canSwitch;

    private bool m_isQualifiedPlayoff = false;
    #endregion

    #region Methods

    #region Privates

    /// <summary>
    /// Cached from PlayerManager on every enable; Init reads it, so Init relies on OnEnable having
    /// run first.
    /// </summary>
    private MNAInfos MNAInfos;

    private void Awake()
    {
        // The true argument also gathers inactive displayers, since rows are kept hidden until
        // data arrives.
        generalRankingDisplayers = new List<RacePanelRankingPlayerDisplayer>(generalRankingListContent.GetComponentsInChildren<RacePanelRankingPlayerDisplayer>(true));        
        m_buttonTALRIRIXQualifiedOn.gameObject.SetActive(m_isQualifiedPlayoff);

        canSwitch = true;
    }

    public void OnEnable()
    {
        MNAInfos = Singleton<PlayerManager>.Instance.MNAInfos;
        // With no default, GetValueOrDefault yields a default MNAInfo; if that is not valid,
        // selectedMNA keeps the value OnDisable reset.
        if (MNAInfos.DefaultMNA.GetValueOrDefault().IsValid)
        {
            selectedMNA = MNAInfos.DefaultMNA.GetValueOrDefault();
        }
        // Every enable starts on the world view.
        isNational = false;
        if (worldTALRIRIXToggle != null)
        {
            worldTALRIRIXToggle.isOn = !isNational;
        }

        if (countryTALRIRIXToggle != null)
        {
            // The listener is added on every enable and removed in OnDisable; without that
            // removal, enabling the screen twice would fire SwitchTALRIRIXSection twice per change.
            countryTALRIRIXToggle.onValueChanged.AddListener(SwitchTALRIRIXSection);
            // The listener is already attached, so when the toggle was on this assignment fires
            // SwitchTALRIRIXSection(false) and reloads the talririx list.
            countryTALRIRIXToggle.isOn = isNational;
        }

        if (countryTALRIRIXDropdown != null)
        {
            // Options are rebuilt on each enable so they match the current MNAInfos.
            countryTALRIRIXDropdown.ClearOptions();
            countryTALRIRIXDropdown.gameObject.SetActive(MNAInfos.CanViewOthers);

            // populate leagues
            if (MNAInfos.CanViewOthers)
            {
                List<Dropdown.OptionData> leagues = new List<Dropdown.OptionData>();
                // The player's own country comes first when valid, so option order is mine and
                // then others in list order.
                if (MNAInfos.mine.IsValid)
                    leagues.Add(new Dropdown.OptionData(MNAInfos.mine.country));

                for (int i = 0; i < MNAInfos.others.Count; ++i)
                {
                    leagues.Add(new Dropdown.OptionData(MNAInfos.others[i].country));
                }

                if (leagues.Count > 0)
                {
                    countryTALRIRIXDropdown.AddOptions(leagues);
                }
            }

            // Binds the int overload, which resolves the picked option back to an MNAInfo.
            countryTALRIRIXDropdown.onValueChanged.AddListener(SwitchTALRIRIXSection);
        }
    }

    public void OnDisable()
    {
        // Clearing the choice makes the next enable start again from DefaultMNA.
        selectedMNA.Reset();
        if (countryTALRIRIXToggle != null)
        {
            countryTALRIRIXToggle.onValueChanged.RemoveListener(SwitchTALRIRIXSection);
        }

        if (countryTALRIRIXDropdown != null)
        {
            countryTALRIRIXDropdown.onValueChanged.RemoveListener(SwitchTALRIRIXSection);
        }
    }

    #endregion

    #region Publics

    /// <summary>
    /// Flips between Elo and talririx; the one-argument Init always leaves the qualified list.
    /// </summary>
    public void Switch()
    {
        if (canSwitch)
            Init(!isTalririxRanking);
    }

    /// <summary>
    /// Looks the country up by the option's trimmed text; for an index out of range or an unknown
    /// name, selectedMNA stays reset and nothing reloads.
    /// </summary>
    public void SwitchTALRIRIXSection(int leagueIdx)
    {
        selectedMNA.Reset();

        if (leagueIdx >= 0 && leagueIdx < countryTALRIRIXDropdown.options.Count)
        {
            var leagueOption = countryTALRIRIXDropdown.options[leagueIdx];
            var countryName = leagueOption.text.Trim();
            var mna = MNAInfos.GetInfoFromCountry(countryName);
            if (mna.HasValue)
            {
                // Without notify, so the bool overload does not run as well and start a second
                // Init.
                if (countryTALRIRIXToggle != null) countryTALRIRIXToggle.SetIsOnWithoutNotify(true);
                selectedMNA = mna.Value;
                isNational = true;
                Init(true);                
            }
        }
    }

    /// <summary>
    /// Toggle handler: true shows the list for the current selectedMNA, false the world list.
    /// </summary>
    public void SwitchTALRIRIXSection(bool isNational)
    {
        this.isNational = isNational;
        Init(true);
    }

    /// <summary>
    /// Only acts on the talririx list; flips the qualified view and reloads the stored page of the
    /// list opened.
    /// </summary>
    public void ToggleQualifiedPlayoff()
    {
        if (!isTalririxRanking) return;

        Init(true, !m_isQualifiedPlayoff);
    }

    public void Init(bool talririx)
    {
        Init(talririx, false);
    }

    /// <summary>
    /// A non-null page is written to the index for the list being opened before loading, and a null
    /// page reloads the stored index. The qualified flag only holds while talririx is true.
    /// </summary>
    public void Init(bool talririx, bool isQualifiedPlayoff, int? pageNullable = null)
    {
        if (pageNullable != null)
        {
            // Example: Init(true, false, 2) stores 2 in m_currentPageTalririx, while Init(true,
            // true, 4) stores 4 in m_currentPageQualified.
            if (!isQualifiedPlayoff)
            {
                if (talririx)
                {
                    m_currentPageTalririx = pageNullable.Value;
                }
                else
                {
                    m_currentPageElo = pageNullable.Value;
                }
            }
            else
            {
                m_currentPageQualified = pageNullable.Value;
            }
        }

        isTalririxRanking = talririx;

        var hasMNAInfoed = MNAInfos.IsValid;
        // Country tabs appear only for the talririx list with valid MNAInfos and outside the
        // qualified view.
        if (tabsContainer != null)
            tabsContainer.SetActive(isTalririxRanking && hasMNAInfoed && !isQualifiedPlayoff);

        // The flag is stored only together with talririx, so a skill rating view never stays marked as
        // qualified.
        m_isQualifiedPlayoff = talririx && isQualifiedPlayoff;
        // The qualified button is shown only in the qualified view while isNational is set.
        m_buttonTALRIRIXQualifiedOn.gameObject.SetActive(m_isQualifiedPlayoff && isNational);

        canSwitch = false;

        eloIcon.SetActive(!talririx);
        // The world talririx icon and the national icon below are shown in turn, depending on
        // isNational.
        talririxIcon.SetActive(talririx && !isNational);

        // Used only to choose logos; the requests read selectedMNA through isNational.
        var current = selectedMNA;
        if (!selectedMNA.IsValid)
        {
            if (Singleton<PlayerManager>.Instance.MNAInfos.DefaultMNA != null)
            {
                current = Singleton<PlayerManager>.Instance.MNAInfos.DefaultMNA.Value;
            }
        }

        if (current.IsValid)
        {
            if (nationalTalririxIcon != null)
            {
                nationalTalririxIcon.gameObject.SetActive(talririx && isNational);
                if (talririx && isNational && !string.IsNullOrEmpty(current.logo_esailing))
                {
                    // Sprites load asynchronously, so each callback checks the Image still exists
                    // before assigning.
                    Singleton<SpritesManager>.Instance.GetSprite(current.logo_esailing, (sprite) =>
                    {
                        if (nationalTalririxIcon != null && sprite != null)
                        {
                            nationalTalririxIcon.sprite = sprite;
                        }
                    }, true);
                }
            }

            if (countryLogo != null && talririx && hasMNAInfoed)
            {
                // Builds a 64-size flag address from the country; nothing loads when that address
                // is empty.
                var flagUrl = CountryHelper.GetFlagUrl(current.country, CountryHelper.FlagSize.Fs64);
                if (!string.IsNullOrEmpty(flagUrl) && !string.IsNullOrEmpty(current.logo_esailing))
                {
                    Singleton<SpritesManager>.Instance.GetSprite(flagUrl, (sprite) =>
                    {
                        if (countryLogo != null && sprite != null)
                        {
                            countryLogo.sprite = sprite;
                        }
                    }, true);
                }                
            }

            // League logo loads from current.logo under the same talririx and MNAInfos conditions
            // as the flag.
            if (leagueLogo != null && talririx && hasMNAInfoed && !string.IsNullOrEmpty(current.logo) && !string.IsNullOrEmpty(current.logo))
            {
                Singleton<SpritesManager>.Instance.GetSprite(current.logo, (sprite) =>
                {
                    if (leagueLogo != null && sprite != null)
                    {
                        leagueLogo.sprite = sprite;
                    }
                }, true);
            }
        }

        // The qualified view has its own header; otherwise the header follows the list type.
        if (isQualifiedPlayoff)
        {
            eloHeader.SetActive(false);
            talririxHeader.SetActive(false);
            m_qualifiedHeader.SetActive(true);
        }
        else
        {
            eloHeader.SetActive(!talririx);
            talririxHeader.SetActive(talririx);
            m_qualifiedHeader.SetActive(false);
        }

        if (talririx)
        {
            closeButtonLabel.text = Singleton<TranslationManager>.Instance.Get("talririxRanking");

            // The qualified-list toggle is offered only on the world view.
            m_toggleTALRIRIXQualifiedContainer.SetActive(!isNational);

            var gameManager = Singleton<GameManager>.Instance;
            // Each step tolerates a missing manager or response, so absent settings reach the else
            // branch below.
            var serverRes = gameManager != null ? gameManager.ServerSettingsResponse : null;
            var serverSettingsSerializable = serverRes?.serverSettings;

            if (serverSettingsSerializable != null)
            {
                // A last-calculation timestamp of zero or less hides the date label; otherwise it
                // uses the translated text, falling back to the English format.
                if (serverSettingsSerializable.talririxLastCalc > 0)
                {
                    var translationManager = Singleton<TranslationManager>.Instance;
                    m_labelTalririxDate.gameObject.SetActive(true);
                    m_labelTalririxDate.text = (translationManager != null) ? translationManager.Get("ranking_last_calc_date", TimeUtils.TimeStampToDateTimeString(serverSettingsSerializable.talririxLastCalc, "g"), "Last updated: {0}") : "Last updated: " + TimeUtils.TimeStampToDateTimeString(serverSettingsSerializable.talririxLastCalc, "g");
                }
                else
                {
                    m_labelTalririxDate.gameObject.SetActive(false);
                }

                _SetTalririxText(serverSettingsSerializable);

                // The qualified list has no local-player row, so only the page request is sent
                // there.
                if (!isQualifiedPlayoff)
                {
                    GetUserRanking(talririx);
                    GetTopRanking(talririx, m_currentPageTalririx);
                }
                else
                {
                    GetQualifiedPlayoff(m_currentPageQualified);
                }

                if (talririxMedalPlayoff != null)
                {
                    talririxMedalPlayoff.SetActive(
                        m_canShowTalririxQualificationMedal
                        && Singleton<GameSparksManager>.Instance != null
                        && Singleton<GameSparksManager>.Instance.playerDetails.talririx.isQualified
                        && serverSettingsSerializable.talririxCurrentSeason > 0
                    );
                }
            }
            else
            {
                // With no server settings no list request is sent, and the description, sub-label
                // and medal are cleared.
                challengeText.text = string.Empty;
                m_challengeSubLabel.gameObject.SetActive(false);
                talririxMedalPlayoff.SetActive(false);
            }
        }
        else
        {
            // Elo branch: both requests use the Elo page index, and all talririx-only widgets are
            // hidden.
            m_labelTalririxDate.gameObject.SetActive(false);

            GetUserRanking(talririx);
            GetTopRanking(talririx, m_currentPageElo);

            challengeText.text = Singleton<TranslationManager>.Instance.Get("eloRankingDesc");
            closeButtonLabel.text = Singleton<TranslationManager>.Instance.Get("eloRanking");

            m_toggleTALRIRIXQualifiedContainer.SetActive(false);
            m_challengeSubLabel.gameObject.SetActive(false);
            talririxMedalPlayoff.SetActive(false);
        }
    }

    /// <summary>
    /// Must run before the page buttons work, as their listeners are only attached here; removing
    /// all listeners first keeps repeated calls from stacking handlers.
    /// </summary>
    public void ResetPagination()
    {
        m_currentPageElo = 0;
        m_currentPageTalririx = 0;
        m_currentPageQualified = 0;

        if (m_paginationContainer.activeSelf)
        {
            m_paginationContainer.SetActive(false);
        }

        m_labelPageNumber.text = null;

        m_btnPageNext.Button.onClick.RemoveAllListeners();
        m_btnPagePrevious.Button.onClick.RemoveAllListeners();
        m_btnPageNext.Button.onClick.AddListener(_NextPage);
        m_btnPagePrevious.Button.onClick.AddListener(_PreviousPage);
    }

    #endregion

    #region GetRanking

    /// <summary>
    /// Skipped entirely when there is no local-player panel. Rescans the pool so clones added
    /// earlier are hidden too.
    /// </summary>
    private void GetUserRanking(bool talririx)
    {
        if (localPlayerPanel != null)
        {
            generalRankingDisplayers = new List<RacePanelRankingPlayerDisplayer>(generalRankingListContent.GetComponentsInChildren<RacePanelRankingPlayerDisplayer>(true));
            for (int i = 0; i < generalRankingDisplayers.Count; i++)
            {
                generalRankingDisplayers[i].gameObject.SetActive(false);
            }

            // The platform id is replaced by the player-details id whenever GameSparksManager
            // exists.
            currentUserId = GameSparks.Core.GS.GSPlatform.UserId;

            if (Singleton<GameSparksManager>.Instance != null)
            {
                currentUserId = Singleton<GameSparksManager>.Instance.playerDetails.UserId;
                // Fills the panel from local details first; OnEloUserRequestDone later overwrites
                // it with the server row.
                localPlayerPanel.Init(Singleton<GameSparksManager>.Instance.playerDetails, talririx, true);
            }

            // A world request sends the country and season of an empty MNAInfo.
            MNAInfo current = isNational ? selectedMNA : new MNAInfo();
            Singleton<GameSparksManager>.Instance.GetEloUserRanking(OnEloUserRequestDone, talririx, currentUserId, current.country, current.season);
        }
    }

    /// <summary>
    /// Init calls this after GetUserRanking, so the panel stays hidden until the user response
    /// shows it again. Pages hold 50 rows.
    /// </summary>
    private void GetTopRanking(bool talririx, int page)
    {
        localPlayerPanel.gameObject.SetActive(false);

        MNAInfo current = isNational ? selectedMNA : new MNAInfo();

        Singleton<GameSparksManager>.Instance.GetTopRankingWithPagination(_OnTopRequestDone, talririx, page, current.country, current.season, 50);
    }

    /// <summary>
    /// Fetches a 50-row page of the playoff qualified list for the given index.
    /// </summary>
    public void GetQualifiedPlayoff(int page)
    {
        localPlayerPanel.gameObject.SetActive(false);

        Singleton<GameSparksManager>.Instance.GetTalririxQualified(_OnGetTalririxQualified, page, 50);
    }

    #endregion

    #region Region - OnResponse

    /// <summary>
    /// Shows the panel only for a valid, non-empty response; if no row has currentUserId it keeps
    /// the data from player details.
    /// </summary>
    private void OnEloUserRequestDone(ResponseGetChallengeUserRanking userRanking)
    {
        canSwitch = true;
        localPlayerPanel.gameObject.SetActive(false);

        if (userRanking == null || !userRanking.IsValid || userRanking.data.Length == 0)
            return;

        localPlayerPanel.gameObject.SetActive(true);
        for (int i = 0; i < userRanking.data.Length; i++)
        {
            var rankingData = userRanking.data[i];
            if (rankingData.userId == currentUserId)
            {
                localPlayerPanel.Init(rankingData, 16, true, isTalririxRanking, false, false);
                break;
            }
        }
    }

    private void _OnTopRequestDone(ResponseGetChallengeTopRanking topRanking)
    {
        // Pagination is updated before the validity check, so a null response hides the pager.
        _UpdatePagination(topRanking?.Pagination);

        canSwitch = true;

        // All rows are hidden first so rows from a longer previous page do not remain.
        int displayersCount = generalRankingDisplayers.Count;
        for (int i = 0; i < displayersCount; i++)
        {
            generalRankingDisplayers[i].gameObject.SetActive(false);
        }

        if (topRanking == null || !topRanking.IsValid)
            return;

        var players = topRanking.data;

        int dataCount = players?.Length ?? 0;
        int displayersIndex = 0;

        ResponseGetChallengeTopRanking.Player ranking;
        RacePanelRankingPlayerDisplayer displayer;

        var count = 0;
        if (players != null)
        {
            // Row count comes from Pagination.Count when pagination is present, else from the data
            // length.
            count = topRanking.Pagination != null ? topRanking.Pagination.Count : players.Length;
        }

        for (int i = 0; i < count; i++)
        {
            ranking = players[i];
            // The pool grows by cloning element 0 under the list content; false keeps the clone's
            // local layout values.
            if (displayersIndex >= displayersCount)
            {
                displayer = Object.Instantiate(generalRankingDisplayers[0]);
                displayer.gameObject.transform.SetParent(generalRankingListContent, false);
                generalRankingDisplayers.Add(displayer);
                displayersCount++;
            }
            else
                displayer = generalRankingDisplayers[displayersIndex];

            // Rows are filled hidden and revealed by ShowRankingDisplayers; i is passed as the
            // row's position on the page.
            displayer.Init(ranking, 16, 0, true, i, isTalririxRanking, false);
            displayer.gameObject.SetActive(false);
            displayersIndex++;
        }

        if (generalRankingDisplayers.Count > 0)
        {
            // Stops a reveal still running from an earlier response before starting the new one.
            StopAllCoroutines();
            StartCoroutine(ShowRankingDisplayers(displayersIndex));
        }
    }

    /// <summary>
    /// Shows the rows filled for this page about five per frame: rows 0, 5, 10 and so on each wait
    /// for the end of the frame.
    /// </summary>
    private IEnumerator ShowRankingDisplayers(int count)
    {
        // Example: count 12 shows row 0 and waits, then rows 1 to 5 and waits, then rows 6 to 10
        // and waits, then row 11.
        for (int i = 0; i < count; i++)
        {
            if (generalRankingDisplayers[i].gameObject != null)
            {
                generalRankingDisplayers[i].gameObject.SetActive(true);
            }

            if (i % 5 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Same refill as _OnTopRequestDone, but rows are shown at once without the staggered reveal.
    /// </summary>
    private void _OnGetTalririxQualified(ResponseGetTalririxQualified response)
    {
        _UpdatePagination(response?.Pagination);

        canSwitch = true;

        int displayersCount = generalRankingDisplayers.Count;
        for (int i = 0; i < displayersCount; i++)
        {
            generalRankingDisplayers[i].gameObject.SetActive(false);
        }

        if (response == null || !response.IsValid)
            return;

        int count = 0;
        count = response.Pagination != null ? response.Pagination.Count : response.DataPlayers.Count;

        int displayersIndex = 0;
        RacePanelRankingPlayerDisplayer displayer = null;
        for (int i = 0; i < count; i++)
        {
            if (displayersIndex >= displayersCount)
            {
                displayer = Object.Instantiate(generalRankingDisplayers[0]);
                displayer.gameObject.transform.SetParent(generalRankingListContent, false);
                generalRankingDisplayers.Add(displayer);
                displayersCount++;
            }
            else
                displayer = generalRankingDisplayers[displayersIndex];

            displayer.Init(response.DataPlayers[i], 16, false);
            displayer.gameObject.SetActive(true);
            displayersIndex++;
        }
    }

    #endregion

    #region Region - TALRIRIX text

    /// <summary>
    /// A national list shows the country's description; otherwise the server text for the current
    /// language is used, falling back to "en".
    /// </summary>
    private void _SetTalririxText(SerializableServerSettings serverSettingsSerializable)
    {
        if (isNational)
        {
            challengeText.text = selectedMNA.description;
            m_challengeSubLabel.gameObject.SetActive(false);
            return;
        }

        string langCode = "en";
        if (serverSettingsSerializable.talririxTexts.ContainsKey(Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode()))
        {
            langCode = Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode();
        }

        if (!serverSettingsSerializable.talririxTexts.ContainsKey(langCode))
        {
            // Only reached when talririxTexts has no entry for the current language or for "en".
            Debug.LogWarning("Wrong langcode for talririxText");
            return;
        }

        var content = serverSettingsSerializable.talririxTexts[langCode];

        string splitter;
        // Only the lowercase, uppercase and capitalized forms of the marker are tried, in that
        // order; any other casing leaves the whole text in challengeText.
        int splitterIndex = content.IndexOf("[button]");
        splitter = "[button]";

        if (splitterIndex < 0)
        {
            splitterIndex = content.IndexOf("[BUTTON]");
            splitter = "[BUTTON]";
        }

        if (splitterIndex < 0)
        {
            splitterIndex = content.IndexOf("[Button]");
            splitter = "[Button]";
        }

        if (splitterIndex < 0)
        {
            challengeText.text = content;
            m_challengeSubLabel.gameObject.SetActive(false);
        }
        else
        {
            // Text before the marker goes to challengeText and the rest, without the marker, to
            // the sub-label.
            challengeText.text = content.Substring(0, splitterIndex);
            m_challengeSubLabel.gameObject.SetActive(true);

            content = content.Substring(splitterIndex + splitter.Length);

            // Normalizes the rest to start with exactly one newline: "\n\n\nRules" loses two,
            // "Rules" gains one, and an empty rest becomes "\n".
            int startExtraLinesCount = 0;
            while (startExtraLinesCount < content.Length && content[startExtraLinesCount] == '\n')
            {
                ++startExtraLinesCount;
            }

            for (; startExtraLinesCount < 1; ++startExtraLinesCount)
            {
                content = "\n" + content;
            }

            for (; startExtraLinesCount > 1; --startExtraLinesCount)
            {
                content = content.Substring(1);
            }

            m_challengeSubLabel.text = content;
        }
    }

    #endregion

    #region Pagination

    /// <summary>
    /// Both buttons stay disabled until the next response's pagination enables them again, so one
    /// click loads one page.
    /// </summary>
    private void _NextPage()
    {
        if (!m_btnPageNext.IsEnabled) return;

        m_btnPageNext.IsEnabled = false;
        m_btnPagePrevious.IsEnabled = false;

        // Chooses the index of the list on view: qualified, else talririx, else Elo; on talririx
        // page 2 this calls Init(true, false, 3).
        var current = (m_isQualifiedPlayoff) ? m_currentPageQualified : m_currentPageElo;
        if (isTalririxRanking)
        {
            if (!m_isQualifiedPlayoff)
            {
                current = m_currentPageTalririx;
            }
        }

        int nextPage = current + 1;

        Init(isTalririxRanking, m_isQualifiedPlayoff, nextPage);
    }

    private void _PreviousPage()
    {
        if (!m_btnPagePrevious.IsEnabled) return;

        m_btnPageNext.IsEnabled = false;
        m_btnPagePrevious.IsEnabled = false;

        var current = (m_isQualifiedPlayoff) ? m_currentPageQualified : m_currentPageElo;
        if (isTalririxRanking)
        {
            if (!m_isQualifiedPlayoff)
            {
                current = m_currentPageTalririx;
            }
        }

        // Clamped so page 0 reloads page 0.
        int previousPage = Mathf.Max(current - 1, 0);

        Init(isTalririxRanking, m_isQualifiedPlayoff, previousPage);
    }

    /// <summary>
    /// The pager is visible only when a next or previous page exists, so a single-page result or no
    /// pagination hides it.
    /// </summary>
    private void _UpdatePagination(PaginationData pagination)
    {
        bool paginationIsActive = false;
        if (pagination != null)
        {
            m_btnPageNext.IsEnabled = pagination.HasNextPage;
            m_btnPagePrevious.IsEnabled = pagination.HasPreviousPage;

            paginationIsActive = m_btnPageNext.IsEnabled || m_btnPagePrevious.IsEnabled;
            if (paginationIsActive)
            {
                if (!m_paginationContainer.activeSelf)
                {
                    m_paginationContainer.SetActive(true);
                }

                // Translated "page {0}" text with an English fallback, shown lowercased.
                string pageString = Singleton<TranslationManager>.Instance != null ? Singleton<TranslationManager>.Instance.Get("generic_page_number", pagination.CurrentPageNumber.ToString(), "page {0}") : "page " + pagination.CurrentPageNumber.ToString();
                if (!string.IsNullOrEmpty(pageString))
                {
                    m_labelPageNumber.text = pageString.ToLower();
                }
                else
                {
                    m_labelPageNumber.text = null;
                }
            }
            else if (m_paginationContainer.activeSelf)
            {
                m_paginationContainer.SetActive(false);
            }
        }
        else if (m_paginationContainer.activeSelf)
        {
            m_paginationContainer.SetActive(false);
        }
    }

    #endregion

    #endregion

}
