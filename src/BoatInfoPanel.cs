/*
 * Shows a screen-space info panel for the boat under the pointer, and draws 3D guide lines through
 * a GL callback: a time-to-line ray from the local boat's bow to the start line before the start,
 * and a two-arrow gap marker between a clicked boat and either the local boat or a nearby racer.
 * OnEnable subscribes DrawLines3DAndUpdateText to LineRendererManager's render event and starts
 * the TimeToLine coroutine. The coroutine writes _timeLineStart, _timeLineEnd and _timeToLine
 * every frame, and the draw callback reads them. The ranking update callback only raises a flag,
 * so the shown distance in metres is recomputed on the next draw. Update fills and toggles the
 * panel, and LateUpdate pins it over the hovered boat.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class BoatInfoPanel : MonoBehaviour
{
    public string PlayerName
    {
        set
        {
            if (playerNameText)
            {
                playerNameText.text = value;
            }
        }
    }

    public float Speed
    {
        set
        {
            if (speedText)
            {
                // Formats with one decimal place, so 12.34 becomes "12.3", followed by a space and
                // the translated "kts" unit.
                speedText.text = value.ToString("0.0") + " " + Singleton<TranslationManager>.Instance.Get("kts", string.Empty, string.Empty);
            }
        }
    }

    public float ELO
    {
        set
        {
            if (eloText)
            {
                eloText.text = "ELO: " + value.ToString();
            }
        }
    }

    public float Heading
    {
        set
        {
            if (eloText)
            {
                // The "000" format rounds and pads to three integer digits, so 7.4 shows as
                // "007°".
                eloText.text = value.ToString("000") + "°";
            }
        }
    }

    public float Twa
    {
        set
        {
            if (eloText)
            {
                // The "00" format rounds and pads to two digits and keeps the sign, so -45.6 shows
                // as "-46°".
                eloText.text = value.ToString("00") + "°";
            }
        }
    }

    [SerializeField]
    private GameObject visualRoot;

    [SerializeField]
    private TextMeshProUGUI playerNameText;

    [SerializeField]
    private TextMeshProUGUI speedText;

    [SerializeField]
    private TextMeshProUGUI eloText;

    [SerializeField]
    private Image colorImage;

    [SerializeField, Space(10)]
    private float speedUpdateInterval = 0.5f;

    [Space(10)]
    [SerializeField]
    private RectTransform worldSpaceCanvas;

    [SerializeField]
    private TextMeshProUGUI distanceText;

    [SerializeField]
    private float distanceToNoseOfBoat = 3.0f;
    /// <summary>
    /// Cache for the scaled nose distance; 0 means it has not been computed yet.
    /// </summary>
    private float _distanceToNoseOfBoatScaled = 0.0f;
    private float DistanceToNoseOfBoatScaled
    {
        get
        {
            // Until the level configuration is loaded, the unscaled inspector value is returned
            // and nothing is cached. Once it is loaded, the product is stored and reused: 3.0
            // times a scaling of 1.5 gives 4.5 for every later read. A scaled result of 0 or below
            // never counts as cached and is recomputed on each read.
            float d = distanceToNoseOfBoat;
            if (_distanceToNoseOfBoatScaled > 0.0f)
            {
                d = _distanceToNoseOfBoatScaled;
            }
            else if (Singleton<GameplayManager>.Instance != null && Singleton<GameplayManager>.Instance.LevelConfigLoaded)
            {
                _distanceToNoseOfBoatScaled = d * Singleton<GameplayManager>.Instance.LevelConfig.Boat.General.VisualScaling;

                d = _distanceToNoseOfBoatScaled;
            }
            return d;
        }
    }

    [SerializeField]
    private float minDistanceToShowArrows = 4;

    [SerializeField]
    private float textRadius = 2.5f;

    [SerializeField]
    private float minDistanceToShowArrowAndText = 10.0f;

    [SerializeField]
    private float arrowTipLength = 2.0f;

    [SerializeField]
    private float arrowTipWidth = 0.3f;

    [SerializeField]
    private float minDistanceFromBoatToText = 5.0f;

    [SerializeField]
    private float maxDistanceFromBoatToText = 10.0f;

    [SerializeField]
    private float linesYPos = 0.5f;

    [SerializeField]
    private RectTransform timeToLineRoot;

    [SerializeField]
    private TextMeshProUGUI timeToLineText;

    [SerializeField]
    private float timeToLineHeight = 5.0f;

    /// <summary>
    /// RectTransform of visualRoot, repositioned each LateUpdate to follow the hovered boat; it
    /// stays null when visualRoot is unassigned.
    /// </summary>
    private RectTransform _rootRectTransform;

    /// <summary>
    /// Seconds since the speed and TWA texts were last refreshed; it throttles those refreshes to
    /// speedUpdateInterval.
    /// </summary>
    private float _speedUpdateTimer = 0.0f;

    private bool _debugLinesEnabled = false;

    /// <summary>
    /// Set by the ranking callback and cleared once the distance is recomputed, so
    /// m_currentDistanceValue changes once per ranking update rather than every frame.
    /// </summary>
    private bool m_shouldUpdateDistanceValue = false;
    private int m_currentDistanceValue = 0;
    /// <summary>
    /// Two-slot buffer that ComputeUsersForDistanceDisplay refills, better-ranked user first; the
    /// draw callback reads it directly afterwards.
    /// </summary>
    private User[] m_selectionUsers = new User[2];

    private RectTransform m_canvasRect;
    private CanvasRatioScaler m_canvasRatioScaler;

    /// <summary>
    /// Written by the start-plane raycast in TimeToLine. A _timeToLine of -1 or a zero end point
    /// means no time-to-line guide is drawn.
    /// </summary>
    private float _distanceToLine = 0.0f;
    private float _timeToLine = 0.0f;
    private Vector3 _timeLineStart = Vector3.zero;
    private Vector3 _timeLineEnd = Vector3.zero;
    private ElapsedTimePanel _timePanel;

    private void OnEnable()
    {
        if (Singleton<LineRendererManager>.Instance != null)
        {
            // The subscription happens only if the manager already exists at enable time;
            // otherwise this panel gets no draw callback until it is enabled again.
            Singleton<LineRendererManager>.Instance.OnRenderLines3D += DrawLines3DAndUpdateText;
        }

        if (Singleton<RankingManager>.Instance != null)
        {
            Singleton<RankingManager>.Instance.UpdateCallback += _OnRankingUpdated;
        }

        // Supplies the timer value that DrawLines3DAndUpdateText compares against _timeToLine.
        _timePanel = FindObjectOfType<ElapsedTimePanel>();

        StopCoroutine(TimeToLine());
        StartCoroutine(TimeToLine());
    }

    private IEnumerator TimeToLine()
    {
        // Yields one frame before querying NavigationHelpManager, so the check runs after the
        // frame in which the component was enabled.
        yield return null;
        // Without the TIME_TO_LINE helper the coroutine ends, and the guide never appears because
        // its end point stays zero.
        if (Singleton<NavigationHelpManager>.Instance.HasNavHelper(NavHelpType.TIME_TO_LINE))
        {
            yield return new WaitUntil(
                () => Singleton<GameplayManager>.Instance != null
                && Singleton<UsersManager>.Instance != null
                && Singleton<UsersManager>.Instance.LocalUser != null
                && Singleton<UsersManager>.Instance.LocalUser.BoatData != null
                && Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject != null);

            // Checks the same chain again after the wait and stops the coroutine if any link is
            // now null.
            if(Singleton<GameplayManager>.Instance == null ||
                Singleton<UsersManager>.Instance == null ||
                Singleton<UsersManager>.Instance.LocalUser == null ||
                Singleton<UsersManager>.Instance.LocalUser.BoatData == null ||
                Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject == null)
            {
                yield break;
            }

            User localUser = Singleton<UsersManager>.Instance.LocalUser;
            Boat localBoat = localUser.BoatData.BoatObject;
            AlvaRen.Common.Protocol.RaceStateIDs raceState;

            // Loops while the race state is at or before OneMinute in the enum order. Each pass
            // first clears the guide, so a missed raycast or a user who is not NotStarted leaves
            // nothing drawn.
            while (localBoat != null && (raceState = Singleton<GameplayManager>.Instance.RaceState) <= AlvaRen.Common.Protocol.RaceStateIDs.OneMinute)
            {
                _timeLineStart = Vector3.zero;
                _timeLineEnd = Vector3.zero;
                _timeToLine = -1.0f;
                // The ray is cast only in the OneMinute state, and only for a local user who has
                // not started.
                if (raceState == AlvaRen.Common.Protocol.RaceStateIDs.OneMinute && localUser.UserRuleState == AlvaRen.Common.Protocol.UserStateIDs.NotStarted)
                {
                    if (Singleton<GameplayManager>.Instance.StartPlane != null)
                    {
                        Plane startPlane = Singleton<GameplayManager>.Instance.StartPlane.Value;
                        // The ray starts at the bow point (position plus BoatMostForwardPoint) and
                        // runs along BoatForward. The end 100 units ahead is overwritten when the
                        // plane is hit.
                        _timeLineStart = localBoat.transform.position + localBoat.BoatMostForwardPoint;
                        _timeLineEnd = _timeLineStart + localBoat.BoatForward * 100;
                        Ray r = new Ray(_timeLineStart, localBoat.BoatForward);
                        // Raycast returns false when the plane is behind the bow or parallel to
                        // the ray. In that case _timeToLine stays -1 and no line is drawn.
                        if (startPlane.Raycast(r, out _distanceToLine))
                        {
                            _timeLineEnd =  r.GetPoint(_distanceToLine);
                            // A hit on the infinite plane outside the actual start line also
                            // leaves _timeToLine at -1, so only headings that point at the line
                            // produce a prediction.
                            if (Singleton<GameplayManager>.Instance.IsOnStartLine(_timeLineEnd))
                            {
                                // The prediction starts from the current room time in
                                // milliseconds, and the draw callback reads the result as seconds.
                                _timeToLine = Singleton<BoatStatesManager>.Instance.Simulation.RunPredictionTimeToLine(Singleton<BoatStatesManager>.Instance.RoomTimeMs, 33L, 30000L);
                            }
                        }
                    }
                }
                
                yield return new WaitForEndOfFrame();
            }
            // Once the race state passes OneMinute or the boat is gone, the guide is cleared and
            // stays hidden until the component is enabled again.
            _timeLineStart = Vector3.zero;
            _timeLineEnd = Vector3.zero;
            _timeToLine = -1.0f;
        }
    }

    private void OnDisable()
    {
        if (Singleton<LineRendererManager>.Instance != null)
        {
            Singleton<LineRendererManager>.Instance.OnRenderLines3D -= DrawLines3DAndUpdateText;
        }

        if (Singleton<RankingManager>.Instance != null)
        {
            Singleton<RankingManager>.Instance.UpdateCallback -= _OnRankingUpdated;
        }

        // Clearing the flag and the buffer keeps a stale pair from being drawn after re-enabling;
        // the next ranking update sets the flag again.
        m_shouldUpdateDistanceValue = false;
        m_selectionUsers[0] = m_selectionUsers[1] = null;
    }

    private void Awake()
    {
        m_shouldUpdateDistanceValue = false;
        if (visualRoot != null)
        {
            _rootRectTransform = visualRoot.GetComponent<RectTransform>();
            // Moves the panel root's parent to its local origin, so the follow offsets applied
            // later start from zero.
            _rootRectTransform.parent.localPosition = Vector3.zero;
        }

        // The Canvas's sizeDelta serves as the screen size when world positions are mapped onto
        // the panel. A parent Canvas is required, because GetComponentInParent returns null
        // without one.
        m_canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        m_canvasRatioScaler = GetComponentInParent<CanvasRatioScaler>();
    }

    private void Update()
    {
        bool showPanel = false;
        if (OnScreenInput.Instance != null && OnScreenInput.Instance.UserHovered != null)
        {
            User user = OnScreenInput.Instance.UserHovered;
            if (user != null)
            {
                showPanel = true;
                PlayerName = user.Name;
                // A rank of 0 or below counts as unranked and shows only the name; rank 3 gives
                // "3. Name".
                if (user.Rank > 0)
                {
                    PlayerName = user.Rank + ". " + user.Name;
                }

                if (colorImage != null && colorImage.color != user.Color)
                {
                    colorImage.color = user.Color;
                }

                // Refreshes when the interval has passed or when the panel is currently hidden, so
                // a panel that reappears shows fresh values at once.
                if (_speedUpdateTimer > speedUpdateInterval || (visualRoot && !visualRoot.activeSelf))
                {
                    Speed = user.BoatData.DisplayedState.Advance.SpeedKnots;
                    _speedUpdateTimer = 0;

                    float twaDeg = user.BoatData.DisplayedState.Wind.TwaDegrees;
                    // Wraps TWA into [-180, 180): 200 becomes -160 and -190 becomes 170.
                    while (twaDeg < -180.0f)
                        twaDeg += 360.0f;
                    while (twaDeg >= 180.0f)
                        twaDeg -= 360.0f;
                    Twa = twaDeg;
                }

                // prevent other user to see info panel during the prestart
                if (!user.IsLocal && Singleton<GameplayManager>.Instance.RaceState < AlvaRen.Common.Protocol.RaceStateIDs.Racing)
                {
                    showPanel = false;
                }

                // prevent local user to see info panel
                if (user.IsLocal)
                {
                    showPanel = false;
                }
            }
        }

        // The panel shows only for a hovered, non-local user once the race state has reached
        // Racing. The texts are still written while it is hidden.
        if (visualRoot)
        {
            visualRoot.SetActive(showPanel);
        }

        // The timer keeps counting while nothing is hovered, so the first hover after a pause
        // refreshes the values immediately.
        _speedUpdateTimer += Time.deltaTime;
    }

    private void LateUpdate()
    {
        if (OnScreenInput.Instance != null && OnScreenInput.Instance.UserHovered != null)
        {
            User user = OnScreenInput.Instance.UserHovered;
            // Assumes the hovered user has a boat object. LateUpdate runs after Update, so the
            // panel follows this frame's boat position.
            var boatT = user.BoatData.BoatObject.BoatTransform.position;
            if (_rootRectTransform)
            {
                // Uses the CanvasRatioScaler centre offset when that component is present, and no
                // offset otherwise.
                _rootRectTransform.FollowWorldTransform(boatT, m_canvasRatioScaler != null ? m_canvasRatioScaler.CenterOffset : Vector3.zero, m_canvasRect.sizeDelta);
            }
        }
    }

    private void _OnRankingUpdated()
    {
        // Only flags the change; the draw callback recomputes the distance when the arrow is long
        // enough to carry text.
        m_shouldUpdateDistanceValue = true;
    }

    /// <summary>
    /// Returns the shared buffer ordered better rank first, or null in these cases: no ranking
    /// manager, no clicked user, the clicked user is not racing, the clicked user is the local
    /// user, or no partner is found. When a local user exists, the partner is always the local
    /// racer. Otherwise it is whatever GetCloseRacingUser returns for the clicked user with
    /// argument 4.
    /// </summary>
    private User[] ComputeUsersForDistanceDisplay()
    {
        m_selectionUsers[0] = null;
        m_selectionUsers[1] = null;
        RankingManager rankingManager = Singleton<RankingManager>.Instance;
        if (rankingManager == null)
            return null;
        
        User clickedUser = OnScreenInput.Instance != null ? OnScreenInput.Instance.UserClicked : null;
        if (clickedUser == null)
            return null;
        
        // Looks up the ranking's racing entry by Id; a clicked user missing from it yields null
        // and nothing is drawn.
        clickedUser = rankingManager.GetRacingUser(clickedUser.Id);
        if (clickedUser == null)
            return null;

        UsersManager usersManager = Singleton<UsersManager>.Instance;
        User localUser = usersManager != null ? usersManager.LocalUser : null;
        if (localUser != null)
        {
            if (clickedUser.Id == localUser.Id)
                return null;
            
            localUser = rankingManager.GetRacingUser(localUser.Id);
            if (localUser == null)
                return null;

            // The lower rank number comes first, so ranks 2 and 5 give [rank 2, rank 5]. Equal
            // ranks put the clicked user first.
            if (localUser.Rank < clickedUser.Rank)
            {
                m_selectionUsers[0] = localUser;
                m_selectionUsers[1] = clickedUser;
            }
            else
            {
                m_selectionUsers[0] = clickedUser;
                m_selectionUsers[1] = localUser;
            }
            return m_selectionUsers;
        }

        User closeUser = rankingManager.GetCloseRacingUser(clickedUser, 4);
        if (closeUser == null)
            return null;

        if (closeUser.Rank < clickedUser.Rank)
        {
            m_selectionUsers[0] = closeUser;
            m_selectionUsers[1] = clickedUser;
        }
        else
        {
            m_selectionUsers[0] = clickedUser;
            m_selectionUsers[1] = closeUser;
        }
        return m_selectionUsers;
    }

    /// <summary>
    /// Runs from LineRendererManager's OnRenderLines3D event and emits GL colours and vertices in
    /// pairs, so the caller's GL mode decides how they are drawn. The time-to-line guide takes
    /// priority: while it is active, the distance arrows are skipped. At the end, both labels are
    /// shown or hidden according to what this call drew.
    /// </summary>
    public void DrawLines3DAndUpdateText()
    {
        bool distanceValueVisible = false;
        bool isTimeToLineActive = false;
        Transform mainCamT = Camera.main.transform;
        // DEBUG
        if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null && Singleton<UsersManager>.Instance.LocalUser.BoatData != null && Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject != null)
        {
            Boat boat = Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject;
            if (OptionsMenu.DebugMode)
            {
                GL.Color(Color.red);
                GL.Vertex(boat.transform.position + Vector3.up * 0.5f);
                GL.Vertex(boat.transform.position + boat.BoatForward * 50 + Vector3.up * 0.5f);
            }
        }

        // TIME TO LINE
        if (_timeLineEnd != Vector3.zero)
        {
            // The elapsed-time panel's value is negated before it is compared with the predicted
            // seconds to the line.
            float timeToShowLine = -_timePanel.CorrectTimerDisplayInS;

            isTimeToLineActive = _timeToLine > 0.0f;
            if (isTimeToLineActive && timeToLineText && worldSpaceCanvas)
            {
                Color col = Color.white;

                // Raises the label along the camera's up vector, so it sits above the end of the
                // line on screen.
                Vector3 timeLinePos = _timeLineEnd + mainCamT.up * timeToLineHeight;

                if (timeToLineRoot)
                {
                    timeToLineRoot.FollowWorldTransform(timeLinePos, m_canvasRatioScaler != null ? m_canvasRatioScaler.CenterOffset : Vector3.zero, m_canvasRect.sizeDelta);
                }

                // A positive difference means the predicted time is below timeToShowLine and draws
                // red; a difference within 2 below zero draws yellow; anything lower draws green.
                // With timeToShowLine 10: a prediction of 9 gives 1 (red), 11 gives -1 (yellow),
                // and 13 gives -3 (green).
                var distance = timeToShowLine - _timeToLine;
                if (distance > 0.0f)
                {
                    col = Color.red;
                }
                else if (distance > -2.0f)
                {
                    col = Color.yellow;
                }
                else
                {
                    col = Color.green;
                }

                GL.Color(col);
                GL.Vertex(_timeLineStart + Vector3.up * 0.5f);
                GL.Vertex(_timeLineEnd + Vector3.up * 0.5f);

                string showTimeToLine = "-";
                // Predictions of 30 or more show "-" instead of a number.
                if (_timeToLine < 30)
                    showTimeToLine = string.Format("{0}s.", StringUtils.FloatToString(_timeToLine));
                timeToLineText.text = showTimeToLine;
                timeToLineText.color = col;                
            }
        }

        // DISTANCE
        if (!isTimeToLineActive && visualRoot && ComputeUsersForDistanceDisplay() != null && m_selectionUsers.Length == 2 && OnScreenInput.Instance != null && OnScreenInput.Instance.UserClicked != null)
        {
            // first boat
            User firstUser = m_selectionUsers[0];
            // The gap marker is drawn only when the time-to-line guide was inactive in this call
            // and a pair was found. ComputeUsersForDistanceDisplay refills m_selectionUsers, which
            // is read here.
            if (firstUser != null)
            {
                var firstBoatPos = firstUser.BoatData.BoatObject.BoatTransform.position;
                // The leg vector of the first (leading) user's leg orients both boats'
                // construction lines. LegIndex is 1-based, GetLegVector reads legs 0-based.
                var firstWindVec = Singleton<GameplayManager>.Instance.GetLegVector(firstUser.LegIndex - 1, AlvaRen.Common.WindLegType.None);
                // Every point is flattened to linesYPos, so all lines lie in one horizontal plane.
                firstBoatPos.y = linesYPos;
                // The nose offset is the forward vector times DistanceToNoseOfBoatScaled with its
                // vertical part removed; forward (0,0,1) with distance 3 puts P1 3 units ahead.
                var firstBoatNose = firstUser.BoatData.BoatObject.BoatForward * DistanceToNoseOfBoatScaled;
                firstBoatNose.y = 0.0f;
                var firstBoatP1 = firstBoatPos + firstBoatNose;
                firstBoatP1.y = linesYPos;

                // second boat
                User secondUser = m_selectionUsers[1];
                if (secondUser != null)
                {
                    var secondBoatPos = secondUser.BoatData.BoatObject.BoatTransform.position;
                    secondBoatPos.y = linesYPos;
                    var secondBoatNose = secondUser.BoatData.BoatObject.BoatForward * DistanceToNoseOfBoatScaled;
                    secondBoatNose.y = 0.0f;
                    var secondBoatP2 = secondBoatPos + secondBoatNose;
                    secondBoatP2.y = linesYPos;

                    Vector3 flatWindVec = firstWindVec;
                    flatWindVec.y = 0.0f;

                    // The leg direction rotated 90 degrees in the horizontal plane, so leg (1,0,0)
                    // gives normal (0,0,1).
                    var firstNormalVec = new Vector3(-flatWindVec.z, 0.0f, flatWindVec.x);
                    firstNormalVec.y = 0.0f;
                    var l1pf = new Vector2(firstBoatP1.x, firstBoatP1.z);
                    var l1ps = new Vector2(firstBoatP1.x + firstNormalVec.x, firstBoatP1.z + firstNormalVec.z);
                    var l2pf = new Vector2(secondBoatP2.x, secondBoatP2.z);
                    var l2ps = new Vector2(secondBoatP2.x + flatWindVec.x, secondBoatP2.z + flatWindVec.z);
                    // ip1 is where the normal through the first nose meets the leg line through
                    // the second nose; ip2 is where the first's leg line meets the normal through
                    // the second. With leg (1,0,0), P1 at (10,0) and P2 at (0,5) in x,z, ip1 is
                    // (10,5) and ip2 is (0,0).
                    var ip1 = IntersectTwoLines(l1pf, l1ps, l2pf, l2ps);

                    var l1pf_2 = new Vector2(firstBoatP1.x, firstBoatP1.z);
                    var l1ps_2 = new Vector2(firstBoatP1.x + flatWindVec.x, firstBoatP1.z + flatWindVec.z);
                    var l2pf_2 = new Vector2(secondBoatP2.x, secondBoatP2.z);
                    var l2ps_2 = new Vector2(secondBoatP2.x + firstNormalVec.x, secondBoatP2.z + firstNormalVec.z);
                    var ip2 = IntersectTwoLines(l1pf_2, l1ps_2, l2pf_2, l2ps_2);

                    var ip1_3 = new Vector3(ip1.x, 0, ip1.y);
                    var ip2_3 = new Vector3(ip2.x, 0, ip2.y);

                    // Each difference is that boat's offset across the leg onto the other boat's
                    // leg line, so the two point toward each other. In the example they are
                    // (0,0,-5) and (0,0,5).
                    Vector3 p1WindDiff = ip2_3 - secondBoatP2;
                    Vector3 p2NormDiff = ip1_3 - firstBoatP1;
                    p1WindDiff.y = 0.0f;
                    p2NormDiff.y = 0.0f;

                    // Draws stubs from each nose: 90% of the second boat's offset and 30% of the
                    // first boat's.
                    GL.Color(Color.white);
                    GL.Vertex(secondBoatP2);
                    GL.Vertex(secondBoatP2 + p1WindDiff * 0.9f);
                    GL.Vertex(firstBoatP1);
                    GL.Vertex(firstBoatP1 + p2NormDiff * 0.3f);

                    // The arrow runs from 20% along the first offset to 80% along the second, so
                    // it lies parallel to the leg. In the example, v1 is (10,1) and v2 is (0,1) in
                    // x,z, giving mag 10.
                    Vector3 v1 = firstBoatP1 + p2NormDiff * 0.2f;
                    Vector3 v2 = secondBoatP2 + p1WindDiff * 0.8f;
                    Vector3 vDiff = (v2 - v1).normalized;
                    Vector3 nDiff = new Vector3(-vDiff.z, 0.0f, vDiff.x);
                    float mag = (v2 - v1).magnitude;
                    // Below minDistanceToShowArrows nothing is drawn. Between that and
                    // minDistanceToShowArrowAndText, a plain double-headed arrow is drawn. Above
                    // it, the line is split to leave room for the label.
                    if (mag > minDistanceToShowArrows)
                    {
                        if (mag > minDistanceToShowArrowAndText)
                        {
                            // The label sits 30% along the arrow, clamped to min and max distances
                            // from v1. With the defaults, mag 20 gives 6, which lies in [5,10] and
                            // stays. Mag 100 gives 30, so the fraction becomes 0.1 and the label
                            // sits 10 units from v1.
                            float noseOverlayAmount = 0.3f;
                            if (noseOverlayAmount * mag < minDistanceFromBoatToText)
                            {
                                noseOverlayAmount = minDistanceFromBoatToText / mag;
                            }

                            if (noseOverlayAmount * mag > maxDistanceFromBoatToText)
                            {
                                noseOverlayAmount = maxDistanceFromBoatToText / mag;
                            }

                            // Two segments leave a gap of textRadius on each side of the label
                            // point.
                            GL.Vertex(v1);
                            GL.Vertex(v1 + vDiff * (mag * noseOverlayAmount - textRadius));

                            GL.Vertex(v2);
                            GL.Vertex(v1 + vDiff * (mag * noseOverlayAmount + textRadius));

                            if (worldSpaceCanvas)
                            {
                                Vector3 distanceTextPosition = v1 + vDiff * mag * noseOverlayAmount;
                                // The label is raised 1 above the line plane and given the
                                // camera's forward direction, so it faces the viewer.
                                distanceTextPosition.y = linesYPos + 1.0f;
                                worldSpaceCanvas.position = distanceTextPosition;
                                worldSpaceCanvas.forward = mainCamT.forward;
                            }

                            if (m_shouldUpdateDistanceValue)
                            {
                                // The difference is floored before the sign is dropped: 120.7 -
                                // 80.2 = 40.5 gives 40, while -40.5 gives -41 and shows as 41.
                                int currDist = Mathf.FloorToInt(firstUser.DistanceToFinish - secondUser.DistanceToFinish);
                                if (currDist < 0)
                                {
                                    currDist = -currDist;
                                }
                                m_currentDistanceValue = currDist;
                                m_shouldUpdateDistanceValue = false;
                            }
                            if (distanceText)
                            {
                                // A zero value hides the label even though the arrow is still
                                // drawn.
                                distanceValueVisible = m_currentDistanceValue > 0;
                                distanceText.text = m_currentDistanceValue.ToString() + "M";
                            }
                        }
                        else
                        {
                            GL.Vertex(v1);
                            GL.Vertex(v2);
                        }

                        // Draws arrowheads at both ends, each with wings arrowTipLength back along
                        // the line and arrowTipWidth to either side.
                        GL.Vertex(v2);
                        GL.Vertex(v2 - vDiff * arrowTipLength + nDiff * arrowTipWidth);

                        GL.Vertex(v2);
                        GL.Vertex(v2 - vDiff * arrowTipLength - nDiff * arrowTipWidth);

                        GL.Vertex(v1);
                        GL.Vertex(v1 + vDiff * arrowTipLength + nDiff * arrowTipWidth);

                        GL.Vertex(v1);
                        GL.Vertex(v1 + vDiff * arrowTipLength - nDiff * arrowTipWidth);
                    }

                    // Debug view of the construction: normals in red and leg directions in blue
                    // through both noses, with crosses marking ip2 in yellow and ip1 in black.
                    if (_debugLinesEnabled)
                    {
                        float debugLineLengthHalf = 100.0f;
                        GL.Color(Color.red);
                        GL.Vertex(firstBoatP1 - firstNormalVec * debugLineLengthHalf);
                        GL.Vertex(firstBoatP1 + firstNormalVec * debugLineLengthHalf);

                        GL.Color(Color.blue);
                        GL.Vertex(firstBoatP1 - flatWindVec * debugLineLengthHalf);
                        GL.Vertex(firstBoatP1 + flatWindVec * debugLineLengthHalf);

                        GL.Color(Color.red);
                        GL.Vertex(secondBoatP2 - firstNormalVec * debugLineLengthHalf);
                        GL.Vertex(secondBoatP2 + firstNormalVec * debugLineLengthHalf);

                        GL.Color(Color.blue);
                        GL.Vertex(secondBoatP2 - flatWindVec * debugLineLengthHalf);
                        GL.Vertex(secondBoatP2 + flatWindVec * debugLineLengthHalf);

                        GL.Color(Color.cyan);
                        GL.Vertex(firstBoatP1);
                        GL.Vertex(firstBoatP1 + flatWindVec * 20.0f);

                        GL.Vertex(secondBoatP2);
                        GL.Vertex(secondBoatP2 + flatWindVec * 20.0f);

                        GL.Color(Color.yellow);
                        GL.Vertex(ip2_3 - Vector3.forward * 5);
                        GL.Vertex(ip2_3 + Vector3.forward * 5);

                        GL.Color(Color.yellow);
                        GL.Vertex(ip2_3 - Vector3.right * 5);
                        GL.Vertex(ip2_3 + Vector3.right * 5);

                        GL.Color(Color.black);
                        GL.Vertex(ip1_3 - Vector3.forward * 5);
                        GL.Vertex(ip1_3 + Vector3.forward * 5);

                        GL.Color(Color.black);
                        GL.Vertex(ip1_3 - Vector3.right * 5);
                        GL.Vertex(ip1_3 + Vector3.right * 5);
                    }
                }
            }
        }

        // The label is deactivated whenever this call produced no positive distance, including
        // while the time-to-line guide is active.
        if (distanceText)
        {
            distanceText.gameObject.SetActive(distanceValueVisible);
        }

        if (timeToLineRoot)
        {
            timeToLineRoot.gameObject.SetActive(isTimeToLineActive);
        }
    }

    /// <summary>
    /// Writes each line in the form Ax + By + C = 0 and solves the pair by Cramer's rule, with mod
    /// as the determinant. Parallel lines make mod zero, so an error is logged and (0,0) is
    /// returned. For example, points (10,0),(10,1) and (0,5),(1,5) give A1=-1, C1=10, B2=1, C2=-5
    /// and mod=-1, so the result is (10,5).
    /// </summary>
    private Vector2 IntersectTwoLines(Vector2 line1p1, Vector2 line1p2, Vector2 line2p1, Vector2 line2p2)
    {
        var A1 = line1p1.y - line1p2.y;
        var B1 = line1p2.x - line1p1.x;
        var C1 = line1p1.x * line1p2.y - line1p2.x * line1p1.y;

        var A2 = line2p1.y - line2p2.y;
        var B2 = line2p2.x - line2p1.x;
        var C2 = line2p1.x * line2p2.y - line2p2.x * line2p1.y;
        var point = new Vector2();
        var mod = A1 * B2 - A2 * B1;
        if ((mod) != 0)
        {
            point.x = -(C1 * B2 - C2 * B1) / (A1 * B2 - A2 * B1);
            point.y = -(A1 * C2 - A2 * C1) / (A1 * B2 - A2 * B1);
            return point;
        }
        Debug.LogError("Lines that you pass here MUST be perpendicular with each other, so they MUST cross!");
        return Vector2.zero;
    }
}
