/*
 * Runs the lobby's challenge list. Server Challenge records become RaceInfo entries, and each
 * entry gets a list widget whose buttons lead to the info, podium, history, spectator and play
 * handlers. Pressing play starts a chain of callbacks: local checks, password, optional ticket
 * purchase, access request, new-boat popup, survey, assistance screen and finally the room join.
 * The steps of that chain pass state through activeRaceInfo, currentChallengeId and
 * active_accessResponse, so each one reads what an earlier one stored. Room lists pushed by
 * NetworkManager are cached and copied onto the non-virtual races. PlayerPrefs keeps small
 * numbered slot sets of joined challenge ids and private-race passwords, each tagged with the
 * nickname that last wrote them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Singleton screen that owns the race list, the info, ranking, spectator, assistance and TALRIRIX
/// sub-screens, and the play flow between them.
/// </summary>
public class LobbyMenuScreen : Singleton<LobbyMenuScreen>
{
    /// <summary>
    /// Parent transform for spawned race widgets. CleanChallengesList destroys widgets only when
    /// this is assigned.
    /// </summary>
    [SerializeField] private RectTransform challengesRoot;
    /// <summary>
    /// Prefab for races that are neither TALRIRIX nor match races.
    /// </summary>
    [SerializeField] private LobbyMenuRace classicRacePrefab;
    /// <summary>
    /// Prefab that AddRace uses for TALRIRIX races.
    /// </summary>
    [SerializeField] private LobbyMenuRace realRacePrefab;
    /// <summary>
    /// Prefab that AddRace uses for match races that are not TALRIRIX.
    /// </summary>
    [SerializeField] private LobbyMenuRace m_matchChallengePrefab;
    [SerializeField] private ScrollRect scrollRect;
    /// <summary>
    /// Seconds, in unscaled real time, during which OnRacePlayPressed drops further presses after
    /// the flow is armed. With the default 2, a press 1.5 s after arming is ignored.
    /// </summary>
    [SerializeField] private float doubleClickDelay = 2f;
    /// <summary>
    /// Challenge list panel. _SetChallengesScreenEnabled toggles it, and its visibility decides how
    /// the sub-screen fades play.
    /// </summary>
    [SerializeField] private GameObject challengesListScreen;

    /// <summary>
    /// Source of every info-screen reference copied in _CreateAndLinkInfoMenu. If it is unassigned,
    /// all of those fields stay null.
    /// </summary>
    [SerializeField] private LobbyMenuInfoManager lobbyMenuInfoManager;

    /// <summary>
    /// Settings panel that OpenSettings activates.
    /// </summary>
    [SerializeField] private OptionsMenu optionsMenu;

    // Dynamic Info Screen
    GameObject raceInfoScreen;

    /// <summary>
    /// Info subpages. The next and previous handlers switch between the first two, and the third is
    /// only read to decide what else to show.
    /// </summary>
    GameObject raceInfoScreenSubpage01;
    GameObject raceInfoScreenSubpage02;
    GameObject raceInfoScreenSubpage03;
    /// <summary>
    /// Same object as m_assistScreen. Both are filled from the same link field.
    /// </summary>
    LobbyRaceAssistances raceInfoScreenRaceAssist;
    /// <summary>
    /// Each label in these lists receives the same race name or race type text.
    /// </summary>
    List<TextMeshProUGUI> raceInfoRaceNameText, raceInfoRaceTypeText;

    TextMeshProUGUI raceInfoPlaceNameText;
    TextMeshProUGUI raceInfoBoatNameText;
    TextMeshProUGUI raceInfoCourseNameText;
    TextMeshProUGUI raceInfoCategoryNameText;
    TextMeshProUGUI raceInfoMinRaces;
    TextMeshProUGUI raceNbQualified;
    /// <summary>
    /// Images loaded from URLs through SetupPath, not from the asset bundle.
    /// </summary>
    NetworkImage raceInfoCourseImage;
    NetworkImage raceInfoBoatImage;
    NetworkImage raceInfoBannerImage;

    /// <summary>
    /// Images filled asynchronously from the asset bundle by LoadImageFromAB.
    /// </summary>
    Image raceInfoFlagImage;
    Image raceInfoSmallImage;
    Image raceInfoWideImage;
    TextMeshProUGUI raceInfoCountryNameText;
    GameObject vsrRoot;
    TextMeshProUGUI raceInfoVsrRatingText,
        raceInfo1stPlaceScoresText;
    Image raceInfoVsrRatingImage;
    GameObject vsrLogoRoot;
    GameObject raceInfoTextRoot;
    /// <summary>
    /// Root of the extra-ticket price badge. It is shown only when the race charges for its next
    /// ticket.
    /// </summary>
    GameObject priceButton;
    TextMeshProUGUI priceButtonText;
    /// <summary>
    /// Invoked from code when an access request fails and the local credit count is below the entry
    /// fee.
    /// </summary>
    [SerializeField] private Button creditsButton;
    /// <summary>
    /// Indexed by vsrRank - 1 for ranks 1 to 6, so the array needs at least six entries.
    /// </summary>
    [SerializeField] private Sprite[] vsrLogos;

    //Spectator mode
    LobbyMenuSpectator spectatorScreen;

    // Ranking
    [Header("Ranking")]
    LobbyMenuRanking m_rankingScreen;
    /// <summary>
    /// Rules text that is rebuilt on each info or play press from translation templates. Other
    /// lobby code reads it publicly.
    /// </summary>
    [HideInInspector] public string rankingRulesText;

    /// <summary>
    /// Personal history ranking screen opened by the history button.
    /// </summary>
    LobbyMenuRanking m_persoRankingScreen;
    LobbyRaceAssistances m_assistScreen;
    /// <summary>
    /// Screen that asks the player to meet the TALRIRIX requirements. TALRIRIX_Return is its
    /// completion callback.
    /// </summary>
    LobbyValidateTALRIRIX m_validateTALRIRIX_Screen;

    /// <summary>
    /// Challenge id from the most recent play press, kept even if the lookup fails. Password
    /// lookups, the credit fallback and GetPriceCurrentRace read it, and 0 means no press yet.
    /// </summary>
    private int currentChallengeId;
    /// <summary>
    /// Real-time stamp before which play presses are dropped. It starts at 0, so the first press
    /// always gets through.
    /// </summary>
    private float clickAuthorizedFrom;

    /// <summary>
    /// Canvases swapped when the school mission opens or closes.
    /// </summary>
    [Header("School")]
    [SerializeField]
    private GameObject m_SchoolCanvas = null;
    [SerializeField]
    private GameObject m_LobbyMenuCanvas = null;
    [SerializeField]
    private FadeInOnEnable m_ChallengeListFadeIn = null;

    /// <summary>
    /// Spawned widgets in spawn order. Virtual races get no widget, so this list can be shorter
    /// than raceInfos.
    /// </summary>
    private List<LobbyMenuRace> raceList;
    /// <summary>
    /// Every race passed to AddRace, virtual ones included. Lookups by challenge id take the first
    /// entry that matches.
    /// </summary>
    private readonly List<RaceInfo> raceInfos = new List<RaceInfo>();

    /// <summary>
    /// Last room dictionary from NetworkManager, keyed by challenge id. The sub-screen openers
    /// replay it through OnRoomListUpdated. It is null until the first update arrives.
    /// </summary>
    private Dictionary<int, List<RoomInfo>> m_cachedRoomList;

    /// <summary>
    /// Mutable per-race view model built from a Challenge. The same instance is shared by reference
    /// with its widget and with whichever sub-screen shows it, so field changes are seen
    /// everywhere.
    /// </summary>
    public class RaceInfo
    {
        /// <summary>
        /// -1 marks an id that was never filled in.
        /// </summary>
        public int challengeId = -1;
        public int raceId = -1;
        public int boatID = -1;
        /// <summary>
        /// Defaults to virtual. FromChallenge overwrites it from isTraining.
        /// </summary>
        public bool isVirtualRace = true, isArena;
        public bool isPlayOff, isTALRIRIX, isMatch;

        public string raceName = string.Empty;
        public string placeName = string.Empty;
        public string placeImageName = string.Empty;
        public string placeCountryName = string.Empty;
        public string placeCountryCode = string.Empty;
        public string boatName = string.Empty;
        public string courseName = string.Empty;

        public int boatsNum;
        public int raceFee;
        public int raceReward;
        public int dashesNum;

        public Color color = Color.white;

        public bool vsr;
        public int vsrRank;
        public int firstPlaceScore;

        public string boatImageUrl;
        public string raceSponsorLogoUrl;
        public string raceBannerUrl;
        public string raceCourseUrl;
        /// <summary>
        /// Widget created for this race by AddRace. It stays null for virtual races.
        /// </summary>
        public LobbyMenuRace menuRace = null;
        public bool isPrivate;
        public bool isLocked;
        public long StartTS;
        public long EndTS;
        /// <summary>
        /// Passed to SetSSL unless the race is a playoff, in which case -1 is passed.
        /// </summary>
        public int talririxLevel = 1;
        /// <summary>
        /// Race count inserted into the rules text. A value of 0 or less hides the minimum-races
        /// row.
        /// </summary>
        public int minRacesForRanking = 16;
        /// <summary>
        /// Rooms for this challenge. OnRoomListUpdated replaces it, and OnRaceViewPressed reads its
        /// first entry.
        /// </summary>
        public List<RoomInfo> roomList = new List<RoomInfo>();
        public int nbPlayers;
        public bool ticketBought;
        /// <summary>
        /// Credits charged for an extra access ticket. Only a value above 0 triggers the purchase
        /// popup. It is set to 0 once a ticket is bought.
        /// </summary>
        public int nextRacePrice = -1;

        /// <summary>
        /// Copies challenge fields into a new RaceInfo and derives the lobby colour and the
        /// first-place score.
        /// </summary>
        public static RaceInfo FromChallenge(Challenge c)
        {
            Color color = Color.white;
            // The colour is read as "#RRGGBB": two hex digits at offsets 1, 3 and 5. "#FF8000"
            // gives (1, 128/255, 0). A null string or one of 7 characters or fewer keeps white,
            // and a pair that fails to parse contributes 0.
            if (c.description.lobby_color != null && c.description.lobby_color.Length > 6)
            {
                string r = c.description.lobby_color.Substring(1, 2);
                string g = c.description.lobby_color.Substring(3, 2);
                string b = c.description.lobby_color.Substring(5, 2);
                int.TryParse(r, NumberStyles.HexNumber, null, out int ir);
                int.TryParse(g, NumberStyles.HexNumber, null, out int ig);
                int.TryParse(b, NumberStyles.HexNumber, null, out int ib);
                color = new Color(ir / 255f, ig / 255f, ib / 255f);
            }

            int firstPlaceScore = 0;
            // The first-place score comes from a fixed table for ranks 1 to 6, falling from
            // 1000000 down to 10000. Rank 0 and unranked challenges give 0. Any other rank is
            // logged and also gives 0.
            if (c.ranking.vsr_ranked)
            {
                switch (c.ranking.vsr_rank)
                {
                    case 0 : firstPlaceScore = 0; break;
                    case 1 : firstPlaceScore = 1000000; break;
                    case 2 : firstPlaceScore = 500000; break;
                    case 3 : firstPlaceScore = 200000; break;
                    case 4 : firstPlaceScore = 100000; break;
                    case 5 : firstPlaceScore = 50000; break;
                    case 6 : firstPlaceScore = 10000; break;
                    default :
                        Debug.LogErrorFormat("Unexpected VSR-Rank: {0}", c.ranking.vsr_rank);
                        break;
                }
            }

            return new RaceInfo
            {
                challengeId = c._id,
                raceId = c.course.id,
                boatID = c.boat.id,
                isVirtualRace = c.isTraining,
                isArena = c.isArena,
                isPlayOff = c.isPlayOff,
                isTALRIRIX = c.isTALRIRIX,
                isMatch = c.isMatch,
                raceName = c.title,
                placeName = c.description.location,
                placeImageName = !string.IsNullOrEmpty(c.location._id) ? c.location._id.ToLower() : null,
                placeCountryName = c.location.country.name,
                placeCountryCode = c.location.country.ioc,
                courseName = c.description.subtitle,
                boatsNum = c.matchmaking.max_players,
                boatName = c.boat.name,
                raceFee = c.pricing.entry_fee,
                raceReward = c.pricing.reward_first,
                dashesNum = 9 - c.ranking.ssl_category,
                color = color,
                vsr = c.ranking.vsr_ranked,
                vsrRank = c.ranking.vsr_rank,
                talririxLevel = c.talririxLevel,
                minRacesForRanking = c.ranking.race_count,
                firstPlaceScore = firstPlaceScore,
                boatImageUrl = c.boat.picture,
                raceSponsorLogoUrl = c.description.lobby_picture,
                raceCourseUrl = c.course.picture,
                raceBannerUrl = c.description.lobby_banner,
                isLocked = c.config.isLocked,
                isPrivate = c.config.isPrivate,
                StartTS = c.date.start,
                EndTS = c.date.end,
                nbPlayers = c.nbPlayers,
                nextRacePrice = c.nextRacePrice,
                ticketBought = c.ticketBought
            };
        }
    }

    /// <summary>
    /// Bundle that LoadImageFromAB reads when the caller passes no bundle name.
    /// </summary>
    private const string challengeImgABName = "decor_imgs";

    /// <summary>
    /// Counts the whole 86400-unit periods between two timestamps, in either order. Start 0 and end
    /// 200000 give 200000 / 86400 = 2.31, which truncates to 2.
    /// </summary>
    public static int NumOfDayOpenRoundedDown(long TS_Start, long TS_End)
    {
        long delta = (TS_End - TS_Start >= 0) ? TS_End - TS_Start : TS_Start - TS_End;
        return (int) (delta / (60 * 60 * 24));
    }

    /// <summary>
    /// Links the info-screen references and creates raceList, so AddRace and CleanChallengesList
    /// work from the first frame.
    /// </summary>
    protected override void OnAwake() {
	    _CreateAndLinkInfoMenu();

        raceList = new List<LobbyMenuRace>();

        base.OnAwake();
    }

    /// <summary>
    /// Coroutine that waits until NetworkManager exists, subscribes to room list updates and
    /// requests one. Then, if PlayerManager flagged a replay, it reopens the last race.
    /// </summary>
    private IEnumerator Start() {
        yield return new WaitUntil(() => NetworkManager.Instance != null);
        NetworkManager.Instance.OnRoomListUpdated += OnRoomListUpdated;
        NetworkManager.Instance.OnReceivedRoomListUpdate();

        // Resolves to 0 when PlayerManager is missing or no replay was requested, and 0 skips the
        // replay.
        int lastChallengeId = PlayerManager.Instance != null && PlayerManager.Instance.ReplayLastRace ? PlayerManager.Instance.LastChallengeId : 0;
        if (lastChallengeId != 0)
        {
            // The flag is cleared before replaying, so the replay runs once per request.
            PlayerManager.Instance.ReplayLastRace = false;
            if (!PlayerManager.Instance.LastIsPrivateRace)
            {
                // Waits for the list to fill, because id lookups on an empty raceInfos return
                // null. Then it opens the info screen and runs the play flow for that id.
                yield return new WaitUntil(() => raceInfos != null && raceInfos.Count > 0);
                OnRaceInfoPressed(lastChallengeId);
                OnRacePlayPressed(lastChallengeId);
            }
            else
            {
                // Private races are replayed through PrivateRaceScreen, if the scene has one,
                // instead of this screen's play flow.
                var privateRaceScreen = FindObjectOfType<PrivateRaceScreen>();
                if (privateRaceScreen != null)
                {
                    privateRaceScreen.Open();
                }
            }
        }
    }

    private void OnEnable()
    {
        // Shows the shared player info panel whenever the lobby is enabled. The sub-screen openers
        // hide it again.
        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.Show();
        }
    }

    //----------------------------------------
    // Perso Info Menu
    //----------------------------------------

    void _CreateAndLinkInfoMenu() {
        // Copies references out of the info manager's prefab link and registers this screen as its
        // signal receiver. When the manager is absent, every field set here stays null.
        if (lobbyMenuInfoManager) {
            var infoManager = lobbyMenuInfoManager;

            LobbyMenuInfoManager.InfoPrefabLink objectLinked = infoManager.GetInfoPrefabLink();
            infoManager.SetSignalReceiver(this);

            this.raceInfoScreen = objectLinked.raceInfoScreen;
            this.raceInfoScreenSubpage01 = objectLinked.raceInfoScreenSubpage01;
            this.raceInfoScreenSubpage02 = objectLinked.raceInfoScreenSubpage02;
            this.raceInfoScreenSubpage03 = objectLinked.raceInfoScreenSubpage03;
            this.raceInfoScreenRaceAssist = objectLinked.raceInfoScreenRaceAssist;
            this.raceInfoRaceNameText = objectLinked.raceInfoRaceNameText;
            this.raceInfoRaceTypeText = objectLinked.raceInfoRaceTypeText;
            this.raceInfoPlaceNameText = objectLinked.raceInfoPlaceNameText;
            this.raceInfoBoatNameText = objectLinked.raceInfoBoatNameText;
            this.raceInfoCourseNameText = objectLinked.raceInfoCourseNameText;
            this.raceInfoCategoryNameText = objectLinked.raceInfoCategoryNameText;
            this.raceInfoMinRaces = objectLinked.raceInfoMinRaces;
            this.raceNbQualified = objectLinked.raceNbQualified;
            this.raceInfoCourseImage = objectLinked.raceInfoCourseImage;
            this.raceInfoBoatImage = objectLinked.raceInfoBoatImage;
            this.raceInfoBannerImage = objectLinked.raceInfoBannerImage;
            this.raceInfoFlagImage = objectLinked.raceInfoFlagImage;
            this.raceInfoSmallImage = objectLinked.raceInfoSmallImage;
            this.raceInfoWideImage = objectLinked.raceInfoWideImage;
            this.raceInfoCountryNameText = objectLinked.raceInfoCountryName;
            this.vsrRoot = objectLinked.vsrRoot;
            this.raceInfoVsrRatingText = objectLinked.raceInfoVsrRatingText;
            this.raceInfo1stPlaceScoresText = objectLinked.raceInfo1stPlaceScoresText;
            this.raceInfoVsrRatingImage = objectLinked.raceInfoVsrRatingImage;
            this.vsrLogoRoot = objectLinked.vsrLogoRoot;
            this.raceInfoTextRoot = objectLinked.raceInfoTextRoot;
            this.priceButton = objectLinked.priceButton;
            this.priceButtonText = objectLinked.priceButtonText;
            this.spectatorScreen = objectLinked.spectatorScreen;
            this.m_rankingScreen = objectLinked.m_rankingScreen;
            // Same component as raceInfoScreenRaceAssist above, so both fields refer to one
            // assistance screen.
            this.m_assistScreen = objectLinked.raceInfoScreenRaceAssist;

            // TALRIRIX
            this.m_validateTALRIRIX_Screen = objectLinked.m_validateTALRIRIX_Screen;

            this.m_persoRankingScreen = objectLinked.m_persoRankingScreen;
        }
    }

    /// <summary>
    /// Destroys every listed race widget and forgets the races, so a reloaded list replaces them.
    /// </summary>
    public void CleanChallengesList() {

        // Widgets are destroyed only when challengesRoot is assigned, but raceInfos is cleared in
        // every case.
        if (challengesRoot) {
            var i = -1;
            while (++i < raceList.Count) {
                Destroy(raceList[i].gameObject);
            }

            // A new list replaces the old one, so entries that pointed at destroyed widgets are
            // dropped.
            raceList = new List<LobbyMenuRace>();
        }
        raceInfos.Clear();
    }

    /// <summary>
    /// Caches the dictionary and refreshes the rooms of every non-virtual race. Virtual races are
    /// skipped because they have no widget to update.
    /// </summary>
    public void OnRoomListUpdated(Dictionary<int, List<RoomInfo>> roomList) {
        m_cachedRoomList = roomList;

        foreach (var race in raceInfos)
        {
            if (race.isVirtualRace)
            {
                continue;
            }

            // The race's list is reset first, so a challenge missing from this update ends up with
            // an empty room list and its widget receives null.
            race.roomList = new List<RoomInfo>();
            if (roomList.ContainsKey(race.challengeId))
            {
                race.menuRace.UpdateRoom(roomList[race.challengeId]);
                race.roomList = roomList[race.challengeId];
            }
            else
            {
                race.menuRace.UpdateRoom(null);
            }
        }
    }

    /// <summary>
    /// Records the race and spawns its widget. The prefab is picked in priority order TALRIRIX,
    /// then match, then classic, so a race that is both TALRIRIX and match gets realRacePrefab.
    /// </summary>
    public void AddRace(RaceInfo ri) {
        raceInfos.Add(ri);

        LobbyMenuRace lm = null;

        if (ri.isVirtualRace) { //actually should never occur from now on
            // The early return leaves the race in raceInfos without a menuRace, which is why
            // OnRoomListUpdated skips virtual races.
            return;
        } else if (ri.isTALRIRIX) {
            lm = Instantiate(realRacePrefab);
        } else if (ri.isMatch) {
            lm = Instantiate(m_matchChallengePrefab);
        } else {
            lm = Instantiate(classicRacePrefab);
        }

        if (lm != null) {
            raceList.Add(lm);
            lm.transform.SetParent(challengesRoot);
            // After SetParent the widget is the last child. Index childCount - 2 moves it just
            // before the previous last child: with [A, B, End] plus new N, the count is 4 and N
            // goes to index 2, giving [A, B, N, End].
            lm.transform.SetSiblingIndex(challengesRoot.childCount -2);
            // Scale and position are reset after parenting so the widget sits at the layout's
            // default position and size.
            lm.transform.localScale = Vector3.one;
            lm.transform.localPosition = Vector3.zero;
        }

        if (lm != null)
        {
            ri.menuRace = lm;
            lm.Init(ri);
            // Playoffs pass -1 and other races pass their talririxLevel. The same rule is repeated
            // wherever a displayer is set up.
            lm.SetSSL(ri.isPlayOff ? -1 : ri.talririxLevel);

            _InitButtonListeners(lm);
        }

        // Scrolls back to the start. Toggling enabled makes the ScrollRect run its enable handling
        // again with the new content.
        scrollRect.horizontalNormalizedPosition = 0;
        scrollRect.enabled = false;
        scrollRect.enabled = true;
    }

    /// <summary>
    /// Exposes the list's scroll view to other lobby code.
    /// </summary>
    public ScrollRect ScrollRect {
        get { return scrollRect; }
    }

    /// <summary>
    /// Entry point of the join flow. The checks run in a fixed order: bundles loaded, playoff
    /// qualification, boat not upgrading, TALRIRIX compliance, and the full-lootbox warning. Only then
    /// come the password, ticket, access, survey and room steps.
    /// </summary>
    public void OnRacePlayPressed(int challengeId)
    {
        // Debounce: presses before clickAuthorizedFrom are only logged.
        if (Time.realtimeSinceStartup < clickAuthorizedFrom)
        {
            Debug.Log("loading...");
            return;
        }

        TranslationManager lManager = TranslationManager.Instance;

        Debug.Log("OnRacePlayPressed : " + challengeId, this);

        // If bundles are not ready, the error popup appears only when TranslationManager exists.
        // Otherwise the press does nothing.
        if (!BundleManager.Instance.IsInitialized)
        {
            if (lManager != null)
            {
                SimpleTextPopupDialog.Instance.Show(lManager.Get("error_generic_title_AB", string.Empty, "Error (AB)"), lManager.Get("error_generic_server", string.Empty, "A server error occurred"), lManager.Get("error_generic_try_again", string.Empty, "Please try again"), null);
            }
            return;
        }

        // Stored before the lookup, so the password and credit steps use this id even when the
        // race is missing from raceInfos.
        currentChallengeId = challengeId;
        var race = _GetRaceInfoByID(challengeId);
        if (race != null)
        {
            // Later steps and their callbacks read activeRaceInfo instead of receiving the race as
            // an argument.
            activeRaceInfo = race;

            SoundsManager.Instance.PlaySound(SoundAction.LobbyClick);

            // "%race_count%" is replaced with minRacesForRanking, and TALRIRIX races add a second
            // paragraph containing the open-day count. With 16 races and 200000 units open, the
            // text gets "16", then a blank line and "2".
            rankingRulesText = TranslationManager.Instance.Get("lobby_info_explanation_new", string.Empty, string.Empty).Replace("%race_count%", race.minRacesForRanking.ToString()) +
                               (race.isTALRIRIX ? "\n\n" + TranslationManager.Instance.Get("lobby_info_explanation_new_talririx", string.Empty, string.Empty).Replace("%N%", NumOfDayOpenRoundedDown(race.StartTS, race.EndTS).ToString()) : string.Empty);

            // Playoff races block unqualified players with a popup, and nothing else happens.
            if (race.isPlayOff && !GameSparksManager.Instance.playerDetails.talririx.isQualified) {
                SimpleTextPopupDialog.Instance.Show(lManager.Get("error_playoff_not_qualified_title", string.Empty, "Better luck next time!"), lManager.Get("error_playoff_not_qualified_main", string.Empty, "You are not qualified for the playoff"), lManager.Get("error_playoff_not_qualified_sub", string.Empty, "You can still join regattas as a spectator"), null);
                return;
            }

            // A boat that is being upgraded stops the flow. The overlay popup is preferred, then a
            // translated dialog, then fixed English text. The last two offer OpenMarina.
            if (Singleton<BoatsListManager>.Instance.IsBoatUpgrading(activeRaceInfo.boatID))
            {
                var popupOverlay = LobbyPopupsOverlayManager.Instance;
                if (popupOverlay != null)
                {
                    popupOverlay.ShowPopupBoatUpgrading();
                }
                else if (lManager != null)
                {
                    SimpleTextPopupDialog.Instance.Show(lManager.Get("error_boat_upgrade_title", string.Empty, "Boat in upgrade"), lManager.Get("error_boat_upgrade_main", string.Empty, "The boat is in upgrade"), lManager.Get("error_boat_upgrade_sub", string.Empty, "Please go to your marina to check it"), OpenMarina);
                }
                else
                {
                    SimpleTextPopupDialog.Instance.Show("Boat in upgrade", "The boat is in upgrade", "You will be redirected to your marina to check it", OpenMarina);
                }
                return;
            }

            // TALRIRIX races need a compliant player. Otherwise the validation screen opens, and its
            // return callback restarts this method.
            if (race.isTALRIRIX && !GameSparksManager.Instance.playerDetails.IsTALRIRIXCompliant) {
                // The validation screen takes over from here. activeRaceInfo stays set so
                // TALRIRIX_Return can find the race.
                OnValidateTALRIRIXPressed();
                return;
            }

            // The full-lootbox warning is shown until the player accepts it once (the PlayerPrefs
            // flag). Accepting continues through _OnFullBidonsPopupAccepted.
            if (GameSparksManager.Instance.playerDetails.IsFullOfLootbox() && !activeRaceInfo.isVirtualRace && PlayerPrefs.GetInt("accepted_full_bidons_warning", 0) == 0)
            {
                // The accept callback continues the flow. This method does not write the
                // PlayerPrefs flag.
                LobbyPopupsOverlayManager.Instance.ShowPopupFullBidons(_OnFullBidonsPopupAccepted);
            }
            else
            {
                // Virtual and arena races turn on every navigation helper before joining.
                if (activeRaceInfo.isVirtualRace || activeRaceInfo.isArena)
                {
                    NavigationHelpManager.Instance.InitHelpers(NavHelpType.ALL);
                }

                // This step is shared with _OnFullBidonsPopupAccepted: arm the debounce, then move on to
                // the password check.
                clickAuthorizedFrom = Time.realtimeSinceStartup + doubleClickDelay;
                _CheckPasswordNeeded();
            }
        }
    }

    /// <summary>
    /// Same continuation as the else branch of OnRacePlayPressed, minus the navigation helper
    /// set-up: it arms the debounce and moves on to the password check.
    /// </summary>
    private void _OnFullBidonsPopupAccepted()
    {
        clickAuthorizedFrom = Time.realtimeSinceStartup + doubleClickDelay;
        _CheckPasswordNeeded();
    }

    /// <summary>
    /// Public races go straight on without a password. Private races use the stored password for
    /// currentChallengeId when it is non-empty, and otherwise ask the player, with _OnPasswordTyped
    /// as the continuation.
    /// </summary>
    private void _CheckPasswordNeeded()
    {
        if (activeRaceInfo.isPrivate)
        {
            var pass = string.Empty;
            pass = _CheckPasswordForRace(currentChallengeId);
            if (pass != null && pass != string.Empty) {
                _OnPasswordTyped(pass);
            }
            else
            {
                var tManager = TranslationManager.Instance;
                if (tManager != null) {
                    SimpleTextFieldPopupDialog.Instance.Show(tManager.Get("challenge_password_popup_title", string.Empty, "Password required"), tManager.Get("challenge_password_popup_content", string.Empty, "Type the password"), _OnPasswordTyped);
                }
                else {
                    SimpleTextFieldPopupDialog.Instance.Show("Password required", "Type the password", _OnPasswordTyped);
                }
            }
        }
        else {
            _OnPasswordTyped();
        }
    }

    /// <summary>
    /// Ticket gate before the access request. Credits of at least nextRacePrice with a price above
    /// 0 raise a purchase confirmation. Any price of 0 or less, such as the default -1, goes
    /// straight on. Credits below the price offer the store and stop.
    /// </summary>
    private void _OnPasswordTyped(string pass = null)
    {
        // With price 50, 80 credits show the purchase popup and 30 credits show the store popup. A
        // missing CurrenciesManager or activeRaceInfo also leads to the store branch.
        if (CurrenciesManager.Instance && activeRaceInfo != null && CurrenciesManager.Instance.NumCredits >= activeRaceInfo.nextRacePrice)
        {
            if (activeRaceInfo.nextRacePrice > 0)
            {
                GenericPopupDialog.Instance.Show(
                    TranslationManager.Instance.Get("access_ticket_popup_title", string.Empty, "Require access ticket"),
                    string.Format(TranslationManager.Instance.Get("access_ticket_popup_payMoney", string.Empty, "You can buy an extra access ticket with {0} credits"), activeRaceInfo.nextRacePrice),
                    () => { _AcceptedToPayThenPassword(pass); }
                );

                return;
            }
        } else {
            GenericPopupDialog.Instance.Show(
                TranslationManager.Instance.Get("access_ticket_popup_title", string.Empty, "Require access ticket"),
                string.Format(TranslationManager.Instance.Get("access_ticket_popup_addMoney", string.Empty, "You lack the necessary {0} credits to buy an extra access ticket, would you like to go to the store?"), activeRaceInfo.nextRacePrice),
                () => { _OpenShopAndRegisterEvent(); }
            );

            return;
        }

        // The password is lowercased before it is sent. _ComparePassord does the same, so stored
        // and typed passwords are compared the same way.
        if (pass != null)
        {
            pass = pass.ToLower();
        }

        PlayerManager.Instance.GetChallengeAccess(activeRaceInfo.challengeId, pass, _OnChallengeAccessResponse);
    }

    /// <summary>
    /// Opens the credit shop. The close listener removes itself in _OnShopClosed, so repeated
    /// visits do not stack listeners.
    /// </summary>
    private void _OpenShopAndRegisterEvent()
    {
        CurrenciesManager.Instance.Show();
        CurrenciesManager.Instance.OnShopClosedListener.AddListener(_OnShopClosed);
        CurrenciesManager.Instance.OpenShop(VirtualGoodType.credits);
    }

    private void _OnShopClosed()
    {
        CurrenciesManager.Instance.Hide();
        CurrenciesManager.Instance.OnShopClosedListener.RemoveListener(_OnShopClosed);
    }

    /// <summary>
    /// Requests the ticket purchase for the active race. The success lambda carries the password
    /// along, and both failure callbacks go to _OnBuyTicketAccessFail.
    /// </summary>
    private void _AcceptedToPayThenPassword(string pass)
    {
        GameSparksManager.Instance.BuyTicketAccess(response =>  { _OnBuyTicketAccess(response, pass); }, activeRaceInfo.challengeId, _OnBuyTicketAccessFail, _OnBuyTicketAccessFail);
    }

    /// <summary>
    /// Overload for callers that have no password. It forwards null.
    /// </summary>
    private void _OnBuyTicketAccess(ResponseBuyTicketAccess ticketResponse)
    {
        _OnBuyTicketAccess(ticketResponse, null);
    }

    /// <summary>
    /// Applies the server's credit total, marks the active race and its raceInfos entry as paid,
    /// then sends the access request the purchase was gating.
    /// </summary>
    private void _OnBuyTicketAccess(ResponseBuyTicketAccess ticketResponse, string pass = null)
    {
        CurrenciesManager.Instance.SetCurrency(VirtualGoodType.credits, ticketResponse.creditsSum, true);
        activeRaceInfo.nextRacePrice = 0;
        activeRaceInfo.ticketBought = true;
        _SetRaceInfoPriceByID(activeRaceInfo.challengeId);

        if (pass != null)
        {
            pass = pass.ToLower();
        }

        PlayerManager.Instance.GetChallengeAccess(activeRaceInfo.challengeId, pass, _OnChallengeAccessResponse);
    }

    /// <summary>
    /// ERR115 shows the server's message under an "operation not allowed" popup. Any other failure
    /// shows the generic error dialog.
    /// </summary>
    private void _OnBuyTicketAccessFail(ResponseBuyTicketAccess ticketResponse)
    {
        TranslationManager tManager = TranslationManager.Instance;

        if (ticketResponse.HasRCError && ticketResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR115)
        {
            if (tManager != null)
            {
                SimpleTextPopupDialog.Instance.Show(tManager.Get("error_generic_title", string.Empty, "Error"), ticketResponse.RCError.Message, tManager.Get("error_operation_not_allowed", string.Empty, "Operation not allowed"), null);
            }
            else
            {
                SimpleTextPopupDialog.Instance.Show("Error", "You seem to be lacking some of the money required", "Operation not allowed", null);
            }
        }
        else
        {
            GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("error_generic_title", string.Empty, string.Empty), TranslationManager.Instance.Get("error_generic", string.Empty, string.Empty), null, true);
        }
    }

    /// <summary>
    /// Handles the access request. Errors fade the scene out, show a popup chosen by the error type
    /// and clear activeRaceInfo, except ERR107 and the credits-button case, which return early.
    /// Success stores the response and continues to the new-boat and survey steps.
    /// </summary>
    private void _OnChallengeAccessResponse(ResponseGetRoomAccessConfirmation accessResponse) {
        var tManager = TranslationManager.Instance;

        if (accessResponse.HasRCError || accessResponse.HasGSErrors) {
            GameManager.Instance.SceneController.FadeOut();
            // ERR100 and ERR101 both show the race as locked, using the server's message.
            if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR100 || accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR101) {
                if (tManager != null) {
                    SimpleTextPopupDialog.Instance.Show(tManager.Get("error_challenge_locked_title", string.Empty, "Locked"), accessResponse.RCError.Message, tManager.Get("error_generic_try_again_later", string.Empty, "Please try again later"), null);
                }
                else {
                    SimpleTextPopupDialog.Instance.Show("Locked", "The race is locked", "Please try again later", null);
                }
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR102) {
                // On a wrong password, the stored value for this race is erased so the next
                // attempt prompts again.
                if (tManager != null) {
                    SimpleTextPopupDialog.Instance.Show(tManager.Get("error_challenge_password_title", string.Empty, "Password failed"), accessResponse.RCError.Message, tManager.Get("error_generic_password", string.Empty, "Please try again"), null);
                }
                else {
                    SimpleTextPopupDialog.Instance.Show("Password failed", "Wrong password", "Please try again", null);
                }
                _AddEditPasswordForRace(currentChallengeId, null);
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR107) {
                // ERR107 returns before activeRaceInfo is cleared, because TALRIRIX_Return needs it to
                // restart the play flow.
                OnValidateTALRIRIXPressed();
                return;
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR108)
            {
                var popupOverlay = LobbyPopupsOverlayManager.Instance;
                if (popupOverlay != null)
                {
                    popupOverlay.ShowPopupBoatUpgrading();
                }
                else if (tManager != null)
                {
                    SimpleTextPopupDialog.Instance.Show(tManager.Get("error_boat_upgrade_title", string.Empty, "Boat in upgrade"), tManager.Get("error_boat_upgrade_main", string.Empty, "The boat is in upgrade"), tManager.Get("error_boat_upgrade_sub", string.Empty, "Please go to your marina to check it"), OpenMarina);
                }
                else
                {
                    SimpleTextPopupDialog.Instance.Show("Boat in upgrade", "The boat is in upgrade", "Please go to your marina to check it", OpenMarina);
                }
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.PARSE_ERROR) {
                // PARSE_ERROR is shown to the player as a failed ticket purchase for lack of
                // credits.
                if (tManager != null)
                {
                    SimpleTextPopupDialog.Instance.Show(tManager.Get(string.Empty, string.Empty, "No Credits"), tManager.Get(string.Empty, string.Empty, "The ticket cannot be bought"), tManager.Get(string.Empty, string.Empty, "You seem to not have enough credits to pay your ticket"), null);
                }
                else
                {
                    SimpleTextPopupDialog.Instance.Show("No Credits", "The ticket cannot be bought", "You seem to not have enough credits to pay your ticket", null);
                }
            }
            else {

                //Not Enough Credits
                var isErrorMessageFromServer = accessResponse.errorMessage != null && accessResponse.errorMessage.Length > 0;
                // With no server message, a valid challenge whose entry fee exceeds the local
                // credits triggers creditsButton. That path returns before activeRaceInfo is
                // cleared.
                if (!isErrorMessageFromServer)
                {
                    var challenge = PlayerManager.Instance.GetChallenge(currentChallengeId);
                    if (challenge.IsValid && CurrenciesManager.Instance.NumCredits < challenge.pricing.entry_fee)
                    {
                        if (creditsButton != null) { 
                            creditsButton.onClick.Invoke();
                            return;
                        }
                    }
                }

                // Each text falls back to fixed English when TranslationManager is missing. A
                // server message, when present, replaces the main line.
                var title = tManager != null ? tManager.Get("error_generic_title", string.Empty, "Error") : "Error";
                var message = isErrorMessageFromServer ? accessResponse.errorMessage : (tManager != null ? tManager.Get("error_generic_server", string.Empty, "A server error occurred") : "A server error occurred");
                var subMessage = tManager != null ? tManager.Get("error_generic_try_again_later", string.Empty, "Please try again later") : "Please try again later";
                SimpleTextPopupDialog.Instance.Show(title, message, subMessage, null);
            }

            activeRaceInfo = null;

            return;
        }

        // Kept for _DoJoinRoom, which passes it to the assistance screen.
        active_accessResponse = accessResponse;

        // A boat granted by the access response is given to the decorations and boat list
        // managers. When it is a valid new boat, the matching widgets refresh and the new-boat
        // popup shows, and closing that popup resumes at _ShowSurvey.
        if (accessResponse.givenBoat != null)
        {
            var boatDecoManager = Singleton<BoatsDecorationsManager>.Instance;
            if (boatDecoManager != null)
            {
                boatDecoManager.OnNewBoat(accessResponse);
            }

            var newBoatState = Singleton<BoatsListManager>.Instance != null ? Singleton<BoatsListManager>.Instance.OnNewBoat(accessResponse.givenBoat) : null;
            if (newBoatState != null && newBoatState.IsValid)
            {
                RefreshChallengeButtonsBoats(newBoatState.BoatId);

                var popupOverlay = LobbyPopupsOverlayManager.Instance;
                if (popupOverlay != null)
                {
                    GameManager.Instance.SceneController.FadeOut();
                    popupOverlay.ShowPopupNewBoat(newBoatState, _ShowSurvey);
                    return;
                }
            }
        }

        _ShowSurvey();
    }

    /// <summary>
    /// When a survey is due it opens with _DoJoinRoom as its continuation, and the player is marked
    /// as having answered at once. Otherwise the join follows directly.
    /// </summary>
    private void _ShowSurvey()
    {
        if (ScreenSurvey.Instance != null && ScreenSurvey.Instance.ShouldShow)
        {
            ScreenSurvey.Instance.Open(_DoJoinRoom);
            GameSparksManager.Instance.playerDetails.IsSurveyAnswered = true;
        }
        else
        {
            _DoJoinRoom();
        }
    }

    /// <summary>
    /// Both guards log and stop when an earlier step left no race or no access response. Races that
    /// are neither virtual nor arena go through the assistance screen, arena races join an arena
    /// room, and virtual races join directly.
    /// </summary>
    private void _DoJoinRoom()
    {
        if (activeRaceInfo == null)
        {
            Debug.LogError("[_DoJoinRoom] No proper active race info found");
            return;
        }

        if (active_accessResponse == null)
        {
            Debug.LogError("[_DoJoinRoom] No proper active access response found");
            return;
        }
        
        //No Assist on Arena
        if (!activeRaceInfo.isVirtualRace && !activeRaceInfo.isArena) {
            GameManager.Instance.SceneController.FadeOut();
            OnRaceAssistPressed(activeRaceInfo.challengeId, active_accessResponse, _TryCreateOrJoinRoom);
        }
        else if (activeRaceInfo.isArena)
        {
            _JoinArenaRoom();
        }
        else
        {
            _TryCreateOrJoinRoom();
        }
    }

    /// <summary>
    /// Joins an arena room sized by boatsNum. Failure fades out and shows a generic error. Success
    /// fades in and records the participation. activeRaceInfo is cleared in both cases.
    /// </summary>
    private void _JoinArenaRoom() {
        var tManager = TranslationManager.Instance;
        if (!NetworkManager.Instance.JoinArenaRoom(activeRaceInfo.challengeId, activeRaceInfo.boatsNum))
        {
            GameManager.Instance.SceneController.FadeOut();
            var title = tManager.Get("error_generic_title", string.Empty, "Error");
            var message = tManager.Get("error_generic_server", string.Empty, "A server error occurred");
            var subMessage = tManager.Get("error_generic_try_again_later", string.Empty, "Please try again later");
            SimpleTextPopupDialog.Instance.Show(title, message, subMessage, null);
        }
        else {
            GameManager.Instance.SceneController.FadeIn();
            AddParticipation(activeRaceInfo.challengeId);
        }

        activeRaceInfo = null;
    }

    /// <summary>
    /// Competitions with more than one player open the spectator screen in play mode instead of
    /// joining. Other challenges create or join a room, with the same error and success handling as
    /// the arena path. activeRaceInfo is cleared afterwards.
    /// </summary>
    private void _TryCreateOrJoinRoom() {
        var challenge = PlayerManager.Instance.GetChallenge(activeRaceInfo.challengeId);

        if (challenge.matchmaking.max_players > 1 && challenge.IsCompetition)
        {
            GameManager.Instance.SceneController.FadeOut();
            OnRaceViewPressed(activeRaceInfo.challengeId, true);
        }
        else
        {
            var tManager = TranslationManager.Instance;
            if (!NetworkManager.Instance.CreateOrJoinRoom(activeRaceInfo.challengeId, activeRaceInfo.boatsNum))
            {
                GameManager.Instance.SceneController.FadeOut();
                var title = tManager.Get("error_generic_title", string.Empty, "Error");
                var message = tManager.Get("error_generic_server", string.Empty, "A server error occurred");
                var subMessage = tManager.Get("error_generic_try_again_later", string.Empty, "Please try again later");
                SimpleTextPopupDialog.Instance.Show(title, message, subMessage, null);
            }
            else {
                GameManager.Instance.SceneController.FadeIn();
                AddParticipation(activeRaceInfo.challengeId);
            }
        }

        activeRaceInfo = null;
    }

    /// <summary>
    /// Opens the marina on the active race's boat. With no active race it uses the boat list's
    /// HighestLevelBoatWithUpgrade, or boat 0 when there is no boat list. Without a scene
    /// controller it does nothing.
    /// </summary>
    public void OpenMarina() {
        var gameManager = GameManager.Instance;
        var sceneController = gameManager != null ? gameManager.SceneController : null;
        if (sceneController == null)
        {
            return;
        }

        if (activeRaceInfo != null)
        {
            sceneController.LoadMarinaScene(activeRaceInfo.boatID);
        }
        else
        {
            var boatId = 0;
            var blm = Singleton<BoatsListManager>.Instance;
            if (blm != null)
            {
                boatId = blm.HighestLevelBoatWithUpgrade;
            }

            sceneController.LoadMarinaScene(boatId);
        }
    }

    /// <summary>
    /// Opens the options panel when one is assigned.
    /// </summary>
    public void OpenSettings() {
        if (optionsMenu != null) {
            optionsMenu.gameObject.SetActive(true);
        }
    }

    //TALRIRIX Validation
    void OnValidateTALRIRIXPressed()
    {
        // Closes the info, ranking, history and spectator screens, then opens TALRIRIX validation
        // with TALRIRIX_Return as its completion callback. The validation screen's race buttons
        // are rebound and the player info panel is hidden.
        Debug.Log("OnValidateTALRIRIXPressed", this);
        // This returns early when the assistance screen is missing, even though the screen that
        // gets shown is the TALRIRIX one.
        if (m_assistScreen == null) return;

        // Close Info
        if (raceInfoScreen != null) {
            raceInfoScreen.SetActive(false);
        }

        // Close Ranking
        if (m_rankingScreen != null) {
            m_rankingScreen.Hide(false);
        }

        if (m_persoRankingScreen != null) {
            m_persoRankingScreen.Hide(false);
        }

        if (spectatorScreen != null && spectatorScreen.gameObject != null){
            spectatorScreen.gameObject.SetActive(false);
        }

        // Show TALRIRIX validation
        m_validateTALRIRIX_Screen.Show(TALRIRIX_Return);
        _InitButtonListeners(m_validateTALRIRIX_Screen.RaceDisplayer);

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Called when TALRIRIX validation finishes. It needs activeRaceInfo to still be set.
    /// </summary>
    public void TALRIRIX_Return()
    {
        // Restarts the whole play flow for the same race. Because the debounce check runs first, a
        // return that comes within doubleClickDelay of the last armed press is dropped.
        OnRacePlayPressed(activeRaceInfo.challengeId);
    }

    /// <summary>
    /// Opens spectating for a race. playMode is passed to the spectator screen when the call comes
    /// from the join flow for multiplayer competitions.
    /// </summary>
    void OnRaceViewPressed(int challengeId, bool playMode = false)
    {
        Debug.Log("OnRaceViewPressed : " + challengeId, this);
        var race = _GetRaceInfoByID(challengeId);
        if (race == null)
        {
            return;
        }
        List<RoomInfo> roomsList = race.roomList;

        string roomName = null;
        // Only the first room is considered. With no rooms, roomName stays null.
        if (roomsList.Count > 0)
        {
            roomName = roomsList.ToArray()[0].name;
        }

        // Arena races that have a room are observed directly, without the spectator screen.
        if(race.isArena && !string.IsNullOrEmpty(roomName))
        {
            NetworkManager.Instance.CreateOrJoinObservationRoom(roomName, race.challengeId);
        }
        else //Perform spectator stuff
        {
            if(spectatorScreen != null && spectatorScreen.gameObject != null)
            {
                // Returns true only when the list was visible and got hidden. Its negation is
                // passed to the fade, so the sub-screen fades differently depending on whether it
                // replaced the list.
                var challengeListActive = _SetChallengesScreenEnabled(false);

			    // Close Info
			    if (raceInfoScreen != null) {
			        raceInfoScreen.SetActive(false);
			    }

                // Close Ranking
                if (m_rankingScreen != null) {
                    m_rankingScreen.Hide(false);
                }

                if (m_persoRankingScreen != null) {
                    m_persoRankingScreen.Hide(false);
                }

                var fadeIn = spectatorScreen.GetComponent<FadeInOnEnable>();
                if (fadeIn != null)
                {
                    fadeIn.Show(!challengeListActive);
                }

                // Show Spectator
                spectatorScreen.Init(race, playMode);
                spectatorScreen.gameObject.SetActive(true);
                spectatorScreen.RaceDisplayer.SetSSL(race.isPlayOff ? -1 : race.talririxLevel);
                _InitButtonListeners(spectatorScreen.RaceDisplayer);

                var displayer = PlayerInfoHelper.Instance;
                if (displayer != null) {
                    displayer.gameObject.SetActive(false);
                }

                OnRoomListUpdated(m_cachedRoomList); //needed to discriminate the spectator button
            }
            else
            {
                // Without a spectator screen, this falls back to an observation room, even when
                // roomName is null.
                NetworkManager.Instance.CreateOrJoinObservationRoom(roomName, challengeId);
            }
        }
    }

    /// <summary>
    /// Opens the podium ranking for a race after closing the other sub-screens. Its play action is
    /// routed back into OnRacePlayPressed, and the room cache is replayed so the spectator button
    /// reflects current rooms.
    /// </summary>
    void OnRacePodiumPressed(int challengeId)
    {
        Debug.Log("OnRacePodiumPressed : " + challengeId, this);
        if (m_rankingScreen == null) return;

        var race = _GetRaceInfoByID(challengeId);
        if (race == null)
        {
            return;
        }

        var challengeListActive = _SetChallengesScreenEnabled(false);

        // Close Info
        if (raceInfoScreen != null) {
            raceInfoScreen.SetActive(false);
        }

        if (m_persoRankingScreen != null) {
            m_persoRankingScreen.Hide(false);
        }

        if (spectatorScreen != null && spectatorScreen.gameObject != null){
            spectatorScreen.gameObject.SetActive(false);
        }

        // Show Ranking
        var fadeIn = m_rankingScreen.GetComponent<FadeInOnEnable>();
        if (fadeIn != null)
        {
            fadeIn.Show(!challengeListActive);
        }

        m_rankingScreen.Show(race, OnRacePlayPressed);
        m_rankingScreen.RaceDisplayer.SetSSL(race.isPlayOff ? -1 : race.talririxLevel);
        _InitButtonListeners(m_rankingScreen.RaceDisplayer);

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(false);
        }

        OnRoomListUpdated(m_cachedRoomList); //needed to discriminate the spectator button
    }

    /// <summary>
    /// Shows the assistance screen with the access response. callback is what the screen continues
    /// with, _TryCreateOrJoinRoom in the join flow. Unlike the other openers, it leaves the
    /// challenge list's visibility unchanged.
    /// </summary>
    void OnRaceAssistPressed(int challengeId, ResponseGetRoomAccessConfirmation roomInfo, System.Action callback = null)
    {
        Debug.Log("OnRaceAssistPressed : " + challengeId, this);
        if (m_assistScreen == null) return;

        RaceInfo race = _GetRaceInfoByID(challengeId);
        if (race == null)
        {
            return;
        }

        // Close Info
        if (raceInfoScreen != null) {
            raceInfoScreen.SetActive(false);
        }

        // Close Ranking
        if (m_rankingScreen != null) {
            m_rankingScreen.Hide(false);
        }

        if (m_persoRankingScreen != null) {
            m_persoRankingScreen.Hide(false);
        }

        if (spectatorScreen != null && spectatorScreen.gameObject != null){
            spectatorScreen.gameObject.SetActive(false);
        }

        // Show Assist
        m_assistScreen.Show(race, callback, roomInfo);
        _InitButtonListeners(m_assistScreen.RaceDisplayer);

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the personal history ranking in the same way as the podium, with its play action
    /// routed back into OnRacePlayPressed.
    /// </summary>
    void OnRaceMyHistoryPressed(int challengeId)
    {
        Debug.Log("OnRaceMyHistoryPressed : " + challengeId, this);
        if (m_persoRankingScreen == null)
        {
            return;
        }

        var race = _GetRaceInfoByID(challengeId);
        if (race == null)
        {
            return;
        }

        var challengeListActive = _SetChallengesScreenEnabled(false);

        // Close Info
        if (raceInfoScreen != null) {
            raceInfoScreen.SetActive(false);
        }

        // Close Ranking
        if (m_rankingScreen != null) {
            m_rankingScreen.Hide(false);
        }

        if (spectatorScreen != null && spectatorScreen.gameObject != null){
            spectatorScreen.gameObject.SetActive(false);
        }
        
        // Show Ranking
        var fadeIn = m_persoRankingScreen.GetComponent<FadeInOnEnable>();
        if (fadeIn != null)
        {
            fadeIn.Show(!challengeListActive);
        }

        m_persoRankingScreen.Show(race, OnRacePlayPressed);
        m_persoRankingScreen.RaceDisplayer.SetSSL(race.isPlayOff ? -1 : race.talririxLevel);
        _InitButtonListeners(m_persoRankingScreen.RaceDisplayer);

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(false);
        }

        OnRoomListUpdated(m_cachedRoomList); //needed to discriminate the spectator button
    }

    /// <summary>
    /// Linear search that returns the first race with this id, or logs an error and returns null.
    /// Callers treat null as a reason to stop.
    /// </summary>
    private RaceInfo _GetRaceInfoByID(int challengeId) {
        RaceInfo res = null;
        for (int i = 0; i < raceInfos.Count; i++)
        {
            if (raceInfos[i].challengeId == challengeId) {
                res = raceInfos[i];
                break;
            }
        }

        if (res == null) {
            Debug.LogError("Race infos not found with id " + challengeId , this);
        }

        return res;
    }
    /// <summary>
    /// Marks every entry with this id as paid, because the loop does not stop at the first match,
    /// and logs when none matched.
    /// </summary>
    private void _SetRaceInfoPriceByID(int challengeId) {
        bool raceFound = false;
        for (int i = 0; i < raceInfos.Count; i++)
        {
            if (raceInfos[i].challengeId == challengeId) {
                raceInfos[i].nextRacePrice = 0;
                raceInfos[i].ticketBought = true;
                raceFound = true;
            }
        }

        if (!raceFound) {
            Debug.LogError("Race infos not found with id " + challengeId +  ", could not change price for next course", this);
        }
    }

    /// <summary>
    /// Returns the next ticket price of the last pressed race. It gives 0 when no race was pressed
    /// or the id is not listed, and it can give -1 for races left at the default.
    /// </summary>
    public int GetPriceCurrentRace()
    {
        if(currentChallengeId == 0)
        {
            return 0;
        }

        if (raceInfos != null) {
            for (var i = 0; i < raceInfos.Count; i++)
            {
                if (raceInfos[i].challengeId == currentChallengeId) {
                    return raceInfos[i].nextRacePrice;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Scans slots 0 to 14 and stops at the first empty slot. The id is written there only when no
    /// earlier slot holds it. When all 15 are filled, the loop ends at 15 and the id goes to key
    /// _15. The current nickname is always recorded.
    /// </summary>
    private void AddParticipation(int raceID) {
        var participationFoundIndex = 0;
        var alreadyParticipated = false;
        for (; participationFoundIndex < 15; participationFoundIndex++) {
            if (PlayerPrefs.HasKey("ChallengeIDJoined_" + participationFoundIndex)) {
                var participatedId = PlayerPrefs.GetInt("ChallengeIDJoined_" + participationFoundIndex);
                if (participatedId == raceID) {
                    //Race already stored, no need to store it again
                    alreadyParticipated = true;
                }
            } else {
                break;
            }
        }

        if (!alreadyParticipated) {
            PlayerPrefs.SetInt("ChallengeIDJoined_" + participationFoundIndex, raceID);
        }
        PlayerPrefs.SetString("ChallengeIDJoined_lastUser", PlayerManager.Instance.Nickname);
    }

    /// <summary>
    /// Reads the contiguous slots, deletes them, and rewrites only ids still present in raceInfos,
    /// packed from slot 0. It returns whether raceID survived. Slots [5, 9, 7] with listed races
    /// {5, 7} become [5, 7], and raceID 9 returns false.
    /// </summary>
    private bool CheckIfAlreadyParticipated(int raceID) {
        var participatedList = new List<int>();
        for (var i = 0; i < 15; i++) {
            if (PlayerPrefs.HasKey("ChallengeIDJoined_" + i)) {
                participatedList.Add(PlayerPrefs.GetInt("ChallengeIDJoined_" + i));
                PlayerPrefs.DeleteKey("ChallengeIDJoined_" + i);
            } else {
                break;
            }
        }

        var returned = false;
        var index = 0;
        foreach (var participatedId in participatedList) {
            foreach (var race in raceInfos) {
                if (participatedId == race.challengeId) {
                    //Found an existing virtual race, keep the participation
                    PlayerPrefs.SetInt("ChallengeIDJoined_" + index, participatedId);
                    index++;
                    if(raceID == participatedId)
                    {
                        returned = true;
                    }
                    break;
                }
            }
        }

        return returned;
    }

    /// <summary>
    /// Wipes slots 0 to 14 only when a player with a non-empty nickname differs from the user who
    /// last wrote them. The stored user name itself is left in place.
    /// </summary>
    public static void ClearAllParticipated() {
        if (PlayerManager.Instance == null || PlayerManager.Instance.Nickname == string.Empty || PlayerPrefs.GetString("ChallengeIDJoined_lastUser") == PlayerManager.Instance.Nickname) {
            return;
        }

        for (var i = 0; i < 15; i++) {
            if (PlayerPrefs.HasKey("ChallengeIDJoined_" + i)) {
                PlayerPrefs.DeleteKey("ChallengeIDJoined_" + i);
            }
        }
    }

    //------------------------

    private void _AddEditPasswordForRace(int raceID, string password)
    {
        var passwordFoundIndex = 0;
        for (; passwordFoundIndex <= 15; passwordFoundIndex++)
        {
            if (PlayerPrefs.HasKey("ChallengeIDPasswordRace_" + passwordFoundIndex))
            {
                var racePasswordCached = PlayerPrefs.GetInt("ChallengeIDPasswordRace_" + passwordFoundIndex);
                if (racePasswordCached == raceID)
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }

        // With slots 0 to 14 filled and no match, the scan breaks at 15. CleanOldPassword then
        // leaves 5 slots, and the retry lands on slot 5.
        if (passwordFoundIndex == 15)
        {
            CleanOldPassword();
            _AddEditPasswordForRace(raceID, password);
            return;
        }
        else
        {
            if (password == null || password == string.Empty)
            { // erase old password
                PlayerPrefs.DeleteKey("ChallengeIDPasswordValue_" + passwordFoundIndex);
            }
            else
            {
                PlayerPrefs.SetInt("ChallengeIDPasswordRace_" + passwordFoundIndex, raceID);
                PlayerPrefs.SetString("ChallengeIDPasswordValue_" + passwordFoundIndex, password);
            }
        }

        PlayerPrefs.SetString("ChallengeIDPassword_lastUser", PlayerManager.Instance.Nickname);
    }

    /// <summary>
    /// Same scan as _AddEditPasswordForRace. It returns the value at the matching slot, or at the
    /// first empty slot, and null when that value key is absent, for example after a wrong password
    /// erased it.
    /// </summary>
    private string _CheckPasswordForRace(int raceID)
    {
        int passwordFoundIndex = 0;
        for (; passwordFoundIndex <= 15; passwordFoundIndex++)
        {
            if (PlayerPrefs.HasKey("ChallengeIDPasswordRace_" + passwordFoundIndex))
            {
                var racePasswordCached = PlayerPrefs.GetInt("ChallengeIDPasswordRace_" + passwordFoundIndex);
                if (racePasswordCached == raceID)
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }

        return PlayerPrefs.GetString("ChallengeIDPasswordValue_" + passwordFoundIndex, null);
    }

    /// <summary>
    /// Same user guard as ClearAllParticipated. It deletes slot pairs from 0 upward until the first
    /// missing race key, at most up to 15.
    /// </summary>
    public static void ClearAllPassword()
    {
        if (PlayerManager.Instance == null || PlayerManager.Instance.Nickname == string.Empty || PlayerPrefs.GetString("ChallengeIDPassword_lastUser") == PlayerManager.Instance.Nickname)
        {
            return;
        }

        var i = 0;
        while (PlayerPrefs.HasKey("ChallengeIDPasswordRace_" + i)  && i <= 15)
        {
            PlayerPrefs.DeleteKey("ChallengeIDPasswordRace_" + i);
            PlayerPrefs.DeleteKey("ChallengeIDPasswordValue_" + i);
            i++;
        }
    }

    /// <summary>
    /// Copies slots 10 to 14 into slots 0 to 4, then deletes pairs from slot 5 up to the first
    /// missing race key. Missing sources copy PlayerPrefs defaults: 0 for the race and an empty
    /// string for the value.
    /// </summary>
    public static void CleanOldPassword()
    {
        int i = 0;
        for (; i < 5; i++)
        {
            PlayerPrefs.SetInt("ChallengeIDPasswordRace_" + i, PlayerPrefs.GetInt("ChallengeIDPasswordRace_" + (i + 10)));
            PlayerPrefs.SetString("ChallengeIDPasswordValue_" + i, PlayerPrefs.GetString("ChallengeIDPasswordValue_" + (i + 10)));
        }
        while (PlayerPrefs.HasKey("ChallengeIDPasswordRace_" + i)  && i <= 15)
        {
            PlayerPrefs.DeleteKey("ChallengeIDPasswordRace_" + i);
            PlayerPrefs.DeleteKey("ChallengeIDPasswordValue_" + i);
            i++;
        }
    }

    /// <summary>
    /// Sends a lowercased password for validation, without going through the ticket or join steps.
    /// The response goes to _OnCompareAndStorePassword along with the race id and password.
    /// </summary>
    private void _ComparePassord(int raceID, string pass = null)
    {
        if (pass != null)
        {
            pass = pass.ToLower();
        }

        PlayerManager.Instance.GetChallengeAccess(raceID, pass , response => { _OnCompareAndStorePassword(response, raceID, pass); });
    }

    /// <summary>
    /// ERR102 asks again with a "failed" line and erases the stored value. Any other response,
    /// including other errors, stores the password and reopens the info screen marked as validated.
    /// </summary>
    private void _OnCompareAndStorePassword(ResponseGetRoomAccessConfirmation accessResponse, int raceID, string pass = null) {
        var tManager = TranslationManager.Instance;

        if (accessResponse.HasRCError || accessResponse.HasGSErrors) {
            if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR102)
            {
                if (tManager != null)
                {
                    PasswordArenaPopupDialog.Instance.Show(tManager.Get("challenge_password_popup_title", string.Empty, "Password required"), tManager.Get("challenge_password_popup_content", string.Empty, "Type the password"), tManager.Get("error_challenge_password_title", string.Empty, "Password failed"), response => { _ComparePassord(raceID, response); });
                }
                else
                {
                    PasswordArenaPopupDialog.Instance.Show("Password required", "Type the password", "Password failed", response => { _ComparePassord(raceID, response); });
                }

                _AddEditPasswordForRace(raceID, null);
                return;
            }
        }

        _AddEditPasswordForRace(raceID, pass);
        OnRaceInfoPressed(raceID, true);
    }

    /// <summary>
    /// Opens the info view for a race. Private races first go through password validation, which
    /// calls back here with hasValidatedPass true. The final view can be the podium instead of the
    /// info screen.
    /// </summary>
    public void OnRaceInfoPressed(int raceID, bool hasValidatedPass = false) {
        Debug.Log("OnRaceInfoPressed : " + raceID, this);

        var race = _GetRaceInfoByID(raceID);
        if (race != null && race.isPrivate && !hasValidatedPass)
        {
            // A stored password is checked with the server before anything is shown. Without one,
            // the player is prompted.
            var pass = null as string;
            pass = _CheckPasswordForRace(raceID);
            if (pass != null && pass != string.Empty) {
                _ComparePassord(raceID, pass);
            }
            else
            {
                var tManager = TranslationManager.Instance;
                if (tManager != null) {
                    PasswordArenaPopupDialog.Instance.Show(tManager.Get("challenge_password_popup_title", string.Empty, "Password required"), tManager.Get("challenge_password_popup_content", string.Empty, "Type the password"), string.Empty, response => { _ComparePassord(raceID, response); });
                }
                else {
                    PasswordArenaPopupDialog.Instance.Show("Password required", "Type the password", string.Empty, response => { _ComparePassord(raceID, response); });
                }
            }

            return;
        }

        if (race != null) {
            if (race.isMatch)
            {
                // Match races get a separate rules text. Other races use the same template as in
                // OnRacePlayPressed.
                rankingRulesText = TranslationManager.Instance.Get("lobby_info_match_ranking_rules_explanation", string.Empty, "Available soon");
            } else {
                rankingRulesText = TranslationManager.Instance.Get("lobby_info_explanation_new", string.Empty, string.Empty).Replace("%race_count%", race.minRacesForRanking.ToString()) +
                                   (race.isTALRIRIX ? "\n\n" + TranslationManager.Instance.Get("lobby_info_explanation_new_talririx", string.Empty, string.Empty).Replace("%N%", NumOfDayOpenRoundedDown(race.StartTS, race.EndTS).ToString()) : string.Empty);
            }

            if (raceInfoRaceNameText != null) {
                foreach (var textPro in raceInfoRaceNameText) {
                    textPro.text = race.raceName;
                }
            }

            if (raceInfoRaceTypeText != null)
            {
                foreach (var textPro in raceInfoRaceTypeText)
                {
                    // The label shows the TALRIRIX title first, then the match label, then the
                    // challenge label.
                    textPro.text = race.isTALRIRIX ? TranslationManager.Instance.Get("eswl_check_title", string.Empty, string.Empty) :
                                   race.isMatch ? TranslationManager.Instance.Get("lobby_info_type_match", null, "Match") :TranslationManager.Instance.Get("lobby_info_type_challenge", string.Empty, string.Empty);
                }
            }

            if (raceInfoPlaceNameText) {
                raceInfoPlaceNameText.text = string.IsNullOrEmpty(race.placeName) ? null : race.placeName.ToUpper();
            }

            if (raceInfoBoatNameText) {
                raceInfoBoatNameText.text = string.IsNullOrEmpty(race.boatName) ? "?" : race.boatName;
            }

            if (raceInfoCourseNameText) {
                raceInfoCourseNameText.text = race.courseName;
                // The course name's parent row is hidden when the name is empty.
                raceInfoCourseNameText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(race.courseName));
            }

            if (priceButton && priceButtonText)
            {
                if (race.nextRacePrice > 0)
                {
                    priceButton.SetActive(true);
                    // A price of 50 shows "-50". A price of 0 or less hides the badge.
                    priceButtonText.text = "-" + race.nextRacePrice;
                }
                else
                {
                    priceButton.SetActive(false);
                }
            }

            if (raceInfoCategoryNameText) {
                // The category row is hidden in every case.
                raceInfoCategoryNameText.transform.parent.gameObject.SetActive(false);
            }

            if (raceInfoMinRaces) {
                // The minimum-races row is hidden for match races and for counts of 0 or less.
                if (race.isMatch || race.minRacesForRanking <= 0)
                {
                    raceInfoMinRaces.text = null;
                    raceInfoMinRaces.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    raceInfoMinRaces.text = race.minRacesForRanking.ToString();
                    raceInfoMinRaces.transform.parent.gameObject.SetActive(true);
                }
            }

            if (raceNbQualified) {
                // Shows the open-day count, visible only for TALRIRIX races that are not playoffs.
                raceNbQualified.text = NumOfDayOpenRoundedDown(race.StartTS, race.EndTS).ToString();
                raceNbQualified.transform.parent.gameObject.SetActive(race.isTALRIRIX && !race.isPlayOff);
            }

            if (raceInfoVsrRatingText) {
                raceInfoVsrRatingText.text = TranslationManager.Instance.Get("lobby_info_vsr", race.vsrRank.ToString(), string.Empty);
            }

            if (raceInfo1stPlaceScoresText) {
                raceInfo1stPlaceScoresText.text = race.firstPlaceScore.ToString();
            }

            if (raceInfoBoatImage) {
                raceInfoBoatImage.SetupPath(race.boatImageUrl);
            }

            if (raceInfoCourseImage) {
				if (!string.IsNullOrEmpty(race.raceCourseUrl)) {
					raceInfoCourseImage.SetupPath(race.raceCourseUrl);
				}
				else
				{
					// Falls back to a sprite from Resources when the race has no course URL.
					raceInfoCourseImage.SetupSprite(Resources.Load<Sprite>("Textures/Parcours/random"));	//Pour afficher une jolie image (!= parcours background) quand on a un virtual sans parcours et besoin de mettre une image
				}
            }

            if (raceInfoFlagImage) {
                raceInfoFlagImage.gameObject.SetActive(true);

                if (!string.IsNullOrEmpty(race.placeCountryCode)) {
                    // The flag name is "flag-" followed by the country code. Without a code the
                    // flag is hidden.
                    LoadImageFromAB("flag-", race.placeCountryCode, raceInfoFlagImage);
                }
                else {
                    raceInfoFlagImage.gameObject.SetActive(false);
                }
            }

            if (raceInfoSmallImage) {
                var imgName = string.IsNullOrEmpty(race.placeImageName) ? "location-empty" : race.placeImageName;
                LoadImageFromAB(imgName, raceInfoSmallImage);
                raceInfoSmallImage.gameObject.SetActive(true);
            }

            if (raceInfoWideImage != null)
            {
                raceInfoWideImage.overrideSprite = null;
                // The Image component is disabled before loading. The load callback enables it, so
                // the wide image appears only once loading has finished, with the "-2" variant as
                // an override sprite.
                raceInfoWideImage.gameObject.SetActive(true);
                raceInfoWideImage.enabled = false;
                var imgName = string.IsNullOrEmpty(race.placeImageName)? "location-empty" : race.placeImageName;
                LoadImageFromAB(imgName, "-2", raceInfoWideImage, null, true);
            }

            if (raceInfoCountryNameText) {
                if (!string.IsNullOrEmpty(race.placeCountryName)) {
                    raceInfoCountryNameText.text = race.placeCountryName.ToUpper();
                }
                else {
                    raceInfoCountryNameText.text = string.Empty;
                }
            }

            if (vsrRoot) {
				vsrRoot.gameObject.SetActive(race.vsr);
				Debug.Log("VSR active: " + race.vsr, vsrRoot);
            }

            if (raceInfoVsrRatingImage != null && race.vsr) {
                Sprite sprite = null;

                if (race.vsrRank >= 1 && race.vsrRank <= 6)
                {
                    // Ranks 1 to 6 map to vsrLogos[0] to vsrLogos[5]. Any other rank is logged and
                    // clears the sprite.
                    sprite = vsrLogos[race.vsrRank - 1];
                }
                else
                {
                    Debug.LogErrorFormat("Unexpected VSR Rank: {0}", race.vsrRank);
                }

                raceInfoVsrRatingImage.sprite = sprite;
            }

            if (raceInfoBannerImage) {
                raceInfoBannerImage.SetupPath(race.raceBannerUrl);
            }

            // When a public event displayer is available for this race type, it is linked,
            // initialised and has its buttons rebound.
            if (LobbyMenuInfoManager.SetAndGetPublicEventDisplayer(race.isTALRIRIX, race.isMatch)) {
                lobbyMenuInfoManager.GetLinkButton(LobbyMenuInfoManager.GetPublicEventDisplayer());
                LobbyMenuInfoManager.GetPublicEventDisplayer().Init(race);
                LobbyMenuInfoManager.GetPublicEventDisplayer().SetSSL(race.isPlayOff ? -1 : race.talririxLevel);
                _InitButtonListeners(LobbyMenuInfoManager.GetPublicEventDisplayer());
            }

            // Podium first: no sub-screen open and the player already joined this race.
            // CheckIfAlreadyParticipated is evaluated last, so its PlayerPrefs pruning runs only
            // when every screen is closed.
            if (   !raceInfoScreen.activeInHierarchy
                && !m_rankingScreen.gameObject.activeInHierarchy
                && !m_persoRankingScreen.gameObject.activeInHierarchy
                && !spectatorScreen.gameObject.activeInHierarchy
                && !m_assistScreen.gameObject.activeInHierarchy
                && CheckIfAlreadyParticipated(raceID))
            {
                if (race.isMatch)
                {
                    rankingRulesText = TranslationManager.Instance.Get("lobby_info_match_ranking_rules_explanation", string.Empty, "Available soon");
                } else {
                    rankingRulesText = TranslationManager.Instance.Get("lobby_info_explanation_new", string.Empty, string.Empty).Replace("%race_count%", race.minRacesForRanking.ToString()) +
                                       (race.isTALRIRIX ? "\n\n" + TranslationManager.Instance.Get("lobby_info_explanation_new_talririx", string.Empty, string.Empty).Replace("%N%", NumOfDayOpenRoundedDown(race.StartTS, race.EndTS).ToString()) : string.Empty);
                }

                if (LobbyMenuInfoManager.SetAndGetPublicEventDisplayer(race.isTALRIRIX, race.isMatch)) {
                    lobbyMenuInfoManager.GetLinkButton(LobbyMenuInfoManager.GetPublicEventDisplayer());
                    LobbyMenuInfoManager.GetPublicEventDisplayer().Init(race);
                    LobbyMenuInfoManager.GetPublicEventDisplayer().SetSSL(race.isPlayOff ? -1 : race.talririxLevel);
                }

                OnRacePodiumPressed(raceID);
            }

            else if (TimeUtils.UnixTimeStampNowByTicks >= race.EndTS &&
                race.EndTS > 0 &&
                !raceInfoScreen.activeInHierarchy &&
                !m_rankingScreen.gameObject.activeInHierarchy &&
                !m_persoRankingScreen.gameObject.activeInHierarchy &&
                !spectatorScreen.gameObject.activeInHierarchy &&
                !m_assistScreen.gameObject.activeInHierarchy) //if the race has already ended, we don't display the play button
            {
                OnRacePodiumPressed(raceID);
            }
            else
            {
                // Otherwise the info screen replaces the list and the other sub-screens close. The
                // room cache is then replayed.
                var challengeListActive = _SetChallengesScreenEnabled(false);

                // Show Info
                if (raceInfoScreen) {
                    var fadeIn = raceInfoScreen.GetComponent<FadeInOnEnable>();
                    if (fadeIn != null)
                    {
                        fadeIn.Show(!challengeListActive);
                    }

                    raceInfoScreen.SetActive(true);
                    LobbyMenuInfoManager.GetPublicEventDisplayer().gameObject.SetActive(true);
                }

                // Close Spectator
                if (spectatorScreen) {
                    spectatorScreen.gameObject.SetActive(false);
                }

                // Close TALRIRIX assist
                if (m_assistScreen != null) {
                    m_assistScreen.gameObject.SetActive(false);
                }

                // Close Ranking
                if (m_rankingScreen != null) {
                    m_rankingScreen.Hide(false);
                }

                // Close Perso Ranking
                if (m_persoRankingScreen != null) {
                    m_persoRankingScreen.Hide(false);
                }

                var displayer = PlayerInfoHelper.Instance;
                if (displayer != null) {
                    displayer.gameObject.SetActive(false);
                }

                OnRoomListUpdated(m_cachedRoomList); //needed to discriminate the spectator button
            }
        }
    }

    /// <summary>
    /// Joins prefix and suffix, so "flag-" plus a code gives "flag-" followed by that code. When
    /// both parts are empty, nothing loads and an override sprite is cleared if requested.
    /// </summary>
    public static void LoadImageFromAB(string imgNamePrefix, string imgNameSuffix, Image destImage, string imgAB = null, bool isOverride = false)
    {
        if (string.IsNullOrEmpty(imgNamePrefix) && string.IsNullOrEmpty(imgNameSuffix)) //Nothing to load
        {
            if (isOverride && destImage != null) {
                destImage.overrideSprite = null;
            }
            return;
        }

        LoadImageFromAB(string.Format("{0}{1}", imgNamePrefix, imgNameSuffix), destImage, imgAB, isOverride);
    }

    /// <summary>
    /// Loads a texture from the named bundle, or from challengeImgABName when none is given. The
    /// callback builds a centre-pivot sprite at 1 pixel per unit and sets it as the override or the
    /// main sprite.
    /// </summary>
    public static void LoadImageFromAB(string imgName, Image destImage, string imgAB = null, bool isOverride = false)
    {
        if (string.IsNullOrEmpty(imgName)) //Nothing to load
        {
            if (isOverride && destImage != null) {
                destImage.overrideSprite = null;
            }
            return;
        }

	    var ab = imgAB != null ? imgAB : challengeImgABName;

        BundleManager.Instance.LoadTexture2D(ab, imgName, tex => {
            // The target can be destroyed before the load finishes. A missing texture only clears
            // an override. The image is enabled whenever the target still exists.
            if (destImage != null) {
                if (tex != null) {
                    var tempSpr =  Sprite.Create(tex, new Rect(0,0,tex.width, tex.height), new Vector2(0.5f, 0.5f), 1.0f);
                    if (isOverride) {
                        destImage.overrideSprite = tempSpr;
                    }
                    else {
                        destImage.sprite = tempSpr;
                    }
                    destImage.preserveAspect = true;
                } else if (isOverride)
                {
                    destImage.overrideSprite = null;
                }

                destImage.enabled = true;
            }
        });
    }

    /// <summary>
    /// Switches between subpages 1 and 2 and logs when neither is active. It then hides the VSR
    /// logo and text roots while subpage 3 is active. All three subpages must be assigned, or
    /// nothing happens.
    /// </summary>
    public void OnRaceInfoNextSubpagePressed() {
        Debug.Log("OnRaceInfoNextSubpagePressed", this);

        if (raceInfoScreenSubpage01 && raceInfoScreenSubpage02 && raceInfoScreenSubpage03)
        {
            if (raceInfoScreenSubpage01.activeSelf) {
                raceInfoScreenSubpage01.SetActive(false);
                raceInfoScreenSubpage02.SetActive(true);
            }
            else if (raceInfoScreenSubpage02.activeSelf) {
                raceInfoScreenSubpage01.SetActive(true);
                raceInfoScreenSubpage02.SetActive(false);
            }
            else {
                Debug.LogError("Impossible state!", this);
            }

            if (vsrLogoRoot) {
                vsrLogoRoot.SetActive(!raceInfoScreenSubpage03.activeSelf);
            }

            if (raceInfoTextRoot) {
                raceInfoTextRoot.SetActive(!raceInfoScreenSubpage03.activeSelf);
            }
        }
    }

    /// <summary>
    /// Performs the same switch between subpages 1 and 2 as the next handler, but leaves the VSR
    /// logo and text roots unchanged.
    /// </summary>
    public void OnRaceInfoPrevSubpagePressed() {
        Debug.Log("OnRaceInfoPrevSubpagePressed", this);

        if (raceInfoScreenSubpage01 && raceInfoScreenSubpage02 && raceInfoScreenSubpage03)
        {
            if (raceInfoScreenSubpage01.activeSelf) {
                raceInfoScreenSubpage01.SetActive(false);
                raceInfoScreenSubpage02.SetActive(true);
            }
            else if (raceInfoScreenSubpage02.activeSelf) {
                raceInfoScreenSubpage01.SetActive(true);
                raceInfoScreenSubpage02.SetActive(false);
            }
            else {
                Debug.LogError("Impossible state!", this);
            }
        }
    }

    /// <summary>
    /// Shows the list again and closes every sub-screen. The ranking screens get true where the
    /// per-race openers pass false.
    /// </summary>
    public void CloseAll()
    {
        _SetChallengesScreenEnabled(true);
        if (m_rankingScreen != null) {
            m_rankingScreen.Hide(true);
        }

        if (m_persoRankingScreen != null) {
            m_persoRankingScreen.Hide(true);
        }

        if (spectatorScreen != null && spectatorScreen.gameObject != null){
            spectatorScreen.gameObject.SetActive(false);
        }

        if (raceInfoScreen != null && raceInfoScreen != null) {
            raceInfoScreen.SetActive(false);
        }
    }

    public void HideListScreen()
    {
        _SetChallengesScreenEnabled(false);
    }

    /// <summary>
    /// Closes one sub-screen and shows the list again. Rankings close through Hide(false), and
    /// anything else is deactivated. The public event displayer is then relinked and the player
    /// info panel shown.
    /// </summary>
    public void OnRaceSubscreenClosePressed(GameObject subscreen)
    {
        Debug.Log("OnRaceInfoClosePressed", this);

        _SetChallengesScreenEnabled(true);
        if (subscreen != null) {
            var ranking = subscreen.GetComponent<LobbyMenuRanking>();
            if (ranking != null) {
                ranking.Hide(false);
            } else {
                subscreen.SetActive(false);
            }
        }
        lobbyMenuInfoManager.GetLinkButton(LobbyMenuInfoManager.GetPublicEventDisplayer());

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Race currently going through the play flow. OnRacePlayPressed sets it, and error handlers or
    /// join attempts clear it. TALRIRIX_Return dereferences it.
    /// </summary>
    private RaceInfo activeRaceInfo;
    /// <summary>
    /// Last successful access response. Nothing in this class resets it.
    /// </summary>
    private ResponseGetRoomAccessConfirmation active_accessResponse;

    /// <summary>
    /// Swaps to the school canvas and hides the challenge list and player info.
    /// OnClosingSchoolMission restores them.
    /// </summary>
    public void OnLoadingMenuAfterSchoolMission()
    {
        m_SchoolCanvas.SetActive(true);
        m_LobbyMenuCanvas.SetActive(false);
        m_ChallengeListFadeIn.Hide();
        m_ChallengeListFadeIn.gameObject.SetActive(false);

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(false);
        }
    }

    public void OnClosingSchoolMission()
    {
        m_SchoolCanvas.SetActive(false);
        m_LobbyMenuCanvas.SetActive(true);
        m_ChallengeListFadeIn.Show(false);
        m_ChallengeListFadeIn.gameObject.SetActive(true);

        var displayer = PlayerInfoHelper.Instance;
        if (displayer != null) {
            displayer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Unsubscribes from room list updates so NetworkManager stops calling into a destroyed screen.
    /// </summary>
    private void OnDestroy() {
        if (NetworkManager.Instance != null) {
            NetworkManager.Instance.OnRoomListUpdated -= OnRoomListUpdated;
        }
    }

    /// <summary>
    /// Routes a displayer's buttons to this screen's handlers. Existing listeners are removed first
    /// because the same shared displayers are rebound on every open. The lambdas read ChallengeId
    /// when clicked, so a re-initialised displayer targets its current race.
    /// </summary>
    private void _InitButtonListeners(LobbyMenuRace raceDisplayer)
    {
        if (raceDisplayer == null)
        {
            return;
        }

        if (raceDisplayer.PlayButton)
        {
            raceDisplayer.PlayButton.onClick.RemoveAllListeners();
            raceDisplayer.PlayButton.onClick.AddListener(() => OnRacePlayPressed(raceDisplayer.ChallengeId));
        }

        if (raceDisplayer.InfoButton)
        {
            raceDisplayer.InfoButton.onClick.RemoveAllListeners();
            raceDisplayer.InfoButton.onClick.AddListener(() => OnRaceInfoPressed(raceDisplayer.ChallengeId));
        }

        if (raceDisplayer.PodiumButton)
        {
            raceDisplayer.PodiumButton.onClick.RemoveAllListeners();
            raceDisplayer.PodiumButton.onClick.AddListener(() => OnRacePodiumPressed(raceDisplayer.ChallengeId));
        }

        if (raceDisplayer.MyHistoryButton) {
            raceDisplayer.MyHistoryButton.onClick.RemoveAllListeners();
            raceDisplayer.MyHistoryButton.onClick.AddListener(() => OnRaceMyHistoryPressed(raceDisplayer.ChallengeId));
        }

        if (raceDisplayer.CameraButton)
        {
            raceDisplayer.CameraButton.onClick.RemoveAllListeners();
            raceDisplayer.CameraButton.onClick.AddListener(() => OnRaceViewPressed(raceDisplayer.ChallengeId));
        }
    }

    /// <summary>
    /// Refreshes each listed widget whose boat anchor currently shows this boat. Ids of 0 or less
    /// are ignored, and destroyed or anchorless widgets are skipped.
    /// </summary>
    public void RefreshChallengeButtonsBoats(int boatId)
    {
        if (boatId <= 0)
        {
            return; //Not a valid boat id
        }

        var nbRaces = raceList != null ? raceList.Count : 0;
        for (var i = 0; i < nbRaces; i++)
        {
            var race = raceList[i];
            if (race == null)
            {
                continue;
            }

            var boatAnchor = race.GetComponentInChildren<ChallengeButtonBoatAnchor>();
            if (boatAnchor == null || boatAnchor.CurrentBoatId != boatId)
            {
                continue;
            }

            boatAnchor.RefreshBoat();
        }
    }

    /// <summary>
    /// Sets the list's visibility and returns true only when that changed it. A missing list or one
    /// already in the requested state returns false.
    /// </summary>
    private bool _SetChallengesScreenEnabled(bool value)
    {
        if (challengesListScreen != null && challengesListScreen.activeSelf != value) {
            challengesListScreen.SetActive(value);
            return true;
        }
        return false;
    }

    public const string BoatIconName = "icon";
}
