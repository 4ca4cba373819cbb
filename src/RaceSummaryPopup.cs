/*
 * Fills a Unity end-of-race summary panel and fades it in: write-only properties push general and
 * personal statistics into labels, and a shared list of player records drives a classification
 * table and a chart of each player's place over race progress. Callers clear the data, register
 * players with LegsChartAddPlayer and then feed place changes through LegsChartAddPositionChange;
 * OnEnable (or a direct RebuildTables call) sorts that list by last place and builds both tables
 * from it. InitRewardPanel fills the reward widgets and switches artwork on the last challenge's
 * isTALRIRIX flag, looked up through PlayerManager. Slider and scroll-rect handlers mirror each
 * other with inverted values, and the button handlers end by calling NetworkManager.ReturnToLobby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cinemachine;
using static AlvaRen.Common.Protocol.RaceSummary;
using AlvaRen.Common.Settings;
using Services.GameSparks;

public class RaceSummaryPopup : MonoBehaviour
{
    /// <summary>
    /// Alpha added per second by Update during the fade-in; at 1.0 the panel goes from 0 to fully
    /// opaque in about one second, at 2.0 in about half a second.
    /// </summary>
    [Range(0, float.MaxValue)]
    [SerializeField]
    private float m_fadeSpeed = 1.0f;

    /// <summary>
    /// Hidden for as long as this popup is enabled and shown again on disable; both handlers use it
    /// without a null check, so it must be assigned.
    /// </summary>
    [SerializeField]
    private GameObject m_mainCanvasContainer;

    /// <summary>
    /// Initialised on every OnEnable before the tables are rebuilt; used without a null check.
    /// </summary>
    [SerializeField]
    private WindowsScrollController windowScrollController;

    /// <summary>
    /// Not serialized: Awake takes the first CanvasGroup found on this object or its children, and
    /// every use tolerates it being null.
    /// </summary>
    [Header("Display")]
    private CanvasGroup m_canvasGroup;

    /// <summary>
    /// Hidden at the start of InitRewardPanel and shown again only for a non-duel race in game
    /// mode.
    /// </summary>
    [SerializeField] private GameObject replayButton;

    /// <summary>
    /// Toggled by ShowHelpBubble; its text is chosen in _ShowHelpBubble.
    /// </summary>
    [SerializeField]
    private Bubble helpBubble;

    #region GENERAL STATS

    /// <summary>
    /// Each general stat has a Name label for a player name and a Num label for the value; any
    /// label may be left unassigned, because every setter skips a missing label.
    /// </summary>
    [Header("General stats")]
    [SerializeField]
    private TextMeshProUGUI uiLargestNumOfPenaltiesName;

    [SerializeField]
    private TextMeshProUGUI uiLargestNumOfPenaltiesNum;

    [SerializeField]
    private TextMeshProUGUI uiShortestDistSailedName;

    [SerializeField]
    private TextMeshProUGUI uiShortestDistSailedNum;

    [SerializeField]
    private TextMeshProUGUI uiBestMaxSpeedName;

    [SerializeField]
    private TextMeshProUGUI uiBestMaxSpeedNum;

    [SerializeField]
    private TextMeshProUGUI uiBestAverageSpeedName;

    [SerializeField]
    private TextMeshProUGUI uiBestAverageSpeedNum;

    [SerializeField]
    private TextMeshProUGUI uiBestWindMaxSpeedName;

    [SerializeField]
    private TextMeshProUGUI uiBestWindMaxSpeedNum;

    [SerializeField]
    private TextMeshProUGUI uiLargestNumberOfGybesName;

    [SerializeField]
    private TextMeshProUGUI uiLargestNumberOfGybesNum;

    [SerializeField]
    private TextMeshProUGUI uiBestStartName;

    [SerializeField]
    private TextMeshProUGUI uiBestStartNum;

    #endregion GENERAL STATS

    #region PERSONNAL STATS

    /// <summary>
    /// Personal stats only have value labels; their setters below format units, percentages and
    /// times.
    /// </summary>
    [Header("Personal stats")]
    [SerializeField]
    private TextMeshProUGUI uiTotalDistanceNum;

    [SerializeField]
    private TextMeshProUGUI uiMaxSpeedNum;

    [SerializeField]
    private TextMeshProUGUI uiAvgSpeedNum;

    [SerializeField]
    private TextMeshProUGUI uiMaxWindSpeed;

    [SerializeField]
    private TextMeshProUGUI uiMinWindSpeed;

    [SerializeField]
    private TextMeshProUGUI uiMaxWindShiftLeft;

    [SerializeField]
    private TextMeshProUGUI uiMaxWindShiftRight;

    [SerializeField]
    private TextMeshProUGUI uiUpwindSailing;

    [SerializeField]
    private TextMeshProUGUI uiDownwindSailing;

    [SerializeField]
    private TextMeshProUGUI uiReachingSailing;

    [SerializeField]
    private TextMeshProUGUI uiNumberOfTracks;

    [SerializeField]
    private TextMeshProUGUI uiNumberOfGibes;

    [SerializeField]
    private TextMeshProUGUI uiTimeAtStartingLine;

    [SerializeField]
    private TextMeshProUGUI uiPenaltiesNum;

    #endregion PERSONAL STATS

    #region CLASSIFICATION

    /// <summary>
    /// One instance of this prefab is created per player under rootForClassificationLines, whose
    /// first child is kept as the title row on each rebuild.
    /// </summary>
    [Header("Classification")]
    [SerializeField]
    private PlaceEntry classificationLinePrefab;

    [SerializeField]
    private RectTransform rootForClassificationLines;

    /// <summary>
    /// The scroll rect and slider below are kept in step by OnGeneralSliderValueChanged and
    /// OnGeneralScrollRectValueChanged, which invert the value each way.
    /// </summary>
    [SerializeField]
    private ScrollRect classificationScrollRect;

    [SerializeField]
    private Slider classificationSlider;

    /// <summary>
    /// Shown with one of the medal sprites only when the local player ends in places 1 to 3.
    /// </summary>
    [SerializeField]
    private Image medalImage;

    /// <summary>
    /// Each sprite pair below has an ES and an InShore variant; a challenge with isTALRIRIX set
    /// gets the ES one.
    /// </summary>
    [SerializeField]
    private Sprite goldMedalInShore;

    [SerializeField]
    private Sprite goldMedalES;

    [SerializeField]
    private Sprite silverMedalInShore;

    [SerializeField]
    private Sprite silverMedalES;

    [SerializeField]
    private Sprite bronzeMedalInShore;

    [SerializeField]
    private Sprite bronzeMedalES;

    [SerializeField]
    private Image placeBgImage;

    [SerializeField]
    private Sprite placeBgInshore;

    [SerializeField]
    private Sprite placeBgES;

    [SerializeField]
    private Image topBgImage;

    [SerializeField]
    private Sprite topBgInshore;

    [SerializeField]
    private Sprite topBgES;

    #endregion CLASSIFICATION

    #region OTHER

    [Header("Other")]
    [SerializeField]
    private GameObject inshoreLogo;

    [SerializeField]
    private GameObject esLogo;

    [SerializeField]
    private TextMeshProUGUI challengeLabel;

    [SerializeField]
    private TextMeshProUGUI challengeNb;

    [SerializeField]
    private TextMeshProUGUI placeText;

    /// <summary>
    /// Receives the lootbox icon loaded from Resources at "Textures/Bidon/Icon/" plus the lootbox
    /// id.
    /// </summary>
    [SerializeField]
    private Image bidonImage;

    [SerializeField]
    private GameObject challengePointsContainer;

    [SerializeField]
    private TextMeshProUGUI challengePointsNb;

    [SerializeField]
    private GameObject goldContainer;

    [SerializeField]
    private TextMeshProUGUI goldNb;

    /// <summary>
    /// Both objects must carry a TextMeshProUGUI, since InitRewardPanel writes its text through
    /// GetComponent without a check.
    /// </summary>
    [SerializeField]
    private GameObject averageUp;

    [SerializeField]
    private GameObject averageDown;

    [SerializeField]
    private GameObject eloContainer;

    [SerializeField]
    private TextMeshProUGUI eloNb;

    [SerializeField]
    private TextMeshProUGUI xpNb;
    
    [SerializeField]
    private GameObject lootboxContainer;

    [SerializeField]
    private TextMeshProUGUI lootboxTime;

    [SerializeField]
    private GameObject noLootbox;

    #endregion OTHER

    #region LEGS CHART

    /// <summary>
    /// One row of this prefab is created per player under rootForLines; a "Curves" object holding
    /// the chart segments is added after the rows.
    /// </summary>
    [Header("Legs chart")]
    [SerializeField]
    private RaceSummaryPlayerLine playerLinePrefab;

    [SerializeField]
    private RectTransform rootForLines;

    [SerializeField]
    private ScrollRect legsChartScrollRect;

    [SerializeField]
    private Slider legsChartSlider;

    /// <summary>
    /// Local origin of the chart: a point at race progress p and 1-based place n sits at this
    /// corner plus (chartWidth * p, 0, 0) plus chartStep * (n - 1); with width 100 and step
    /// (0,-20,0), p = 0.5 and n = 3 gives the corner plus (50,-40,0).
    /// </summary>
    [SerializeField]
    private Vector3 chartLeftTopCorner = Vector3.zero;

    [SerializeField]
    private float chartWidth = 100f;

    [SerializeField]
    private Vector3 chartStep = Vector3.zero;

    /// <summary>
    /// Width in race progress of each drawn place change; with 0.025, a change at 0.4 is drawn from
    /// 0.3875 to 0.4125.
    /// </summary>
    [SerializeField]
    private float posChangeDuration = 0.025f;

    [SerializeField]
    private RectTransform rootForLegsTitle;

    [SerializeField]
    private TextMeshProUGUI legNumberPrefab;

    /// <summary>
    /// Origin and total width for the leg number labels; label i of num is placed at i *
    /// legsTitleWidth / num along x.
    /// </summary>
    [SerializeField]
    private Vector3 legsTitleLeftTopCorner = Vector3.zero;

    [SerializeField]
    private float legsTitleWidth = 100f;

    #endregion LEGS CHART

    /// <summary>
    /// Shows the translated skipper count, and is emptied when only one player is listed.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI uiSkipersNumText;

    /// <summary>
    /// Like every property below, this is write-only with no backing field: the value goes straight
    /// into its label and is dropped when the label is not assigned.
    /// </summary>
    public string GeneralLargestNumOfPenaltiesName
    {
        set
        {
            if (uiLargestNumOfPenaltiesName)
            {
                uiLargestNumOfPenaltiesName.text = value;
            }
        }
    }

    public int GeneralLargestNumOfPenaltiesNum
    {
        set
        {
            if (uiLargestNumOfPenaltiesNum)
            {
                uiLargestNumOfPenaltiesNum.text = value.ToString();
            }
        }
    }

    public string GeneralShortestDistSailedName
    {
        set
        {
            if (uiShortestDistSailedName)
            {
                uiShortestDistSailedName.text = value;
            }
        }
    }

    /// <summary>
    /// The "0.00 " format keeps two decimals and a trailing space before the translated "nm" unit,
    /// so 3.456 shows as "3.46 " followed by the unit.
    /// </summary>
    public float GeneralShortestDistSailedNum
    {
        set
        {
            if (uiShortestDistSailedNum)
            {
                uiShortestDistSailedNum.text = value.ToString("0.00 ") + Singleton<TranslationManager>.Instance.Get("nm");
            }
        }
    }

    public string GeneralBestMaxSpeedName
    {
        set
        {
            if (uiBestMaxSpeedName)
            {
                uiBestMaxSpeedName.text = value;
            }
        }
    }

    /// <summary>
    /// The "0.0 " format rounds to one decimal before the translated "kts" unit, so 12.34 shows as
    /// "12.3 " followed by the unit.
    /// </summary>
    public float GeneralBestMaxSpeedNum
    {
        set
        {
            if (uiBestMaxSpeedNum)
            {
                uiBestMaxSpeedNum.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    public string GeneralBestAverageSpeedName
    {
        set
        {
            if (uiBestAverageSpeedName)
            {
                uiBestAverageSpeedName.text = value;
            }
        }
    }

    public float GeneralBestAverageSpeedNum
    {
        set
        {
            if (uiBestAverageSpeedNum)
            {
                uiBestAverageSpeedNum.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    public string GeneralBestWindMaxSpeedName
    {
        set
        {
            if (uiBestWindMaxSpeedName)
            {
                uiBestWindMaxSpeedName.text = value;
            }
        }
    }

    public float GeneralBestWindMaxSpeedNum
    {
        set
        {
            if (uiBestWindMaxSpeedNum)
            {
                uiBestWindMaxSpeedNum.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    public string GeneralLargestNumberOfGybesName
    {
        set
        {
            if (uiLargestNumberOfGybesName)
            {
                uiLargestNumberOfGybesName.text = value;
            }
        }
    }

    public int GeneralLargestNumberOfGybesNum
    {
        set
        {
            if (uiLargestNumberOfGybesNum)
            {
                uiLargestNumberOfGybesNum.text = value.ToString();
            }
        }
    }

    public string GeneralBestStartName
    {
        set
        {
            if (uiBestStartName)
            {
                uiBestStartName.text = value;
            }
        }
    }

    public float GeneralBestStartNum
    {
        set
        {
            if (uiBestStartNum)
            {
                // value is the number of seconds
                int minutes = (int)value / 60;
                int seconds = (int)value % 60;
                // The fractional part times ten gives a single tenths digit, so 125.37 seconds
                // becomes 2 minutes, 5 seconds and 3, shown as "02:05.3"; minutes are not capped,
                // so 3700 seconds shows as "61:40.0".
                int mils = (int)((value - (int)value) * 10);
                uiBestStartNum.text = minutes.ToString("00") + ":" + seconds.ToString("00") + "." + mils.ToString();
            }
        }
    }

    public float PersonalTotalDistanceNum
    {
        set
        {
            if (uiTotalDistanceNum)
            {
                uiTotalDistanceNum.text = value.ToString("0.00 ") + Singleton<TranslationManager>.Instance.Get("nm");
            }
        }
    }

    public float PersonalMaxSpeedNum
    {
        set
        {
            if (uiMaxSpeedNum)
            {
                uiMaxSpeedNum.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    public float PersonalAvgSpeedNum
    {
        set
        {
            if (uiAvgSpeedNum)
            {
                uiAvgSpeedNum.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    public float PersonalMaxWindSpeed
    {
        set
        {
            if (uiMaxWindSpeed)
            {
                uiMaxWindSpeed.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    public float PersonalMinWindSpeed
    {
        set
        {
            if (uiMinWindSpeed)
            {
                uiMinWindSpeed.text = value.ToString("0.0 ") + Singleton<TranslationManager>.Instance.Get("kts");
            }
        }
    }

    /// <summary>
    /// The degree sign is literal text in the format, so 12.34 shows as "12.3°".
    /// </summary>
    public float PersonalMaxWindShiftLeft
    {
        set
        {
            if (uiMaxWindShiftLeft)
            {
                uiMaxWindShiftLeft.text = value.ToString("0.0°");
            }
        }
    }

    public float PersonalMaxWindShiftRight
    {
        set
        {
            if (uiMaxWindShiftRight)
            {
                uiMaxWindShiftRight.text = value.ToString("0.0°");
            }
        }
    }

    /// <summary>
    /// The "%" in a custom .NET format multiplies by 100, so the value is a fraction: 0.256 shows
    /// as "25.6%".
    /// </summary>
    public float PersonalUpwindSailing
    {
        set
        {
            if (uiUpwindSailing)
            {
                uiUpwindSailing.text = value.ToString("0.0%");
            }
        }
    }

    public float PersonalDownwindSailing
    {
        set
        {
            if (uiDownwindSailing)
            {
                uiDownwindSailing.text = value.ToString("0.0%");
            }
        }
    }

    public float PersonalReachingSailing
    {
        set
        {
            if (uiReachingSailing)
            {
                uiReachingSailing.text = value.ToString("0.0%");
            }
        }
    }

    public int PersonalNumberOfTracks
    {
        set
        {
            if (uiNumberOfTracks)
            {
                uiNumberOfTracks.text = value.ToString();
            }
        }
    }

    public int PersonalNumberOfGibes
    {
        set
        {
            if (uiNumberOfGibes)
            {
                uiNumberOfGibes.text = value.ToString();
            }
        }
    }

    public float PersonalTimeAtStartingLine
    {
        set
        {
            if (uiTimeAtStartingLine)
            {
                // value is the number of seconds
                int minutes = (int)value / 60;
                int seconds = (int)value % 60;
                // Same conversion as GeneralBestStartNum: 75.48 seconds gives 1 minute, 15 seconds
                // and tenths digit 4, shown as "01:15.4".
                int mils = (int)((value - (int)value) * 10);
                uiTimeAtStartingLine.text = minutes.ToString("00") + ":" + seconds.ToString("00") + "." + mils.ToString();
            }
        }
    }

    public int PersonalPenaltiesNum
    {
        set
        {
            if (uiPenaltiesNum)
            {
                uiPenaltiesNum.text = value.ToString();
            }
        }
    }

    /// <summary>
    /// Per-player record created by LegsChartAddPlayer; its positions list grows through
    /// LegsChartAddPositionChange, and RebuildClassificationTable may overwrite challengePoints.
    /// </summary>
    public class PlayerInfo
    {
        public int ActorId;
        public bool isLocalPlayer;
        public string name;
        public Color color;
        public float eloPoints;
        public int challengePoints;
        public List<PosChangeInfo> positions;
        public PlayerStatus status;
        public float finishTime;
        public float intervalTime;
        public string Country;
        public bool isCertified;

        /// <summary>
        /// Place of the latest recorded point, or 0 when no points exist yet.
        /// </summary>
        public int LastPosition
        {
            get
            {
                if (positions != null && positions.Count > 0)
                {
                    return positions[positions.Count - 1].position;
                }
                return 0; // 0 = Invalid
            }
        }

        /// <summary>
        /// The hash uses only ActorId; Equals is not overridden, so comparisons between records
        /// stay by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return ActorId.GetHashCode();
        }
    }

    /// <summary>
    /// One chart point: raceProgress is scaled by chartWidth (0 to 1 covers the full width), and
    /// position is a 1-based place turned into a row offset by subtracting 1.
    /// </summary>
    public struct PosChangeInfo
    {
        public float raceProgress;
        public int position;

        public PosChangeInfo(float progress, int pos)
        {
            raceProgress = progress;
            position = pos;
        }
    }

    /// <summary>
    /// Chooses the status text in the legs chart; only Finished shows a numeric place and can be
    /// given challenge points automatically in the classification table.
    /// </summary>
    public enum PlayerStatus
    {
        Finished,
        DidNotFinish,
        Disqualified,
        Racing
    }

    /// <summary>
    /// Shared by every table builder; RebuildTables reorders it in place by last place, so later
    /// reads see the sorted order.
    /// </summary>
    private List<PlayerInfo> players = new List<PlayerInfo>();

    /// <summary>
    /// Alpha starts at 0 so the fade in Update begins from invisible the first time the panel is
    /// shown.
    /// </summary>
    private void Awake()
    {
        m_canvasGroup = GetComponentInChildren<CanvasGroup>();
        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = 0.0f;
        }
    }

    /// <summary>
    /// Tables are rebuilt on every enable, so player and place data must be fed in before the
    /// object is activated; data added afterwards needs an explicit RebuildTables call.
    /// </summary>
    private void OnEnable()
    {
        windowScrollController.Init();

        // Hide in-game UI
        m_mainCanvasContainer.SetActive(false);
        // Force rebuilding all tables
        RebuildTables();
        // Play the intro animation
        PlayEnterAnimation();
    }

    /// <summary>
    /// Resetting alpha makes the next enable fade in from invisible again.
    /// </summary>
    private void OnDisable()
    {
        // Restore in-game UI
        m_mainCanvasContainer.SetActive(true);
        // Reset popup animation
        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = 0.0f;
        }
    }

    void Update()
    {
        // Adds alpha each frame until it reaches 1; at fadeSpeed 1 and 60 frames per second that
        // is about 60 frames.
        if (m_canvasGroup != null && m_canvasGroup.alpha < 1.0f)
        {
            m_canvasGroup.alpha += Time.deltaTime * m_fadeSpeed;
        }
    }

    /// <summary>
    /// Only the data is cleared; the existing rows and curves stay on screen until the next
    /// rebuild.
    /// </summary>
    public void LegsChartClearPlayersData()
    {
        players.Clear();
    }

    /// <summary>
    /// Replaces the leg labels with num - 1 new ones: for num = 4 it creates "1", "2" and "F" at a
    /// quarter, half and three quarters of legsTitleWidth; num of 1 or less only clears the old
    /// labels.
    /// </summary>
    public void LegsChartSetLegsNum(int num)
    {
        // Sanity check
        if (rootForLegsTitle == null)
        {
            return;
        }

        // Get rid of the previous lines
        while (rootForLegsTitle.childCount > 0)
        {
            // DestroyImmediate removes the child at once so childCount drops each pass; a deferred
            // Destroy would leave the count unchanged and the loop would not end.
            DestroyImmediate(rootForLegsTitle.GetChild(0).gameObject);
        }

        for (int i = 1; i < num; i++)
        {
            TextMeshProUGUI instance = Instantiate(legNumberPrefab);
            instance.name = "Leg_" + num;
            // The parent is set while keeping world values, so scale, rotation and position are
            // reset to local values right after.
            instance.transform.SetParent(rootForLegsTitle);
            if (i < num - 1)
            {
                instance.text = i.ToString();
            }
            else
            {
                instance.text = "F";
            }
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localPosition = legsTitleLeftTopCorner + new Vector3(i * legsTitleWidth / num, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Builds a new record from the ranking and user data; the new record has no positions, so
    /// registering an actor again replaces its record and discards any place points recorded for it
    /// so far.
    /// </summary>
    public void LegsChartAddPlayer(ActorRanking actorRanking, User user, float finishTime, float intervalTime, PlayerStatus playerStatus, bool isSolo = false)
    {
        PlayerInfo pInfo = new PlayerInfo();
        pInfo.ActorId = actorRanking.ActorID;
        pInfo.name = user.Name;
        pInfo.color = user.Color;
        pInfo.status = playerStatus;
        pInfo.finishTime = finishTime;
        pInfo.intervalTime = intervalTime;
        pInfo.isLocalPlayer = user.IsLocal;
        pInfo.eloPoints = actorRanking.EloPoints;
        pInfo.challengePoints = actorRanking.ChallengePoints;
        pInfo.Country = user.Country;
        pInfo.isCertified = user.IsCertified;

        // Matching skips null entries; an existing actor keeps its slot in the list, and a new one
        // is appended.
        int index = players.FindIndex(p => p != null && p.ActorId == pInfo.ActorId);
        if (index > -1)
        {
            players[index] = pInfo;
        }
        else
        {
            players.Add(pInfo);
        }
    }

    /// <summary>
    /// Records a place change as two points bracketing raceProgress by half of posChangeDuration:
    /// previous place 3 and new place 2 at 0.5 give (0.4875, 3) and (0.5125, 2); actors not
    /// registered yet are ignored.
    /// </summary>
    public void LegsChartAddPositionChange(float raceProgress, int position, int actorId)
    {
        PlayerInfo pInfo = _GetPlayerInfoByActorID(actorId);
        if (pInfo == null)
        {
            return;
        }
        if (pInfo.positions == null)
        {
            pInfo.positions = new List<PosChangeInfo>();
        }
        // On the first call there is no earlier point, so both points use the new place and the
        // curve starts flat.
        int prevPosition = position;
        if (pInfo.positions.Count > 0)
        {
            prevPosition = pInfo.positions[pInfo.positions.Count - 1].position;
        }

        PosChangeInfo prevPosInfo = new PosChangeInfo(raceProgress - posChangeDuration * 0.5f, prevPosition);
        PosChangeInfo newPosInfo = new PosChangeInfo(raceProgress + posChangeDuration * 0.5f, position);
        pInfo.positions.Add(prevPosInfo);
        pInfo.positions.Add(newPosInfo);
    }

    /// <summary>
    /// Linear search that skips null entries and returns null for an empty list or an unknown id.
    /// </summary>
    RaceSummaryPopup.PlayerInfo _GetPlayerInfoByActorID(int actorID)
    {
        int count = players.Count;
        if (count <= 0)
        {
            return null;
        }
        RaceSummaryPopup.PlayerInfo playerInfo = null;
        int i = 0;
        for (; i < count; i++)
        {
            playerInfo = players[i];
            if (playerInfo == null)
            {
                continue;
            }
            if (playerInfo.ActorId == actorID)
            {
                return playerInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Sorts the list by last recorded place, lowest first, then updates the skipper count and
    /// rebuilds both tables from that order; an empty list returns before touching any UI.
    /// </summary>
    public void RebuildTables()
    {
        if (players.Count == 0)
        {
            return;
        }
        // Sort the players according to their last position
        for (int i = 0; i < players.Count - 1; i++)
        {
            for (int j = i + 1; j < players.Count; j++)
            {
                // Reads each player's last point directly, so every player needs at least one
                // recorded place before this runs; last places 3, 1, 2 end up ordered 1, 2, 3.
                if (players[i].positions[players[i].positions.Count - 1].position > players[j].positions[players[j].positions.Count - 1].position)
                {
                    var tmp = players[i];
                    players[i] = players[j];
                    players[j] = tmp;
                }
            }
        }

        if (uiSkipersNumText)
        {
            if (players.Count > 1)
            {
                // The player count is passed as a string argument to the "stats_skipers_num"
                // translation.
                uiSkipersNumText.text = Singleton<TranslationManager>.Instance.Get("stats_skipers_num", players.Count.ToString());
            }
            else
            {
                uiSkipersNumText.text = string.Empty;
            }
        }

        RebuildClassificationTable();
        RebuildLegsChart();
    }

    /// <summary>
    /// Reassigns points to the existing classification entries, giving place i + 1 to the i-th
    /// PlaceEntry returned; GetComponentsInChildren returns them in hierarchy order and skips
    /// inactive ones by default.
    /// </summary>
    public void UpdateChallengePoints()
    {
        if (rootForClassificationLines != null)
        {
            SerializableServerSettings.GamePoints gp = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.gamePoints;
            PlaceEntry[] placeEntries = rootForClassificationLines.GetComponentsInChildren<PlaceEntry>();
            for (int i = 0; i < placeEntries.Length; i++)
            {
                placeEntries[i].SetupPoints(gp.GetGamePoints(i + 1, placeEntries.Length), placeEntries.Length);
            }
        }
    }

    /// <summary>
    /// Flags the last race for replay before returning to the lobby through OnReturnToPortClick.
    /// </summary>
    public void OnNewReplayButtonPressed()
    {
        if (Singleton<PlayerManager>.Instance)
        {
            Singleton<PlayerManager>.Instance.ReplayLastRace = true;
        }
        OnReturnToPortClick();
    }

    /// <summary>
    /// Requests access to the last challenge with its stored lobby password; the answer arrives in
    /// _OnChallengeAccessResponse.
    /// </summary>
    public void OnReplayButtonPressed()
    {
        int challengeId = Singleton<PlayerManager>.Instance.LastChallengeId;
        string lobbyPassword = Singleton<PlayerManager>.Instance.LastLobbyPassword;

        Singleton<PlayerManager>.Instance.GetChallengeAccess(challengeId, lobbyPassword, _OnChallengeAccessResponse);        
    }

    /// <summary>
    /// Both the error path and the success path end with ReturnToLobby; on error a dialog is shown
    /// first, chosen by the response error type.
    /// </summary>
    void _OnChallengeAccessResponse(ResponseGetRoomAccessConfirmation accessResponse)
    {
        TranslationManager tm = Singleton<TranslationManager>.Instance;

        if (accessResponse.HasRCError || accessResponse.HasGSErrors)
        {
            // ERR101 shows the "locked" dialog with the server message as its body; when no
            // TranslationManager exists, fixed English strings are used instead.
            if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR101)
            {
                if (tm != null)
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show(
                        tm.Get("error_challenge_locked_title", string.Empty, "Locked"),
                        accessResponse.RCError.Message,
                        tm.Get("error_generic_try_again_later", string.Empty, "Please try again later"));
                }
                else
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show("Locked", "The race is locked", "Please try again later");
                }
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR102)
            {
                if (tm != null)
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show(
                        tm.Get("error_challenge_password_title", string.Empty, "Password failed"),
                        accessResponse.RCError.Message,
                        tm.Get("error_generic_try_again", string.Empty, "Please try again"));
                }
                else
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show("Password failed", "Wrong password", "Please try again");
                }
            }
            else
            {
                // A non-empty errorMessage from the response replaces the generic server-error
                // body; title and footer stay generic.
                bool customMsg = accessResponse.errorMessage != null && accessResponse.errorMessage.Length > 0;
                string lbl1 = tm != null ? tm.Get("error_generic_title", string.Empty, "Error") : "Error";
                string lbl2 = customMsg ? accessResponse.errorMessage : (tm != null ? tm.Get("error_generic_server", string.Empty, "A server error occurred") : "A server error occurred");
                string lbl3 = tm != null ? tm.Get("error_generic_try_again_later", string.Empty, "Please try again later") : "Please try again later";

                Singleton<SimpleTextPopupDialog>.Instance.Show(lbl1, lbl2, lbl3);
            }

            Singleton<NetworkManager>.Instance.ReturnToLobby();
            return;
        }

        Singleton<NetworkManager>.Instance.ReturnToLobby();
    }

    /// <summary>
    /// Keeps the title row, then adds one entry per player in the sorted order with place i + 1 and
    /// a flag set on odd indexes, and uses the local player's place for the place text and medal.
    /// </summary>
    private void RebuildClassificationTable()
    {
        // Sanity check
        if (rootForClassificationLines == null)
        {
            return;
        }
        if (classificationLinePrefab == null)
        {
            return;
        }

        // Get rid of the previous lines
        while (rootForClassificationLines.childCount > 1)
        {
            // Remove all but title
            DestroyImmediate(rootForClassificationLines.GetChild(1).gameObject);
        }

        // Create lines for every player
        PlayerInfo pInfo = null;
        SerializableServerSettings.GamePoints gp = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.gamePoints;
        // The challenge is dereferenced for the medal choice, so a local player in the top three
        // needs a challenge to exist for the last challenge id.
        Challenge challenge = Singleton<PlayerManager>.Instance.GetChallenge(Singleton<PlayerManager>.Instance.LastChallengeId);

        for (int i = 0; i < players.Count; i++)
        {
            pInfo = players[i];
            int currPlace = i + 1;
            PlaceEntry instance = Instantiate(classificationLinePrefab);
            // Writes into the shared record, so the filled-in value stays for later rebuilds;
            // first place of 8 finishers with 0 points gets gp.GetGamePoints(1, 8).
            if (pInfo.challengePoints == 0 && pInfo.status == PlayerStatus.Finished)
            {
                // Hack: influence challengePoints thanks to gamePoints
                pInfo.challengePoints = gp.GetGamePoints(currPlace, players.Count);
            }
            if (instance)
            {
                instance.transform.SetParent(rootForClassificationLines, false);
                instance.Setup(i + 1, pInfo, i % 2 == 1, players.Count);
                if (pInfo.isLocalPlayer)
                {
                    if (medalImage)
                    {
                        // Places 1 to 3 show a medal with a 150 font size for the place text;
                        // other places hide the medal and use 200.
                        if (currPlace > 0 && currPlace <= 3)
                        {
                            placeText.fontSize = 150;
                            medalImage.gameObject.SetActive(true);
                            if (currPlace == 1)
                            {
                                medalImage.sprite = challenge.isTALRIRIX ? goldMedalES : goldMedalInShore;
                            }
                            else if (currPlace == 2)
                            {
                                medalImage.sprite = challenge.isTALRIRIX ? silverMedalES : silverMedalInShore;
                            }
                            else
                            {
                                medalImage.sprite = challenge.isTALRIRIX ? bronzeMedalES : bronzeMedalInShore;
                            }
                        }
                        else
                        {
                            placeText.fontSize = 200;
                            medalImage.gameObject.SetActive(false);
                        }
                    }
                    if (placeText)
                    {
                        placeText.text = currPlace.ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works in three passes: create one row per player with its status text, then write start
    /// names in order of each player's first recorded place, then draw the curve segments.
    /// </summary>
    private void RebuildLegsChart()
    {
        // Sanity check
        if (rootForLines == null)
        {
            return;
        }
        if (playerLinePrefab == null)
        {
            return;
        }

        // Get rid of the previous lines
        while (rootForLines.childCount > 0)
        {
            DestroyImmediate(rootForLines.GetChild(0).gameObject);
        }

        // Create lines for every player
        PlayerInfo pInfo = null;
        for (int i = 0; i < players.Count; i++)
        {
            pInfo = players[i];
            RaceSummaryPlayerLine instance = Instantiate(playerLinePrefab);
            if (instance)
            {
                instance.transform.SetParent(rootForLines, false);
                string status = string.Empty;
                switch (pInfo.status)
                {
                    // A finished player shows its sorted place i + 1, while the other statuses
                    // show translated short codes.
                    case PlayerStatus.Finished: status = (i + 1).ToString(); break;
                    case PlayerStatus.DidNotFinish: status = Singleton<TranslationManager>.Instance.Get("stats_dnf"); break;
                    case PlayerStatus.Disqualified: status = Singleton<TranslationManager>.Instance.Get("stats_dsq"); break;
                    case PlayerStatus.Racing: status = Singleton<TranslationManager>.Instance.Get("stats_rac"); break;
                    default: Debug.LogError("Unknown PlayerStatus : " + pInfo.status.ToString()); break;
                }
                // The alternating flag is true on even indexes here, unlike the classification
                // table, which uses odd ones.
                instance.Init(pInfo.name, status, pInfo.color, i % 2 == 0);
            }
        }

        // Sort the text according to the quickest skipers
        // First step : sort id according to position
        int nbPlayers = players.Count;
        // Maps each player's first recorded place to an array slot: first places A = 2 and B = 1
        // give [B, A]; places of 0 or above the player count are skipped and leave that slot at 0.
        int[] idsSortedByPosition = new int[nbPlayers];
        for (int i = 0; i < nbPlayers; i++)
        {
            var positions = (pInfo = players[i]).positions;
            if (positions.Count > 0)
            {
                int pos = positions[0].position;
                int posIndex = pos - 1;
                if (pos != 0 && pos <= nbPlayers)
                {
                    idsSortedByPosition[posIndex] = players[i].ActorId;
                }
            }
        }

        // Second step : sort names according to range
        for (int i = 0; i < players.Count; i++)
        {
            // Row i gets the name of the player whose id is in slot i, with the local player's
            // name wrapped in bold tags.
            int playerListIndexAccordingToPosition = i;
            int actorID = idsSortedByPosition[i];
            for (int j = 0; j < players.Count; j++)
            {
                if (players[j].ActorId == actorID)
                {
                    pInfo = players[j];
                    break;
                }
            }

            if (playerListIndexAccordingToPosition >= 0 && playerListIndexAccordingToPosition < rootForLines.childCount)
            {
                Transform child = rootForLines.GetChild(playerListIndexAccordingToPosition);
                if (child)
                {
                    RaceSummaryPlayerLine line = child.GetComponent<RaceSummaryPlayerLine>();
                    if (line && pInfo != null)
                    {
                        if (pInfo.isLocalPlayer)
                        {
                            line.StartName = "<b>" + pInfo.name + "</b>";
                        }
                        else
                        {
                            line.StartName = pInfo.name;
                        }
                    }
                }
            }
        }

        // Create lines container
        GameObject curvesContainer = new GameObject();
        curvesContainer.transform.SetParent(rootForLines);
        curvesContainer.name = "Curves";
        curvesContainer.transform.localPosition = Vector3.zero;
        curvesContainer.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 7.83f);
        curvesContainer.transform.localScale = Vector3.one;

        // Create curve for every players
        for (int i = 0; i < players.Count; i++)
        {
            pInfo = players[i];

            // Each recorded point j - 1 is joined to point j, and the last point is extended flat
            // to progress 1.0; nothing is drawn before the first point.
            if (pInfo.positions != null && pInfo.positions.Count > 0)
            {
                int currPosStartIdx = i;
                int currPosStopIdx = i;

                float currProgressStart = 0.0f;
                float currProgressStop = 1.0f;

                // Points (0.4875, 3) and (0.5125, 2) give a sloped segment between the two rows
                // and a flat one on row 2 from 0.5125 to 1.0.
                for (int j = 1; j <= pInfo.positions.Count; j++)
                {
                    currProgressStart = pInfo.positions[j - 1].raceProgress;
                    currPosStartIdx = pInfo.positions[j - 1].position - 1;

                    if (j == pInfo.positions.Count)
                    {
                        currProgressStop = 1.0f;
                        currPosStopIdx = pInfo.positions[j - 1].position - 1;
                    }
                    else
                    {
                        currProgressStop = pInfo.positions[j].raceProgress;
                        currPosStopIdx = pInfo.positions[j].position - 1;
                    }

                    // Places become row indexes by subtracting 1, so place 1 lies on the corner's
                    // row itself.
                    Vector3 leftLineCorner = chartLeftTopCorner + new Vector3(chartWidth * currProgressStart, 0.0f, 0.0f) + chartStep * currPosStartIdx;
                    Vector3 rightLineCorner = chartLeftTopCorner + new Vector3(chartWidth * currProgressStop, 0.0f, 0.0f) + chartStep * currPosStopIdx;

                    AddSegment(leftLineCorner, rightLineCorner, pInfo.color, curvesContainer.transform, pInfo.isLocalPlayer);
                }
            }
            else
            {
                Debug.LogError("Positions array is null or empty!");
            }
        }
    }

    /// <summary>
    /// Draws one segment as a coloured Image centred between the points and rotated so its local up
    /// axis follows p2 - p1; its y scale is the length times 0.01 and its x scale is 0.05, doubled
    /// for the local player.
    /// </summary>
    private void AddSegment(Vector3 p1, Vector3 p2, Color color, Transform root, bool isMe)
    {
        GameObject canvasGO = new GameObject("Canvas", typeof(RectTransform));
        canvasGO.transform.SetParent(root);

        Image canvas = canvasGO.AddComponent<Image>();
        if (canvas)
        {
            canvas.color = color;
        }

        canvasGO.transform.localPosition = Vector3.Lerp(p1, p2, 0.5f);
        // From (0,0) to (30,40) the length is 50, so the y scale is 0.5 and the centre is (15,20);
        // for a 100-unit-tall rect that gives a bar as tall as the segment.
        canvasGO.transform.localScale = new Vector3(0.05f * (isMe ? 2.0f : 1.0f), (p2 - p1).magnitude * 0.01f, 0.05f);
        canvasGO.transform.localRotation = Quaternion.LookRotation(Vector3.forward, p2 - p1);
    }

    /// <summary>
    /// Disabling the object runs OnDisable, which shows the in-game UI again and resets the fade.
    /// </summary>
    public void OnStayOnWaterClick()
    {
        // Hide the popup without doing anything
        gameObject.SetActive(false);
    }

    public void OnReturnToPortClick()
    {
        // Leave output resolution unchanged as it will change when the scene will be loaded
        Singleton<NetworkManager>.Instance.ReturnToLobby();
    }

    /// <summary>
    /// Called last in OnEnable; the visible fade-in itself comes from Update.
    /// </summary>
    public void PlayEnterAnimation()
    {
    }

    /// <summary>
    /// Last positive race number passed to InitRewardPanel, compared with the challenge race count
    /// in _ShowHelpBubble; it stays 0 until such a call.
    /// </summary>
    int _nbRace;
    /// <summary>
    /// Fills the reward widgets in turn: replay button, elo, challenge points, average or gold, xp,
    /// lootbox, branding, title and race counter; apart from the branding images, logos and labels,
    /// the widgets are used without null checks.
    /// </summary>
    public void InitRewardPanel(int nbRace, int challengePoint, float oldAvg, float newAvg, int gold, double elo, int xp, string lootboxId, long lootboxTS)
    {
        Challenge challenge = Singleton<PlayerManager>.Instance.GetChallenge(Singleton<PlayerManager>.Instance.LastChallengeId);

        if (replayButton != null)
        {
            replayButton.SetActive(false);

            // Replay is offered only for a non-duel race in game mode; it stays
            // hidden otherwise.
            if (!Singleton<PlayerManager>.Instance.LastIsDuel && Singleton<NetworkManager>.Instance.GameMode == NetworkManager.Mode.Game)
                replayButton.SetActive(true);
        }

        // A NaN elo hides the block; otherwise the value is truncated toward zero, so 12.9 shows
        // "+ 12" and -3.7 shows "- 3", and a value that truncates to 0 takes the second branch.
        if (!double.IsNaN(elo))
        {
            int eloValue = (int)elo;
            eloContainer.SetActive(true);
            if (eloValue > 0)
            {
                eloNb.text = "+ " + eloValue.ToString();
            }
            else
            {
                eloNb.text = "- " + (-eloValue).ToString();
            }
        }
        else
        {
            eloContainer.SetActive(false);
        }

        // Positive points show "+ n", negative ones "- n", and zero hides the block.
        if (challengePoint > 0) // Normal finish, gold finish use oppositepoints (< 0)
        {
            challengePointsContainer.SetActive(true);

            challengePointsNb.text = "+ " + challengePoint.ToString();
            goldContainer.SetActive(false);
        }
        else if (challengePoint < 0)
        {
            challengePointsContainer.SetActive(true);

            challengePointsNb.text = "- " + (-challengePoint).ToString();
            goldContainer.SetActive(false);
        }
        else
        {
            challengePointsContainer.SetActive(false);
        }
        // These resets leave only one of average up, average down or gold visible, as decided by
        // gold below; they also override the earlier goldContainer calls.
        averageDown.SetActive(false);
        averageUp.SetActive(false);
        goldContainer.SetActive(false);
        if (gold == 0)
        {
            // Average or elo
            string newAvgStr = newAvg.ToString("0.0");
            string oldAvgStr = oldAvg.ToString("0.0");

            // Comparing the rounded strings avoids an "up" message when the change disappears at
            // one decimal: 4.02 to 4.04 both read "4.0", so the down text is shown, as it is for
            // equal or lower values.
            if (newAvg > oldAvg && !(newAvgStr.Equals(oldAvgStr)))
            {
                averageUp.SetActive(true);
                // The translated template gets the old average as {0} and the new one as {1}.
                averageUp.GetComponent<TextMeshProUGUI>().text = string.Format(Singleton<TranslationManager>.Instance.Get("averageFinishUp"), oldAvgStr, newAvgStr);
            }
            else
            {
                averageDown.SetActive(true);
                averageDown.GetComponent<TextMeshProUGUI>().text = Singleton<TranslationManager>.Instance.Get("averageFinishDown");
            }
        }
        else
        {
            goldContainer.SetActive(true);
            goldNb.text = gold.ToString();
        }

        // XP
        if (xp > 0)
        {
            // Same sign formatting as the challenge points, but zero empties the text rather than
            // hiding anything.
            xpNb.text = "+ " + xp.ToString();
        }
        else if (xp < 0)
        {
            xpNb.text = "- " + (-xp).ToString();
        }
        else
        {
            xpNb.text = string.Empty;
        }

        // Lootbox
        // Sprite icon
        noLootbox.SetActive(false);
        lootboxContainer.SetActive(false);
        if (!string.IsNullOrEmpty(lootboxId))
        {
            // Resources.Load returns null for a missing asset, which leaves the image without a
            // sprite.
            bidonImage.sprite = Resources.Load<Sprite>("Textures/Bidon/Icon/" + lootboxId);
            lootboxContainer.SetActive(true);
            lootboxTime.text = Singleton<TranslationManager>.Instance.Get("race_summary_can_opening_duration", lootboxTS.ToString(), "Opening of {0}h");
        }
        else
        {
            noLootbox.SetActive(true);
        }

        // Backgrounds and logos follow the challenge's isTALRIRIX flag: set selects the ES artwork
        // and logo, unset selects the InShore ones.
        if (placeBgImage)
        {
            placeBgImage.sprite = challenge.isTALRIRIX ? placeBgES : placeBgInshore;
        }
        if (topBgImage)
        {
            topBgImage.sprite = challenge.isTALRIRIX ? topBgES : topBgInshore;
        }
        if (esLogo)
        {
            esLogo.SetActive(challenge.isTALRIRIX);
        }
        if (inshoreLogo)
        {
            inshoreLogo.SetActive(!challenge.isTALRIRIX);
        }
        if (challengeLabel)
        {
            challengeLabel.text = challenge.title;
        }
        // Only a positive count is stored, but the label below always shows the nbRace passed in.
        if(nbRace > 0)
        {
            _nbRace = nbRace;
        }
        if (challengeNb)
        {
            // The "nbCourses" template gets the race number as {0} and the challenge's race_count
            // as {1}.
            challengeNb.text = string.Format(Singleton<TranslationManager>.Instance.Get("nbCourses"), nbRace.ToString(), challenge.ranking.race_count.ToString());
        }
    }

    public void OnGeneralRankingSliderValueChanged()
    {
        // The slider runs opposite to the scroll position: slider 0.25 moves the scroll to 0.75,
        // and the clamp keeps the result between 0 and 1.
        float newNorm = 1f - classificationSlider.normalizedValue;

        if (newNorm < 0)
        {
            newNorm = 0;
        }
        else if (newNorm > 1)
        {
            newNorm = 1;
        }

        classificationScrollRect.verticalNormalizedPosition = newNorm;
    }

    public void OnGeneralScrollRectValueChanged()
    {
        // Inverse of the slider handler, so the slider and scroll rect map onto each other the
        // same way in both directions.
        float newNorm = 1f - classificationScrollRect.verticalNormalizedPosition;

        if (newNorm < 0)
        {
            newNorm = 0;
        }
        else if (newNorm > 1)
        {
            newNorm = 1;
        }

        classificationSlider.normalizedValue = newNorm;
    }

    public void OnlegsChartSliderValueChanged()
    {
        // Same inversion and clamp as the classification slider, applied to the legs chart.
        float newNorm = 1f - legsChartSlider.normalizedValue;

        if (newNorm < 0)
        {
            newNorm = 0;
        }
        else if (newNorm > 1)
        {
            newNorm = 1;
        }

        legsChartScrollRect.verticalNormalizedPosition = newNorm;
    }

    public void OnlegsChartScrollRectValueChanged()
    {
        // Writes the inverted scroll position back to the legs chart slider.
        float newNorm = 1f - legsChartScrollRect.verticalNormalizedPosition;

        if (newNorm < 0)
        {
            newNorm = 0;
        }
        else if (newNorm > 1)
        {
            newNorm = 1;
        }

        legsChartSlider.normalizedValue = newNorm;
    }

    /// <summary>
    /// Acts as a toggle: a visible bubble is hidden, otherwise it is filled and shown.
    /// </summary>
    public void ShowHelpBubble()
    {
        if (helpBubble.IsShowing)
        {
            helpBubble.Hide();
        }
        else
        {
            _ShowHelpBubble();
        }
    }

    void _ShowHelpBubble()
    {
        Challenge challenge = Singleton<PlayerManager>.Instance.GetChallenge(Singleton<PlayerManager>.Instance.LastChallengeId);
        // With race_count 5, a stored race number of 6 picks "helpFinish2" formatted with 5; 5 or
        // less picks "helpFinish1".
        if(_nbRace > challenge.ranking.race_count)
        {
            helpBubble.Show(string.Empty, string.Format(Singleton<TranslationManager>.Instance.Get("helpFinish2"), challenge.ranking.race_count.ToString()));
        }else
        {
            helpBubble.Show(string.Empty, Singleton<TranslationManager>.Instance.Get("helpFinish1"));
        }
    }
}
