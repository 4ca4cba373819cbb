/*
 * Sets up and runs one sailing race scene from a GameConfig. SetupGameConfig hands off to a
 * coroutine that loads the boat prefab from a bundle, resets the scene, stores the config,
 * precomputes per-leg geometry, spawns buoys and the start line, configures wind and marks itself
 * initialised. Each user reported by UsersManager gets a coroutine that waits for both the config
 * and the prefab before it instantiates and configures that user's boat. SetupRaceState receives
 * race phases and timeouts. Update counts timeouts down, advances race time, and re-evaluates
 * which buoys show for the focused user's leg and which nearby boats carry priority markers. The
 * precomputedLegs array and the buoys list hold the shared state behind the leg, distance,
 * race-track and buoy queries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using AlvaRen.Common;
using Services.GameSparks;
using UnityEngine.Events;



/// <summary>
/// Leg numbering differs between members. Methods taking legId treat 0 and 1 as the first leg and
/// subtract one. Methods taking legIndex index precomputedLegs directly. GetLegType uses 0 for the
/// start line and n for course leg n - 1.
/// </summary>
public class GameplayManager : Singleton<GameplayManager>
{

    // Events
    public System.Action OnInit;
    #region Public and SerializeField vars

    /// <summary>
    /// While its introduction is running, _UpdateBuoysStates does nothing. The field is read
    /// without a null check, so it must be assigned.
    /// </summary>
    [SerializeField] private IntroductionCamera m_introductionCamera;
    [SerializeField] private MiniMapRadarCamera miniMapRadarCamera;
    public MiniMapRadarCamera MiniMapRadarCamera
    {
        get { return miniMapRadarCamera; }
    }
    /// <summary>
    /// Prefabs cloned and parented under the local user's boat only. GetBoatChildrenPrefabs hands
    /// out a copy of this array as a list.
    /// </summary>
    [SerializeField] private GameObject[] localUserBoatChildrenPrefab = new GameObject[0];
    /// <summary>
    /// Converts the rule's millisecond value to seconds, so 45000 ms gives 45. Reads 0 until a
    /// config is loaded.
    /// </summary>
    public float DisqualifyTimeSec
    {
        get
        {
            if (LevelConfigLoaded)
            {
                return LevelConfig.Rule.NotStartingTimeBeforeDisqualificationMs / 1000f;
            }
            return 0;
        }
    }
    /// <summary>
    /// Same conversion, for the time the race stays open after the first boat reaches the finish
    /// line. Reads 0 without a config.
    /// </summary>
    public float ClosingAfterFinishTime
    {
        get
        {
            if (LevelConfigLoaded)
            {
                return LevelConfig.Rule.MaxRaceTimeAfterFirstPlayerOnFinishLineMs / 1000f;
            }
            return 0;
        }
    }
    /// <summary>
    /// Template cloned for every boat. OnBoatInstantiated sets it once the bundle load calls back.
    /// The setup and boat-assignment coroutines poll it for non-null, so a prefab left from an
    /// earlier setup, or one assigned in the inspector, lets them continue at once.
    /// </summary>
    [SerializeField] private Boat currentBoatPrefab;

    /// <summary>
    /// False until buoy states have been applied once. While it is false, _UpdateBuoysStates
    /// refreshes on every call, even when the focused user has not changed.
    /// </summary>
    private bool m_isBuoysStateInit = false;
    private bool m_isInit = false;
    /// <summary>
    /// Scratch field that VerifyBuoysStates reuses for the buoy it is configuring.
    /// </summary>
    private Buoy buoy;
    /// <summary>
    /// Cache for IsCurrentChallengeMatch, null until an answer is known. Nothing in this class
    /// clears it, so once set it keeps that value for the object's lifetime.
    /// </summary>
    private bool? m_isCurrentChallengeMatchNullable = null;

    /// <summary>
    /// Time.time when the Racing state was entered. Update subtracts it to get RaceTimeSeconds.
    /// </summary>
    private float raceStartTime;
    /// <summary>
    /// Room clock in milliseconds, read from BoatStatesManager at the Racing transition. It can
    /// also be set from outside through RaceStartTimeMs.
    /// </summary>
    private long raceStartTimeMs;

    /// <summary>
    /// Rule state, user and leg seen on the last _UpdateBuoysStates call. Any difference from the
    /// current focused user triggers a buoy refresh.
    /// </summary>
    private UserStateIDs? previousUserRuleState = null;
    private User previousActiveUser = null;
    private int? previousLegIndex = null;

    /// <summary>
    /// Invoked by SetupRaceState only when the state actually changes.
    /// </summary>
    [SerializeField]
    private UnityEvent onRaceStateChanged = new UnityEvent();
    /// <summary>
    /// Listeners added here go onto the serialized UnityEvent, so code subscribers and inspector
    /// subscribers are notified together.
    /// </summary>
    public event UnityAction OnRaceStateChanged
    {
        add { onRaceStateChanged.AddListener(value); }
        remove { onRaceStateChanged.RemoveListener(value); }
    }

    /// <summary>
    /// Invoked once per completed DelayedSetupGameConfig, after buoys and wind are in place.
    /// </summary>
    [SerializeField]
    private UnityEvent onLevelConfigChanged = new UnityEvent();
    public event UnityAction OnLevelConfigChanged
    {
        add { onLevelConfigChanged.AddListener(value); }
        remove { onLevelConfigChanged.RemoveListener(value); }
    }

    /// <summary>
    /// Both timeout events fire from SetupRaceState whenever a timeout of 0 or more is given,
    /// whether or not the state changed.
    /// </summary>
    [SerializeField]
    private UnityEventFloat onRaceStateTimeOutSeconds = new UnityEventFloat();
    [SerializeField]
    private UnityEventInt onRaceStateTimeOutMs = new UnityEventInt();

    /// <summary>
    /// -1 marks that no scale has been cached yet.
    /// </summary>
    private float _scaleRatio = -1;
    /// <summary>
    /// Before a config is loaded it returns 1 without caching. After that, the first read stores
    /// VisualScaling. Nothing resets _scaleRatio, so the stored value is kept across later
    /// SetupGameConfig calls.
    /// </summary>
    public float ScaleRatio
    {
        get
        {
            if (_scaleRatio < 0)
            {
                if (LevelConfigLoaded)
                {
                    _scaleRatio = LevelConfig.Boat.General.VisualScaling;
                }
                else
                {
                    return 1;
                }
            }
            return _scaleRatio;
        }
    }
    #endregion

    #region Properties
    public Buoy CurrentTarget { get; set; }
    /// <summary>
    /// Never null: an empty array is returned when no legs are precomputed.
    /// </summary>
    public LegInfo[] Legs
    {
        get { return precomputedLegs != null ? precomputedLegs : new LegInfo[0]; }
    }
    /// <summary>
    /// Null until DelayedSetupGameConfig assigns it, and null again after Reset. Many members check
    /// LevelConfigLoaded first and fall back to 0, 1 or None.
    /// </summary>
    public GameConfig LevelConfig { get; private set; }
    public bool LevelConfigLoaded { get { return LevelConfig != null; } }
    /// <summary>
    /// A match challenge keeps markers active in every race state. Otherwise only Warning,
    /// OneMinute and Racing count. _UpdatePriorityMarkers returns at once when this is false.
    /// </summary>
    public bool IsPriorityActiveState
    {
        get
        {
            return IsCurrentChallengeMatch || 
                RaceState == RaceStateIDs.Racing ||
                RaceState == RaceStateIDs.OneMinute ||
                RaceState == RaceStateIDs.Warning;
        }
    }
    /// <summary>
    /// Only consults RankingManager in a duel or in a challenge whose type is "match". Every other
    /// case reports false.
    /// </summary>
    public bool IsLocalVictoryByForfait
    {
        get
        {
            if (RankingManager.Instance != null &&
                ((PlayerManager.Instance != null && PlayerManager.Instance.LastIsDuel) ||
                GetCurrentChallenge()?.type == "match"))
            {
                return RankingManager.Instance.CheckLocalVictoryByForfeit;
            }
          
            return false;
        }
    }
    /// <summary>
    /// With no challenge and no duel, false is returned without caching. GetCurrentChallenge also
    /// returns null before the config's room is known, so a later read can still find the
    /// challenge. A duel, or any challenge that is found, fixes the cached value.
    /// </summary>
    public bool IsCurrentChallengeMatch
    {
        get
        {
            if (!m_isCurrentChallengeMatchNullable.HasValue)
            {
                Challenge? currentChallenge = GetCurrentChallenge();
                if (currentChallenge == null)
                {
                    if (PlayerManager.Instance != null && PlayerManager.Instance.LastIsDuel) {
                        m_isCurrentChallengeMatchNullable = true;
                    } else
                    {
                        return false;
                    }
                }
                else
                {
                    m_isCurrentChallengeMatchNullable = (currentChallenge?.type == "match");
                }
            }
            
            return (bool)m_isCurrentChallengeMatchNullable;
        }
    }
    public bool IsInit
    {
        get { return m_isInit; }
    }
    /// <summary>
    /// Start line that SpawnBuoys builds between the first two start-type buoys. RemoveBuoys
    /// destroys and clears it.
    /// </summary>
    StartLine startLine = null;

    // Boats states
    public RaceStateIDs RaceState { get; private set; }
    /// <summary>
    /// Seconds left before the next state change. Each state change sets it to -1, so Update stops
    /// counting until a new timeout arrives. Update then counts it down to 0.
    /// </summary>
    public float RaceStateTimeOutSeconds { get; private set; }
    public float RaceStartTimeSeconds
    {
        get
        {
            return raceStartTime;
        }
    }
    public long RaceStartTimeMs
    {
        get { return raceStartTimeMs; }
        set { raceStartTimeMs = value; }
    }
    /// <summary>
    /// Last timeout received, in milliseconds. Unlike the seconds value, it is not counted down.
    /// </summary>
    public int RaceStateTimeOutMs { get; private set; }
    /// <summary>
    /// Update recomputes it each frame during Warning, OneMinute and Racing. SetupRaceState resets
    /// it to 0 when entering any state other than Racing or OneMinute.
    /// </summary>
    public float RaceTimeSeconds { get; private set; }
    #endregion

    #region Methods

    /// <summary>
    /// A null config is ignored. Otherwise both init flags are cleared first. Until the new setup
    /// finishes, _UpdateBuoysStates then falls back to ApplyBuoysInitialStates instead of leg-based
    /// states.
    /// </summary>
    public void SetupGameConfig(GameConfig levelConfig)
    {
        Debug.Log("Setting up game config".ColorTo("7a92ff"));
        if (levelConfig != null)
        {
            m_isInit = false;
            m_isBuoysStateInit = false;

            StartCoroutine(DelayedSetupGameConfig(levelConfig));
        }
    }

    /// <summary>
    /// Waits one frame, requests the boat asset, and blocks until the prefab is known before
    /// touching any course data.
    /// </summary>
    public IEnumerator DelayedSetupGameConfig(GameConfig levelConfig)
    {
        yield return null;

        BoatConfig boatconfig = levelConfig.Boat;
        // Instanciate boat prefab
        BoatsListManager boats = BoatsListManager.Instance;
        // The bundle name is built from the config's UnityTag, and the asset name is looked up
        // from the same tag.
        string assetName = boats.GetBoatPrefabName(boatconfig.General.UnityTag);
        
        BundleManager.Instance.LoadGameObject("vrships-" + boatconfig.General.UnityTag, assetName, (GameObject boat) =>
        {
            OnBoatInstantiated(boat);
        });
        yield return new WaitUntil(() => currentBoatPrefab != null);

        // Reset removes the buoys of any previous course. LevelConfig is cleared and then assigned
        // again right after, so the old and new courses are never mixed.
        Reset();

        LevelConfig = levelConfig;
        // Must run before SpawnBuoys, which reads precomputedLegs to place offscreen markers, and
        // before any leg query.
        PrecomputeLegsInfo();
        SpawnBuoys();
        ApplyBuoysInitialStates();

        WindManager.Instance.ConfigureWind(levelConfig.Wind);

        // Listeners see a complete course at this point: config, legs, buoys and wind are all set.
        onLevelConfigChanged.Invoke();
        // Set before the forced refresh so that _UpdateBuoysStates takes the VerifyBuoysStates
        // path rather than the initial-state path.
        m_isInit = true;

        _UpdateBuoysStates(true);

        // OnInit fires last, after the first leg-based buoy refresh has been attempted.
        if (OnInit != null)
        {
            OnInit.Invoke();
        }
    }

    /// <summary>
    /// The loaded object is switched off so the template itself neither shows nor runs. Clones made
    /// from it start inactive too, which is why AssignBoatToUser activates each boat at the end.
    /// </summary>
    private void OnBoatInstantiated(GameObject boat)
    {
        boat.SetActive(false);
        currentBoatPrefab = boat.GetComponent<Boat>();
    }

    /// <summary>
    /// Each user gets its own coroutine. These coroutines stop with this component in OnDestroy.
    /// </summary>
    private void OnUserAdded(User user)
    {
        StartCoroutine(AssignBoatToUser(user));
    }

    /// <summary>
    /// Produces one configured, active boat for the user. It first waits for a loaded config and
    /// for the boat prefab.
    /// </summary>
    private IEnumerator AssignBoatToUser(User user)
    {
        Debug.Log("Waiting for level config...".ColorTo("7a92ff"));

        yield return new WaitUntil(() => LevelConfigLoaded);
        Debug.Log("Waiting for boat instantiation...".ColorTo("7a92ff"));

        yield return new WaitUntil(() => currentBoatPrefab != null);
        string nickname = user.Name;

        // A trailing two-character segment after the last ';' is taken as a country code.
        // "Anna;FR" becomes name "Anna" with country "FR", and "a;b;cd" becomes "a;b" with country
        // "cd". "a;bcd" is left untouched.
        if (nickname.Contains(";"))
        {
            List<string> nameComponents = nickname.Split(';').ToList();
            // Check if it's really a country code and not a normal ";" separator in the name
            string countryCodeCandidate = nameComponents.Last();
            if (countryCodeCandidate.Length == 2)
            {
                user.Country = countryCodeCandidate;
                nameComponents.RemoveAt(nameComponents.Count - 1);
                nickname = string.Join(";", nameComponents.ToArray());
            }
        }
        // The cleaned name is written back and used in the boat's object name below.
        user.Name = nickname;

        var boatName = string.Format("Boat_{0}_{1}", user.Id, user.Name);
        // A boat object already in the scene under this name is reused instead of cloning a new
        // one. GameObject.Find only returns active objects.
        GameObject newBoatGo = GameObject.Find(boatName);
        Boat newBoat = newBoatGo == null ? null : newBoatGo.GetComponent<Boat>();

        // When present, the user's displayed boat state gives the spawn position and heading, and
        // it is passed on to SetBoatData.
        BoatState initState = (user.BoatData != null && user.BoatData.DisplayedState != null) ? user.BoatData.DisplayedState : null;
        if (newBoat == null)
        {
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            if (initState != null)
            {
                pos = initState.Advance.Position.ToUnityPosition();
                rot = Quaternion.Euler(0f, initState.Rotation.HeadingDegrees.ToUnityBoatHeadingDegrees(), 0f);
            }
            newBoat = Instantiate<Boat>(currentBoatPrefab, pos, rot);
        }
        newBoat.name = boatName;
        
        newBoat.SetUser(user);
        user.SetBoatData(LevelConfig.Boat, newBoat, initState);

        

        // Only the local user's boat gets the extra child prefabs, the player camera and the
        // challenge boat modifications.
        if (user.IsLocal)
        {
            List<GameObject> childrens = GameplayManager.Instance.GetBoatChildrenPrefabs();
            foreach (GameObject prefab in childrens)
            {
                GameObject go = Instantiate(prefab);
                go.transform.SetParent(newBoat.transform, false);
            }

            // The main camera's controller is set to follow this boat in player mode.
            GameObject mainCamGo = Camera.main.gameObject;
            if (mainCamGo != null)
            {
                mainCamGo.GetComponent<PlayerCameraController>().Init(newBoat.gameObject, PlayerCameraController.CameraMode.PLAYER);
            }
            else
            {
                Debug.LogWarning("CANT FIND CAMERA for local player");
            }


            // Challenge specific boat mods to apply
            Challenge? challenge = GetCurrentChallenge();
            // Boat modifications come first from the challenge's boat id. If that gives none, the
            // server config's Challenge.VehicleID is tried, provided it parses as a positive
            // integer.
            if (challenge != null && BoatsListManager.Instance != null)
            {
                BoatSetupData boatSetup = challenge?.boat.id > 0 ? BoatsListManager.Instance.GetBoatSetupData(challenge?.boat.id ?? 0) : null;
                var boatModification = boatSetup?.GetBoatModification();

                if (boatModification == null)
                {
                    yield return new WaitUntil(() => GameplayManager.Instance != null && GameplayManager.Instance.LevelConfigLoaded);
                    var serverGameConfig = GameplayManager.Instance.LevelConfig;
                    var serverChallengeConfig = serverGameConfig?.Challenge;

                    int serverVehicleId;
                    if (serverChallengeConfig != null && int.TryParse(serverChallengeConfig.VehicleID, out serverVehicleId) && serverVehicleId > 0)
                    {
                        boatSetup = BoatsListManager.Instance.GetBoatSetupData(serverVehicleId);
                        boatModification = boatSetup?.GetBoatModification();

                        if (boatModification != null)
                        {
                            // Update player's boat mods
                            int maxUpgLevel = 1;
                            // The upgrade cap defaults to 1 unless server settings are available.
                            if (GameManager.Instance.ServerSettingsResponse != null)
                            {
                                maxUpgLevel =
                                    GameManager.Instance.ServerSettingsResponse.serverSettings.Upgrades.MaxLevel;
                            }
                            // Only modifications found through the server vehicle id are pushed to
                            // the network layer.
                            NetworkManager.Instance.UpdateLocalPlayerBoatMods(boatModification, maxUpgLevel);
                        }
                    }
                }

                // Whichever modification was found is applied to this user's boat state.
                if (boatModification != null)
                {
                    BoatStatesManager.Instance.SetBoatModification(boatModification, user.Id);
                }
            }
        }

        newBoat.gameObject.SetActive(true);
        
        // In sandbox tutorial mode, a BoatPerfAnalyzer is created under this object if none
        // exists, and is then attached to the user.
        if (TutorialManager.Instance != null && TutorialManager.Instance.SandboxMode) {
            // Init BoatPerfAnalyzer
            if (BoatPerfAnalyzer.Instance == null)
            {
                BoatPerfAnalyzer.Init(transform);
            }

            BoatPerfAnalyzer.Instance.Init(user);
        }

        // Display equipped rewards on boat
        BoatDecoration boatDecortation = newBoat.GetComponent<BoatDecoration>();
        // Refreshes decorations on the boat now that it is active and bound to its user.
        if (boatDecortation != null)
        {
            boatDecortation.RefreshAll();
        }
    }

    /// <summary>
    /// Clears the config, which makes LevelConfigLoaded false, and destroys the spawned buoys and
    /// start line. precomputedLegs keeps its old contents until the next PrecomputeLegsInfo.
    /// </summary>
    public void Reset()
    {
        LevelConfig = null;
        RemoveBuoys();
    }

    /// <summary>
    /// Returns a new list on each call, so callers can change it without affecting the serialized
    /// array.
    /// </summary>
    public List<GameObject> GetBoatChildrenPrefabs()
    {
        List<GameObject> prefabs = new List<GameObject>();
        for (int i = 0; i < localUserBoatChildrenPrefab.Length; i++)
        {
            prefabs.Add(localUserBoatChildrenPrefab[i]);
        }
        return prefabs;
    }

    /// <summary>
    /// Returns true only when raceState differs from the current state. Entering Racing records the
    /// start times and plays the start sound. Entering OneMinute shows the first leg's start buoys.
    /// Any other state clears raceStartTime and RaceTimeSeconds.
    /// </summary>
    public bool SetupRaceState(RaceStateIDs raceState, int timeOutMs)
    {
        bool retValue = false;

        if (this.RaceState != raceState)
        {
            this.RaceState = raceState;

            switch (raceState)
            {
                case RaceStateIDs.Racing:
                    raceStartTime = Time.time;
                    raceStartTimeMs = BoatStatesManager.Instance.RoomTimeMs;
                    SoundAction actionSound = SoundAction.RaceStart;

                    Singleton<SoundsManager>.Instance.PlaySound(actionSound);
                    
                    break;
                case RaceStateIDs.OneMinute:
                    // A negative leg id makes VerifyBuoysStates use leg 0 in start-buoy mode.
                    VerifyBuoysStates(-1, true, true, true);
                    break;
                default:
                    raceStartTime = 0;
                    RaceTimeSeconds = 0f;
                    break;
            }

            onRaceStateChanged.Invoke();
            // -1 stops the Update countdown until a timeout for the new state is supplied, either
            // just below or in a later call.
            RaceStateTimeOutSeconds = -1;
            // Forced refresh, so the buoy display matches the new phase right away.
            _UpdateBuoysStates(true);

            retValue = true;
        }

        // Applied even when the state did not change, so a repeated state with a fresh timeout
        // still resets the countdown. For example, 5000 gives 5 seconds.
        if (timeOutMs > -1)
        {
            RaceStateTimeOutSeconds = timeOutMs / 1000f;
            this.RaceStateTimeOutMs = timeOutMs;

            onRaceStateTimeOutSeconds.Invoke(RaceStateTimeOutSeconds);
            onRaceStateTimeOutMs.Invoke(RaceStateTimeOutMs);
        }

        return retValue;
    }
    /// <summary>
    /// Penalties apply only during OneMinute and Racing, a narrower set than IsPriorityActiveState.
    /// </summary>
    public bool IsPenaltyActiveState()
    {
        return RaceState == RaceStateIDs.OneMinute || RaceState == RaceStateIDs.Racing;
    }
    #endregion

    #region Unity Functions

    /// <summary>
    /// GameplayManager itself is initialised without a parent. The other managers are created under
    /// this object.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        Singleton<GameplayManager>.Init(null);
        Singleton<UsersManager>.Init(transform);
        Singleton<InterestManager>.Init(transform);
        Singleton<WindManager>.Init(transform);
        Singleton<BoatStatesManager>.Init(transform);
        Singleton<BoatStatesViewManager>.Init(transform);
        Singleton<SpectatorManager>.Init(transform);
        Singleton<Windsock>.Init(null);
        Singleton<RankingManager>.Init(transform);

        // Assign boats to users already known
        List<User> users = UsersManager.Instance.Users;
        // Users known before this object woke up get boats now. Later users arrive through the
        // OnUserAdded event subscribed just below.
        int usersCount = users != null ? users.Count : 0;
        User user;
        for (int i = 0; i < usersCount; i++)
        {
            if ((user = users[i]) != null)
            {
                OnUserAdded(user);
            }
        }
        UsersManager.Instance.OnUserAdded += OnUserAdded;

        // A running tutorial with its own config takes precedence and skips the network config and
        // race state entirely.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning && TutorialManager.Instance.CurrentGameConfig != null)
        {
            SetupGameConfig(TutorialManager.Instance.CurrentGameConfig);
            return;
        }

        // The network's current config may be null, in which case SetupGameConfig does nothing.
        // The last race state is replayed only when the network has received one.
        if (NetworkManager.Instance != null)
        {
            SetupGameConfig(NetworkManager.Instance.CurrentGameConfig);
            if (NetworkManager.Instance.LastStateIdSetuped)
            {
                SetupRaceState(NetworkManager.Instance.LastRaceStateId, NetworkManager.Instance.LastTimeToTransition);
            }
        }
    }

    /// <summary>
    /// Unsubscribes and stops pending setup and boat-assignment coroutines so they do not resume on
    /// a destroyed object.
    /// </summary>
    protected void OnDestroy()
    {
        UsersManager.Instance.OnUserAdded -= OnUserAdded;
        StopAllCoroutines();
    }

    /// <summary>
    /// Skipped entirely while a tutorial runs, so none of the countdown, race time or buoy updates
    /// happen then.
    /// </summary>
    private void Update()
    {
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning) return;

        // Counts down and clamps at 0: with 0.3 s left and a 0.5 s frame, the value becomes 0, not
        // -0.2. The -1 sentinel is left alone because only positive values count down.
        if(RaceStateTimeOutSeconds > 0)
            RaceStateTimeOutSeconds = Mathf.Max(0, RaceStateTimeOutSeconds - Time.deltaTime);

        switch (RaceState)
        {
            case RaceStateIDs.Warning:
            case RaceStateIDs.Racing:
            case RaceStateIDs.OneMinute:
                RaceTimeSeconds = Time.time - raceStartTime;
                break;
        }

        // The buoy refresh is change-driven. It only does work when the focused user, its leg or
        // its rule state changed, or before buoys were first initialised.
        _UpdateBuoysStates();
        _UpdatePriorityMarkers();
    }

    /// <summary>
    /// Drives buoy display during the course introduction. With no leg index, it just re-applies
    /// the current leg state if buoys were initialised. With a leg index, it shows buoys according
    /// to how many legs away from that index they are.
    /// </summary>
    public void OnIntroductionUpdate(int legIndex = -1)
    {
        if(legIndex < 0)
        {
            if(m_isBuoysStateInit)
                _UpdateBuoysStates(true);
        } else
        {
            int legCount;
            if (precomputedLegs == null || (legCount = precomputedLegs.Length) == 0)
            {
                return;
            }
            int buoysCount = buoys.Count;
            // Maps each buoy to the sorted ids of the legs it ends. Only the end buoys of legs are
            // recorded.
            List<int>[] buoyToLegsAssociations = new List<int>[buoysCount];
            LegInfo leg;
            int legEndBuoysCount = 0;
            for (int legId = 0; legId < legCount; legId++)
            {
                leg = precomputedLegs[legId];
                legEndBuoysCount = leg.endBuoysIndexes.Length;

                for (int legBuoyId = 0; legBuoyId < legEndBuoysCount; legBuoyId++)
                {
                    if (buoyToLegsAssociations[leg.endBuoysIndexes[legBuoyId]] == null)
                    {
                        buoyToLegsAssociations[leg.endBuoysIndexes[legBuoyId]] = new List<int>() { };
                    }

                    buoyToLegsAssociations[leg.endBuoysIndexes[legBuoyId]].Add(legId);
                    buoyToLegsAssociations[leg.endBuoysIndexes[legBuoyId]].Sort();
                }
            }
            for(int buoyId = 0; buoyId < buoysCount; buoyId++)
            {
                // Start buoys, and buoys ending the given leg or the one before it, are shown
                // fully at scale 3. Buoys ending the next leg or the leg two back are faded to a
                // third. All others are hidden. For legIndex 2, end buoys of legs 1 and 2 show
                // fully, and those of legs 3 and 0 are faded.
                if (buoys[buoyId].IsStart || buoyToLegsAssociations[buoyId].Contains(legIndex) || buoyToLegsAssociations[buoyId].Contains(legIndex - 1))
                {
                    _ActivateBuoyAsset(buoys[buoyId], true, 3f, 1f);
                }
                else if (buoyToLegsAssociations[buoyId].Contains(legIndex + 1) || buoyToLegsAssociations[buoyId].Contains(legIndex - 2))
                {
                    _ActivateBuoyAsset(buoys[buoyId], true, 3f, 1f / 3f);
                }
                else
                {
                    _ActivateBuoyAsset(buoys[buoyId], false, 3f, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Always hides the minimap icon, zone, arrows, laylines and offscreen marker first, so only
    /// the buoy body can remain visible.
    /// </summary>
    private void _ActivateBuoyAsset(Buoy buoy, bool shouldActivate, float scale = float.NaN, float alpha = 1.0f)
    {
        buoy.ActivateMinimapIcon(false);
        buoy.ActivateZone(false);
        buoy.ActivateArrows(false);
        buoy.ActivateLayLines(false, false);
        buoy.ActivateOffscreenMarker(false);
        if (!shouldActivate)
        {
            buoy.ActivateBuoyAsset(false, false);
        }
        else if(alpha < 1)
        {
            // An alpha below 1 uses the faded form of ActivateBuoyAsset with that alpha instead of
            // a full show.
            buoy.ActivateBuoyAsset(false, true, alpha);
        }
        else
        {
            buoy.ActivateBuoyAsset(true);
        }

        // NaN, the default, leaves the current scale untouched.
        if (!float.IsNaN(scale))
        {
            buoy.Rescale(scale);
        }
    }

    /// <summary>
    /// Updates buoys states according to current leg
    /// </summary>
    private void _UpdateBuoysStates(bool shouldForce = false)
    {
        // Nothing changes while the introduction camera runs, because OnIntroductionUpdate
        // controls buoys then.
        if (m_introductionCamera.IsIntroductionRunning)
        {
            return;
        }
        // A forced call, or buoys that were never initialised, always refresh. Otherwise only a
        // change detected below triggers a refresh.
        bool shouldUpdateBuoysStates = shouldForce || !m_isBuoysStateInit;
        User userToFocus = null;

        // The focused user is the local user while it is in the race. Otherwise it is the current
        // leader from RankingManager, falling back to UsersManager's focused user.
        if (UsersManager.Instance.LocalUser == null || !UsersManager.Instance.LocalUser.IsInRace)
        {
            // Fetch the good user to locate on the racetrack, depending on leg progression order
            if (RankingManager.Instance == null || (userToFocus = RankingManager.Instance.CurrentLeader) == null)
            {
                userToFocus = UsersManager.Instance.FocusedUser;
            }
        }
        else
        {
            userToFocus = UsersManager.Instance.LocalUser;
        }

        if (userToFocus != null)
        {
            // For the same user, a change of rule state or leg triggers a refresh. A different
            // user has its leg recorded and always triggers one.
            if (previousActiveUser == userToFocus)
            {
                if (previousUserRuleState != userToFocus.UserRuleState)
                {
                    previousUserRuleState = userToFocus.UserRuleState;
                    shouldUpdateBuoysStates = true;
                }
                if (previousLegIndex != userToFocus.LegIndex)
                {
                    previousLegIndex = userToFocus.LegIndex;
                    shouldUpdateBuoysStates = true;
                }
            }
            else
            {
                previousActiveUser = userToFocus;
                previousLegIndex = userToFocus.LegIndex;
                shouldUpdateBuoysStates = true;
            }

            if (shouldUpdateBuoysStates)
            {
                if (m_isInit)
                {
                    // User leg indexes are one ahead of precomputedLegs: LegIndex 1 targets
                    // precomputed leg 0. LegIndex 0 gives -1, which VerifyBuoysStates maps to leg
                    // 0's start buoys.
                    int userLegId = userToFocus.LegIndex - 1;
                    VerifyBuoysStates(userLegId, false, true, true);
                }
                else
                {
                    // Before setup has finished, every buoy just shows its body with no overlays.
                    ApplyBuoysInitialStates();
                }

                // Set only when a focused user was found, so without one the next call tries
                // again.
                m_isBuoysStateInit = true;
            }
        }
    }

    /// <summary>
    /// Decides which other boats show a priority marker relative to the local boat. In spectator
    /// mode every boat gets the call with false as first argument. Otherwise other boats are split
    /// into six sectors around the local boat's heading. Within each sector only the nearest boat
    /// receives false, and the rest receive true.
    /// </summary>
    private void _UpdatePriorityMarkers()
    {
        if(!IsPriorityActiveState)
        {
            return;
        }
        // In a match challenge, boats on any leg are considered. Otherwise only boats on the local
        // user's leg count.
        bool showInTimeTrial = IsCurrentChallengeMatch;
        if (NetworkManager.IsSpectatorMode && UsersManager.Instance != null) {
            for (int i = 0; i < UsersManager.Instance.UsersCount; i++) {
                User user = UsersManager.Instance.Users[i];
                if (user.BoatData != null && user.BoatData.BoatObject != null) {
                    user.BoatData.BoatObject.UpdatePriorityMarker(false, showInTimeTrial);
                }
            }
        } else {
            User localUser = UsersManager.Instance != null ? UsersManager.Instance.LocalUser : null;
            if (localUser != null && localUser.BoatData != null && localUser.BoatData.BoatObject != null)
            {
                UsersManager boatsManager = UsersManager.Instance;
                if (boatsManager == null)
                {
                    return;
                }

                List<User> users = boatsManager.Users;
                int usersCount = users == null ? 0 : users.Count;

                if (usersCount == 0)
                {
                    return;
                }

                Vector3 boatPos = localUser.BoatData.DisplayedState.Advance.Position.ToUnityPosition();

                float angle;

                User other;
                int label = localUser.LegIndex;
                List<User> frontL = new List<User>();
                List<User> frontR = new List<User>();
                List<User> backL = new List<User>();
                List<User> backR = new List<User>();
                List<User> left = new List<User>();
                List<User> right = new List<User>();

                for (int i = 0; i < usersCount; i++)
                {
                    other = users[i];

                    if (other == null || other.Id == localUser.Id || (!showInTimeTrial && other.LegIndex != label))
                    {
                        continue;
                    }

                    BoatData boatData = other.BoatData;
                    Boat otherBoat;
                    if (boatData == null || (otherBoat = boatData.BoatObject) == null)
                    {
                        continue;
                    }

                    BoatState boatState;

                    if ((boatState = boatData?.DisplayedState) == null)
                    {
                        continue;
                    }

                    Vector3 otherPos = boatState.Advance.Position.ToUnityPosition();

                    // Bearing from the local boat to the other on the x–z plane, plus the local
                    // yaw, then wrapped into one turn. For instance, 200 becomes -160.
                    angle = Mathf.Atan2(otherPos.z - boatPos.z, otherPos.x - boatPos.x) * Mathf.Rad2Deg
                        + localUser.BoatData.BoatObject.transform.eulerAngles.y;

                    while (angle < -180)
                    {
                        angle += 360; // Get modulo in ]-180, 180]
                    }
                    while (angle >= 180)
                    {
                        angle -= 360;
                    }

                    // The six sectors are: 0 to under 45 front right, 45 to under 135 right, 135
                    // and above back right; above -45 front left, above -135 left, the rest back
                    // left. An angle of 30 lands in frontR, and -100 lands in left.
                    if (angle >= 0) // right
                    {
                        if (angle < 45) // front
                        {
                            frontR.Add(other);
                        }
                        else if (angle < 135) // right
                        {
                            right.Add(other);
                        }
                        else // back
                        {
                            backR.Add(other);
                        }
                    }
                    else // left
                    {
                        if (angle > -45) // front
                        {
                            frontL.Add(other);
                        }
                        else if (angle > -135) // left
                        {
                            left.Add(other);
                        }
                        else // back
                        {
                            backL.Add(other);
                        }
                    }
                }

                // 100000 is a sentinel larger than any expected distance. Index -1 means the
                // sector is empty.
                float frontLNearestDist = 100000;
                float frontRNearestDist = 100000;
                float rightNearestDist = 100000;
                float backLNearestDist = 100000;
                float backRNearestDist = 100000;
                float leftNearestDist = 100000;
                int frontLNearestIndex = -1;
                int frontRNearestIndex = -1;
                int rightNearestIndex = -1;
                int backRNearestIndex = -1;
                int backLNearestIndex = -1;
                int leftNearestIndex = -1;
                float diff;
                int count = frontL.Count;

                // Finds the nearest boat per sector by 3D distance. Because the test is a strict
                // '<', the first of equally near boats wins. With frontR distances 40 then 25,
                // index 1 becomes the nearest.
                for (int i = 0; i < count; i++)
                {
                    diff = Vector3.Distance(boatPos,
                        frontL[i].BoatData.DisplayedState.Advance.Position.ToUnityPosition());
                    if (diff < frontLNearestDist)
                    {
                        frontLNearestDist = diff;
                        frontLNearestIndex = i;
                    }
                }
                count = frontR.Count;
                for (int i = 0; i < count; i++)
                {
                    diff = Vector3.Distance(boatPos,
                        frontR[i].BoatData.DisplayedState.Advance.Position.ToUnityPosition());
                    if (diff < frontRNearestDist)
                    {
                        frontRNearestDist = diff;
                        frontRNearestIndex = i;
                    }
                }
                count = left.Count;
                for (int i = 0; i < count; i++)
                {
                    diff = Vector3.Distance(boatPos,
                        left[i].BoatData.DisplayedState.Advance.Position.ToUnityPosition());
                    if (diff < leftNearestDist)
                    {
                        leftNearestDist = diff;
                        leftNearestIndex = i;
                    }
                }
                count = right.Count;
                for (int i = 0; i < count; i++)
                {
                    diff = Vector3.Distance(boatPos,
                        right[i].BoatData.DisplayedState.Advance.Position.ToUnityPosition());
                    if (diff < rightNearestDist)
                    {
                        rightNearestDist = diff;
                        rightNearestIndex = i;
                    }
                }
                count = backL.Count;
                for (int i = 0; i < count; i++)
                {
                    diff = Vector3.Distance(boatPos,
                        backL[i].BoatData.DisplayedState.Advance.Position.ToUnityPosition());
                    if (diff < backLNearestDist)
                    {
                        backLNearestDist = diff;
                        backLNearestIndex = i;
                    }
                }
                count = backR.Count;
                for (int i = 0; i < count; i++)
                {
                    diff = Vector3.Distance(boatPos,
                        backR[i].BoatData.DisplayedState.Advance.Position.ToUnityPosition());
                    if (diff < backRNearestDist)
                    {
                        backRNearestDist = diff;
                        backRNearestIndex = i;
                    }
                }

                // The nearest boat in each sector gets false as first argument, and every other
                // boat in it gets true.
                count = frontL.Count;
                for (int i = 0; i < count; i++)
                {
                    Boat boat = frontL[i].BoatData.BoatObject;
                    if (boat != null)
                    {
                        boat.UpdatePriorityMarker(i != frontLNearestIndex, showInTimeTrial);
                    }
                }
                count = frontR.Count;
                for (int i = 0; i < count; i++)
                {
                    Boat boat = frontR[i].BoatData.BoatObject;
                    if (boat != null)
                    {
                        boat.UpdatePriorityMarker(i != frontRNearestIndex, showInTimeTrial);
                    }
                }
                count = left.Count;
                for (int i = 0; i < count; i++)
                {
                    Boat boat = left[i].BoatData.BoatObject;
                    if (boat != null)
                    {
                        boat.UpdatePriorityMarker(i != leftNearestIndex, showInTimeTrial);
                    }
                }
                count = right.Count;
                for (int i = 0; i < count; i++)
                {
                    Boat boat = right[i].BoatData.BoatObject;
                    if (boat != null)
                    {
                        boat.UpdatePriorityMarker(i != rightNearestIndex, showInTimeTrial);
                    }
                }
                count = backL.Count;
                for (int i = 0; i < count; i++)
                {
                    Boat boat = backL[i].BoatData.BoatObject;
                    if (boat != null)
                    {
                        boat.UpdatePriorityMarker(i != backLNearestIndex, showInTimeTrial);
                    }
                }
                count = backR.Count;
                for (int i = 0; i < count; i++)
                {
                    Boat boat = backR[i].BoatData.BoatObject;
                    if (boat != null)
                    {
                        boat.UpdatePriorityMarker(i != backRNearestIndex, showInTimeTrial);
                    }
                }

            }
        }
    }

    #endregion

    #region Spawnable elements (Buoys...)
    /// <summary>
    /// Prefab for the start line, built once per course between the first two start buoys.
    /// </summary>
    [SerializeField] private StartLine startLinePrefab;
    [SerializeField] private Buoy buoyPrefab;
    /// <summary>
    /// Cloned, inactive, at the average position of a leg start or end made of more than one buoy.
    /// </summary>
    [SerializeField] private GameObject buoyOffscreenMarker;
    /// <summary>
    /// Prefab used instead of buoyPrefab for beacons flagged IsComity.
    /// </summary>
    [SerializeField] private Buoy comityBuoyPrefab;
    /// <summary>
    /// Holds one buoy per course beacon, in beacon order, so a beacon index in LegInfo is also an
    /// index into this list.
    /// </summary>
    private List<Buoy> buoys = new List<Buoy>();
    public ReadOnlyCollection<Buoy> Buoys
    {
        get
        {
            return readOnlyBuoys;
        }
    }
    /// <summary>
    /// Starts as a wrapper around a separate empty list, so a reference taken before the first
    /// UpdateReadOnlyBuoys stays empty. Later wrappers all view the live buoys list.
    /// </summary>
    ReadOnlyCollection<Buoy> readOnlyBuoys = new ReadOnlyCollection<Buoy>(new List<Buoy>());
    private void UpdateReadOnlyBuoys()
    {
        readOnlyBuoys = new ReadOnlyCollection<Buoy>(buoys);
    }
    /// <summary>
    /// Spawns one buoy per beacon under a new BuoyRoot object. Does nothing unless the config, its
    /// course and beacons, and both the buoy and start line prefabs are present.
    /// </summary>
    private void SpawnBuoys()
    {
        if (LevelConfigLoaded && LevelConfig.Course != null && LevelConfig.Course.Beacons != null && buoyPrefab != null && startLinePrefab != null)
        {
            GameObject buoyRoot = new GameObject("BuoyRoot");
            Buoy buoy;
            Buoy comityBuoy = null;
            Buoy startBuoy = null;
            Buoy startBuoy2 = null;

            // The circle radius is three hull lengths, for instance 36 for a 12 m hull.
            float buoyCircleRadius = LevelConfig.Boat.General.VisualHullLengthMeters * 3f;

            for (int i = 0; i < LevelConfig.Course.Beacons.Count; i++)
            {
                CourseConfig.Beacon beaconConfig = LevelConfig.Course.Beacons[i];

                buoy = Instantiate<Buoy>(beaconConfig.IsComity ? comityBuoyPrefab : buoyPrefab);
                buoy.name = "Buoy " + i;
                buoy.transform.SetParent(buoyRoot.transform);

                // Beacon positions are converted into Unity space using the course size.
                buoy.transform.position = beaconConfig.Position.ToUnityPosition(LevelConfig.Course.Size);

                if (beaconConfig.IsComity)
                {
                    buoy.IsComity = true;
                    comityBuoy = buoy;
                }
                else
                {
                    buoy.IsComity = false;
                }

                buoy.Radius = (float)beaconConfig.Radius;
                buoy.CircleRadius = buoyCircleRadius;
                buoys.Add(buoy);

                // The first two start-type beacons become the start line ends. Further start
                // beacons are flagged IsStart but are not used for the line.
                if (beaconConfig.Type == "start")
                {
                    if(startBuoy == null)
                    {
                        startBuoy = buoy;
                    } else if(startBuoy2 == null)
                    {
                        startBuoy2 = buoy;
                    }
                    buoy.IsStart = true;
                }
                else
                {
                    buoy.IsStart = false;
                }

                // Offscreen marker
                bool foundAssociation = false;
                Vector3 buoyPosition = Vector3.zero;
                // A buoy that belongs to a leg start or end made of more than one buoy gets a
                // marker at that group's average position. If several legs match, the last one
                // scanned sets the position.
                for (int j = 0; j < precomputedLegs.Length; j++)
                {
                    if(precomputedLegs[j].startBuoysIndexes.Length > 1)
                    {
                        for(int p = 0; p < precomputedLegs[j].startBuoysIndexes.Length; p++)
                        {
                            int searchedIndex = precomputedLegs[j].startBuoysIndexes[p];
                            if (searchedIndex == i)
                            {
                                foundAssociation = true;
                                buoyPosition = precomputedLegs[j].avgUnityStartPos;
                                break;
                            }
                        }
                    }
                    if (precomputedLegs[j].endBuoysIndexes.Length > 1)
                    {
                        for (int p = 0; p < precomputedLegs[j].endBuoysIndexes.Length; p++)
                        {
                            int searchedIndex = precomputedLegs[j].endBuoysIndexes[p];
                            if (searchedIndex == i)
                            {
                                foundAssociation = true;
                                buoyPosition = precomputedLegs[j].avgUnityEndPos;
                                break;
                            }
                        }
                    }
                }
                if(foundAssociation && buoyOffscreenMarker)
                {
                    // Markers are created inactive and are not parented or stored in any list
                    // here.
                    var go = GameObject.Instantiate<GameObject>(buoyOffscreenMarker, buoyPosition, Quaternion.identity);
                    go.SetActive(false);
                }
            }
            // Either end passed here may be null when the course has fewer than two start beacons.
            startLine = Instantiate<StartLine>(startLinePrefab);
            startLine.SetupBuoys(startBuoy, startBuoy2);

            // The committee buoy takes only the start line's yaw; its pitch and roll are zeroed.
            if (comityBuoy != null)
            {
                Vector3 startLineRotationDegrees = startLine.transform.eulerAngles;
                startLineRotationDegrees.x = startLineRotationDegrees.z = 0;
                comityBuoy.transform.eulerAngles = startLineRotationDegrees;
            }

            UpdateReadOnlyBuoys();
        }
    }

    /// <summary>
    /// The bool cast uses Unity's object test, so an already destroyed start line is skipped.
    /// </summary>
    private void RemoveBuoys()
    {
        if ((bool)startLine)
        {
            Destroy(startLine.gameObject);
            startLine = null;
        }

        foreach (Buoy buoy in buoys)
        {
            if (buoy != null && buoy.gameObject != null)
            {
                Destroy(buoy.gameObject);
            }
        }

        // The list is cleared and the read-only view refreshed, so Buoys reports no buoys
        // afterwards.
        buoys.Clear();
        UpdateReadOnlyBuoys();
    }
    /// <summary>
    /// Resting state for every buoy: body visible, all overlays off. Used before init completes and
    /// right after spawning.
    /// </summary>
    private void ApplyBuoysInitialStates()
    {
        Buoy currentBuoy;
        for (int i = 0; i < buoys.Count; i++)
        {
            if ((bool)buoys[i])
            {
                currentBuoy = buoys[i];
                currentBuoy.ActivateMinimapIcon(false);
                currentBuoy.ActivateZone(false);
                currentBuoy.ActivateArrows(false);
                currentBuoy.ActivateLayLines(false, false);
                currentBuoy.ActivateOffscreenMarker(false);
                currentBuoy.ActivateBuoyAsset(true);
            }
        }
    }
    /// <summary>
    /// Hide every buoys.
    /// </summary>
    public void DeactivateAllBuoys(bool shouldDeactivateAsset = true, bool shouldUseAlphaDeactivation = false, List<int> excludedIndexes = null, List<int> excludedAssetsIndexes = null)
    {
        // Indexes in excludedIndexes are left exactly as they are. Indexes in
        // excludedAssetsIndexes lose their overlays but keep the body. The remaining buoys also
        // have their body switched off when shouldDeactivateAsset is true, with alpha deactivation
        // when shouldUseAlphaDeactivation is set.
        for (int i = 0; i < buoys.Count; ++i)
        {
            if (excludedIndexes != null && excludedIndexes.Contains(i))
            {
                continue;
            }
            Buoy buoy = buoys[i];
            if(buoy == null)
            {
                continue;
            }
            buoy.ActivateMinimapIcon(false);
            buoy.ActivateArrows(false);
            buoy.ActivateZone(false);
            buoy.ActivateLayLines(false, false);
            buoy.ActivateOffscreenMarker(false);

            if (excludedAssetsIndexes != null && excludedAssetsIndexes.Contains(i))
            {
                continue;
            }
            if (shouldDeactivateAsset)
            {
                buoy.ActivateBuoyAsset(false, shouldUseAlphaDeactivation);
            }
        }
    }

    /// <summary>
    /// Update the buoys states around the specified leg id.
    /// </summary>
    /// <param name="nextLegId"> Leg Id.</param>
    /// <param name="activateStartBuoysNotEnd"> If true : activate the min radar, the start radar of this leg and the end radar of the previous leg. If false : activate the end radar of this leg and the start buoys of the next leg.</param>
    public void VerifyBuoysStates(int nextLegId, bool activateStartBuoysNotEnd, bool shouldAllowOffscreenMarkers = true, bool allowDeactivateAsset = true)
    {
        // A negative nextLegId selects leg 0 and forces start mode, and out-of-range ids change
        // nothing. Buoys configured in the chosen mode are excluded from the final
        // DeactivateAllBuoys pass. The assetsToKeep buoys keep their bodies but drop their
        // overlays. Every other buoy is hidden when allowDeactivateAsset is true.
        int currentLegId = 0;
        if (nextLegId < 0)
        {
            activateStartBuoysNotEnd = true;
        } else
        {
            currentLegId = nextLegId;
        }
        bool shouldResetAssetsToDeactivate = false;

        List<int> buoysListToExcludeDeactivation = new List<int>();
        if (currentLegId >= 0 && currentLegId < precomputedLegs.Length)
        {
            bool isStartLegLayline = false;

            shouldResetAssetsToDeactivate = true;
            // GetLegType is 1-based, so currentLegId + 1 gives the type of this precomputed leg.
            // Laylines show unless it is a reaching leg.
            if (GetLegType(currentLegId + 1) != WindLegType.Reaching)
            {
                isStartLegLayline = true;
            }

            // Leg direction from average start to average end. Its z sign picks the layline side,
            // and it also sets the committee radar yaw.
            Vector3 legVectorReach = precomputedLegs[currentLegId].avgUnityEndPos - precomputedLegs[currentLegId].avgUnityStartPos;
            bool isPortRounding;
            // Radar orientation uses the following course leg's wind type, clamped to the last
            // leg. With 3 legs, leg 2 uses its own type.
            WindLegType currentLegType = LevelConfig.Course.Legs[Mathf.Min(currentLegId + 1, precomputedLegs.Length - 1)].WindType;
            if (activateStartBuoysNotEnd)
            {
                int buoyMarkId, buoyId;
                int count = precomputedLegs[currentLegId].startBuoysIndexes.Length;
                for (int i = 0; i < count; ++i)
                {
                    buoyMarkId = precomputedLegs[currentLegId].startMarksIndexes[i];
                    buoyId = precomputedLegs[currentLegId].startBuoysIndexes[i];
                    // A mark whose Leave is "p" is rounded to port. Anything else counts as
                    // starboard.
                    isPortRounding = LevelConfig.Course.Marks[buoyMarkId].Leave.Equals("p");

                    // Start mode: each start buoy of the leg shows its icon, offscreen marker,
                    // laylines and body, with zone and arrows off.
                    if (buoyId >= 0 && buoyId < buoys.Count)
                    {
                        buoy = buoys[buoyId];
                        _UpdateBuoyMinimapRadar(
                            isPortRounding,
                            buoy.GetComponentsInChildren<MiniMapCameraObject>(true),
                            currentLegType,
                            buoy.IsComity,
                            legVectorReach);

                        buoy.ActivateMinimapIcon(true);
                        buoy.ActivateZone(false);
                        buoy.ActivateArrows(false);
                        buoy.ActivateOffscreenMarker(shouldAllowOffscreenMarkers);

                        buoy.SetArrowsRotationDirection(isPortRounding);
                        // Laylines go on the side chosen by the leg direction's z sign: negative
                        // in start mode, positive in end mode.
                        buoy.ActivateLayLines(isStartLegLayline, legVectorReach.z < 0);
                        buoy.ActivateBuoyAsset(true);
                        if (!buoysListToExcludeDeactivation.Contains(buoyId))
                        {
                            buoysListToExcludeDeactivation.Add(buoyId);
                        }
                    }
                }
            }
            else
            {
                int buoyMarkId, buoyId;
                int count = precomputedLegs[currentLegId].endBuoysIndexes.Length;
                for (int i = 0; i < count; ++i)
                {
                    buoyMarkId = precomputedLegs[currentLegId].endMarksIndexes[i];
                    buoyId = precomputedLegs[currentLegId].endBuoysIndexes[i];
                    isPortRounding = LevelConfig.Course.Marks[buoyMarkId].Leave.Equals("p");
                    buoy = buoys[buoyId];
                    _UpdateBuoyMinimapRadar(
                            isPortRounding,
                            buoy.GetComponentsInChildren<MiniMapCameraObject>(true),
                            currentLegType,
                            buoy.IsComity,
                            legVectorReach);
                    buoy.ActivateMinimapIcon(true);
                    buoy.ActivateOffscreenMarker(shouldAllowOffscreenMarkers);
                    // End mode: end buoys get zone and arrows only when a later leg exists. On the
                    // final leg they stay off.
                    if (currentLegId < precomputedLegs.Length - 1)
                    {
                        buoy.ActivateZone(true);
                        buoy.ActivateArrows(true);
                        buoy.SetArrowsRotationDirection(isPortRounding);
                    }
                    else
                    {
                        buoy.ActivateZone(false);
                        buoy.ActivateArrows(false);
                    }
                    buoy.ActivateLayLines(isStartLegLayline, legVectorReach.z > 0);
                    buoy.ActivateBuoyAsset(true);
                    if (!buoysListToExcludeDeactivation.Contains(buoyId))
                    {
                        buoysListToExcludeDeactivation.Add(buoyId);
                    }
                }
            }

            List<int> assetsToKeep = new List<int>();
            // In end mode, the leg's start buoys are faded while its end buoys and the next leg's
            // end buoys are shown. In start mode, only the leg's end buoys are shown. All of these
            // keep their body in the final pass.
            if (!activateStartBuoysNotEnd)
            {
                int count = precomputedLegs[currentLegId].startBuoysIndexes.Length;
                int buoyId;
                for (int i = 0; i < count; ++i)
                {
                    buoyId = precomputedLegs[currentLegId].startBuoysIndexes[i];
                    buoy = buoys[buoyId];
                    buoy.ActivateBuoyAsset(false, true);
                    if (!assetsToKeep.Contains(buoyId))
                    {
                        assetsToKeep.Add(buoyId);
                    }
                }
                count = precomputedLegs[currentLegId].endBuoysIndexes.Length;
                for (int i = 0; i < count; ++i)
                {
                    buoyId = precomputedLegs[currentLegId].endBuoysIndexes[i];
                    buoy = buoys[buoyId];
                    buoy.ActivateBuoyAsset(true);
                    if (!assetsToKeep.Contains(buoyId))
                    {
                        assetsToKeep.Add(buoyId);
                    }
                }

                if (currentLegId < precomputedLegs.Length - 1)
                {
                    count = precomputedLegs[currentLegId + 1].endBuoysIndexes.Length;
                    for (int i = 0; i < count; ++i)
                    {
                        buoyId = precomputedLegs[currentLegId + 1].endBuoysIndexes[i];
                        buoy = buoys[buoyId];
                        buoy.ActivateBuoyAsset(true);
                        if (!assetsToKeep.Contains(buoyId))
                        {
                            assetsToKeep.Add(buoyId);
                        }
                    }
                }
            }
            else
            {
                int count = precomputedLegs[currentLegId].endBuoysIndexes.Length;
                int buoyId;
                for (int i = 0; i < count; ++i)
                {
                    buoyId = precomputedLegs[currentLegId].endBuoysIndexes[i];
                    buoy = buoys[buoyId];
                    buoy.ActivateBuoyAsset(true);
                    if (!assetsToKeep.Contains(buoyId))
                    {
                        assetsToKeep.Add(buoyId);
                    }
                }
            }
            // Always true in this branch, so the final pass clears everything not listed above.
            if (shouldResetAssetsToDeactivate)
            {
                DeactivateAllBuoys(allowDeactivateAsset, false, buoysListToExcludeDeactivation, assetsToKeep);
            }
        }
    }

    /// <summary>
    /// Orients the minimap radar children of one buoy for its rounding side and leg type.
    /// </summary>
    private void _UpdateBuoyMinimapRadar(
        bool isPortRounding,
        MiniMapCameraObject[] minimapComps,
        WindLegType windLegType,
        bool isComity,
        Vector3 legDirection)
    {
        int minimapCount = minimapComps.Length;

        if (minimapComps == null || minimapComps.Length == 0) return;

        for (int i = 0; i < minimapCount; ++i)
        {
            MiniMapCameraObject minimapComp = minimapComps[i];
            if (minimapComp == null)
            {
                continue;
            }
            // A committee buoy's radar is turned to face the leg: direction (1,0,0) gives yaw 90,
            // and (0,0,1) gives 0.
            if (isComity)
            {
                Vector3 rot = minimapComp.transform.eulerAngles;
                rot.y = Mathf.Atan2(legDirection.x, legDirection.z) * Mathf.Rad2Deg;
                minimapComp.transform.eulerAngles = rot;
            }
            else
            {
                // Port rounding gives RotationDir -1, and starboard gives 1.
                minimapComp.RotationDir = isPortRounding ? -1 : 1;
                Vector3 scale = minimapComp.DefaultScale;

                // Only the signs of DefaultScale x and y change, never their magnitudes. Port with
                // upwind or reaching makes both positive; port otherwise makes both negative.
                // Starboard with upwind or reaching makes x positive and y negative; starboard
                // otherwise makes x negative and y positive. The result is stored back, so the
                // signs carry into the next call.
                if (isPortRounding)
                {
                    if (windLegType == WindLegType.Upwind || windLegType == WindLegType.Reaching)
                    {
                        if (scale.x < 0)
                        {
                            scale.x = -scale.x;
                        }
                        if (scale.y < 0)
                        {
                            scale.y = -scale.y;
                        }
                    }
                    else
                    {
                        if (scale.x > 0)
                        {
                            scale.x = -scale.x;
                        }
                        if (scale.y > 0)
                        {
                            scale.y = -scale.y;
                        }
                    }
                }
                else
                {
                    if (windLegType == WindLegType.Upwind || windLegType == WindLegType.Reaching)
                    {
                        if (scale.x < 0)
                        {
                            scale.x = -scale.x;
                        }
                        if (scale.y > 0)
                        {
                            scale.y = -scale.y;
                        }
                    }
                    else
                    {
                        if (scale.x > 0)
                        {
                            scale.x = -scale.x;
                        }
                        if (scale.y < 0)
                        {
                            scale.y = -scale.y;
                        }
                    }
                }
                minimapComp.DefaultScale = scale;
            }
        }
    }
    #endregion

    #region Precomputed Positions and orientations for buoys and wind of each leg
    /// <summary>
    /// Per-leg data built by PrecomputeLegsInfo. Mark indexes are 0-based into Course.Marks, and
    /// buoy indexes are 0-based into Course.Beacons and the buoys list. The average positions are
    /// the means of each group in Unity space.
    /// </summary>
    public class LegInfo
    {
        public WindLegType type;
        /// <summary>
        /// Along-wind distance for upwind and downwind legs, straight distance for reaching legs.
        /// </summary>
        public float length;
        public Vector3 avgUnityStartPos;
        public Vector3 avgUnityEndPos;
        public int[] startMarksIndexes;
        public int[] endMarksIndexes;
        public int[] startBuoysIndexes;
        public int[] endBuoysIndexes;
        public List<Vector3> legUnityEndPositions;
        public List<Vector3> legUnityStartPositions;
        /// <summary>
        /// Sum of the lengths of all later legs.
        /// </summary>
        public float remainingDistanceToRaceEnd;
    }

    /// <summary>
    /// 0-based by course leg. Replaced on each PrecomputeLegsInfo; Reset leaves it intact.
    /// </summary>
    public LegInfo[] precomputedLegs = new LegInfo[0];

    // Precompute buoys average positions (used as leg indicators)
    private void PrecomputeLegsInfo()
    {
        // Fills one LegInfo per course leg. The loop runs i from the leg count down to 0, building
        // leg i - 1 at each positive i. The final i = 0 pass uses the finished leg 0 to compute
        // the start line's wind type. A malformed mark list makes int.Parse throw.
        precomputedLegs = new LegInfo[LevelConfig.Course.Legs.Count];

        LegInfo legInfo;
        int i, j, startBuoyId;
        string[] startBuoys, endBuoys;
        XmlVector2D avgBuoyPos;
        List<Vector3> buoysPos;
        for (i = precomputedLegs.Length; i >= 0; --i)
        {
            startBuoyId = i > 0 ? i - 1 : 0;
            if (i <= 0)
            {
                LevelConfig.Course.StartLineWindType = GetLegType(i, precomputedLegs[startBuoyId], true);
                break;
            }
            legInfo = new LegInfo();

            // Mark numbers in the comma-separated list are 1-based, and each mark's Beacon is
            // 1-based too. "1,2" gives mark indexes 0 and 1, whose beacons then index Beacons and
            // buoys.
            startBuoys = LevelConfig.Course.Legs[startBuoyId].Start.MarksCommaSeparated.Split(',');
            legInfo.startMarksIndexes = new int[startBuoys.Length];
            legInfo.startBuoysIndexes = new int[startBuoys.Length];
            avgBuoyPos = new XmlVector2D();
            avgBuoyPos.x = 0;
            avgBuoyPos.y = 0;

            buoysPos = new List<Vector3>();
            for (j = 0; j < startBuoys.Length; j++)
            {
                int legId = int.Parse(startBuoys[j]) - 1;
                legInfo.startMarksIndexes[j] = legId;

                int beaconId = LevelConfig.Course.Marks[legId].Beacon - 1;
                legInfo.startBuoysIndexes[j] = beaconId;
                avgBuoyPos.x += LevelConfig.Course.Beacons[beaconId].Position.x;
                avgBuoyPos.y += LevelConfig.Course.Beacons[beaconId].Position.y;
                buoysPos.Add(LevelConfig.Course.Beacons[beaconId].Position.ToUnityPosition(LevelConfig.Course.Size));
            }
            // Averaging happens on raw course coordinates before conversion. Beacons at (100,200)
            // and (140,200) average to (120,200), which is then converted to Unity space.
            avgBuoyPos.x /= startBuoys.Length;
            avgBuoyPos.y /= startBuoys.Length;

            legInfo.avgUnityStartPos = avgBuoyPos.ToUnityPosition(LevelConfig.Course.Size);
            legInfo.legUnityStartPositions = buoysPos;

            endBuoys = LevelConfig.Course.Legs[startBuoyId].End.MarksCommaSeparated.Split(',');

            legInfo.endMarksIndexes = new int[endBuoys.Length];
            legInfo.endBuoysIndexes = new int[endBuoys.Length];
            avgBuoyPos = new XmlVector2D();
            avgBuoyPos.x = 0;
            avgBuoyPos.y = 0;

            buoysPos = new List<Vector3>();
            for (j = 0; j < endBuoys.Length; j++)
            {
                int legId = int.Parse(endBuoys[j]) - 1;
                legInfo.endMarksIndexes[j] = legId;
                int beaconId = LevelConfig.Course.Marks[legId].Beacon - 1;
                legInfo.endBuoysIndexes[j] = beaconId;
                avgBuoyPos.x += LevelConfig.Course.Beacons[beaconId].Position.x;
                avgBuoyPos.y += LevelConfig.Course.Beacons[beaconId].Position.y;
                buoysPos.Add(LevelConfig.Course.Beacons[beaconId].Position.ToUnityPosition(LevelConfig.Course.Size));
            }
            avgBuoyPos.x /= endBuoys.Length;
            avgBuoyPos.y /= endBuoys.Length;

            legInfo.avgUnityEndPos = avgBuoyPos.ToUnityPosition(LevelConfig.Course.Size);
            legInfo.legUnityEndPositions = buoysPos;

            // Leg type
            LevelConfig.Course.Legs[startBuoyId].WindType = legInfo.type = GetLegType(i, legInfo, true);

            // Length
            switch (legInfo.type)
            {
                // The leg type above is recomputed from geometry and written back to the course
                // leg, replacing any configured value. Upwind and downwind lengths keep only the
                // forward (z) component of start-to-end: from (0,0,0) to (30,0,40) that is 40,
                // whereas a reaching leg measures 50.
                case WindLegType.Downwind:
                    legInfo.length = Mathf.Abs(Vector3.Dot(legInfo.avgUnityEndPos - legInfo.avgUnityStartPos, Vector3.forward));
                    break;
                case WindLegType.Upwind:
                    legInfo.length = Mathf.Abs(Vector3.Dot(legInfo.avgUnityEndPos - legInfo.avgUnityStartPos, Vector3.forward));
                    break;
                case WindLegType.Reaching:
                    legInfo.length = Vector3.Distance(legInfo.avgUnityStartPos, legInfo.avgUnityEndPos);
                    break;
            }
            precomputedLegs[startBuoyId] = legInfo;
        }

        // Remaining distance to race end for next legs
        if (precomputedLegs.Length > 1)
        {
            // Walks backwards, accumulating the lengths of later legs: lengths 400, 300, 200 give
            // remaining distances 500, 200, 0. With a single leg this block is skipped and its
            // remaining distance stays 0.
            precomputedLegs[precomputedLegs.Length - 1].remainingDistanceToRaceEnd = 0;
            float cumulatedDistance = 0;
            for (i = precomputedLegs.Length - 2; i >= 0; i--)
            {
                int currentLegId = i + 1;
                cumulatedDistance += precomputedLegs[currentLegId].length;
                precomputedLegs[i].remainingDistanceToRaceEnd = cumulatedDistance;
            }
        }
    }
    #endregion

    #region Debug functions
    /// <summary>
    /// Enables ShowDistancesScale; off by default.
    /// </summary>
    [SerializeField]
    private bool debugDrawPrecomputedLegs = false;

    /// <summary>
    /// Debug drawing for one user's leg, visible in the scene view. It draws the leg as a ray
    /// coloured by type, tick lines every radar step from the leg end, and the square course
    /// boundary.
    /// </summary>
    public void ShowDistancesScale(User user)
    {
        if (!debugDrawPrecomputedLegs)
        {
            return;
        }
        // User LegIndex 1 maps to leg 0. A user on LegIndex 0 gives -1, which draws every leg.
        int userLegId = user.LegIndex - 1;
        float rotation_y_windDir = OBRARENSimulationProjection.ToUnityWindDirectionDegrees(0);
        Vector3 windDir = Quaternion.Euler(0, 
            rotation_y_windDir, 
            0) * Vector3.right * 500.0f;
        Color color = Color.white;

        Vector3 interDir = Vector3.zero;

        LegInfo legInfo;

        // Tick spacing is 10 scaled by VisualScaling. A scaling of 2 gives 20, so a leg 100 long
        // gets ticks at 0, 20, 40, 60 and 80.
        float radarDistance = LevelConfigLoaded ? 
            10f * LevelConfig.Boat.General.VisualScaling : 
            10f;

        for (int i = 0; i < precomputedLegs.Length; i++)
        {
            if(userLegId != -1 && i != userLegId)
            {
                continue;
            }
            legInfo = precomputedLegs[i];
            // Wind is sampled at the leg end at the current level time. Upwind ticks run along the
            // wind, downwind ticks against it, and reaching ticks back toward the start.
            float rotation_y = OBRARENSimulationProjection.ToUnityWindDirectionDegrees(Singleton<WindManager>.Instance.Wind.Run(legInfo.avgUnityEndPos, Mathf.Max(0, Time.timeSinceLevelLoad)).Direction);
            windDir = Quaternion.Euler(0, 
                rotation_y, 
                0) * Vector3.right * 500.0f;

            switch (legInfo.type)
            {
                case WindLegType.Downwind:
                    interDir = -windDir;
                    color = Color.green;
                    break;
                case WindLegType.Upwind:
                    interDir = windDir;
                    color = Color.red;
                    break;
                case WindLegType.Reaching:
                    interDir = legInfo.avgUnityStartPos - legInfo.avgUnityEndPos;
                    color = Color.gray;
                    break;
            }
            interDir = Vector3.Normalize(interDir);

            Debug.DrawRay(legInfo.avgUnityStartPos, legInfo.avgUnityEndPos - legInfo.avgUnityStartPos, color, 1);

            Vector3 interPerpDir;
            Vector3 pos;
            interPerpDir = Vector3.Normalize(Quaternion.Euler(0, 90, 0) * interDir);
            int scaleIt = 0;
            if (LevelConfigLoaded)
            {
                float bestUserDistance = GetDistanceToLegEnd(user.BoatData.BoatObject.transform.position, userLegId);
                for (int j = 0; j < (legInfo.length / radarDistance); ++j)
                {
                    Color currentRadarColor;
                    float currentRadarDistance = j * radarDistance;
                    // Ticks farther from the end than the user's own distance to it are drawn
                    // grey.
                    if (currentRadarDistance > bestUserDistance)
                    {
                        currentRadarColor = Color.gray;
                    }
                    else
                    {
                        currentRadarColor = color;
                    }
                    pos = legInfo.avgUnityEndPos + Vector3.Normalize(interDir) * currentRadarDistance;
                    Debug.DrawLine(pos - interPerpDir * 50.0f, pos + interPerpDir * 50.0f, currentRadarColor, 0.5f);
                    scaleIt++;
                }
            }
        }
        if (LevelConfigLoaded)
        {
            // Outlines the square from (0,0) to (Size,Size) on the x–z plane.
            Debug.DrawRay(new Vector3(0, 1.0f, 0), Vector3.forward * LevelConfig.Course.Size, Color.blue, 1);
            Debug.DrawRay(new Vector3(0, 1.0f, LevelConfig.Course.Size), Vector3.right * LevelConfig.Course.Size, Color.blue, 1);
            Debug.DrawRay(new Vector3(LevelConfig.Course.Size, 1.0f, LevelConfig.Course.Size), Vector3.back * LevelConfig.Course.Size, Color.blue, 1);
            Debug.DrawRay(new Vector3(LevelConfig.Course.Size, 1.0f, 0), Vector3.left * LevelConfig.Course.Size, Color.blue, 1);
        }
    }
    #endregion
    #region Utils methods for boats, course legs and expose precomputed positions of start and end of each leg
    /// <summary>
    /// Gets the Y axis rotation sign of a buoy end position, depending if it's a port or a starboard rounding.
    /// </summary>
    /// <param name="legId">Leg identifier.</param>
    /// <param name="markId">Mark identifier.</param>
    public int GetLegEndPositionYAxisRotationSign(int legId, int markId)
    {
        // legId is 1-based, with 0 clamped to the first leg, and markId indexes that leg's start
        // marks. Returns 1 for a port-rounded mark and -1 otherwise. Returns 0 when any piece of
        // data is missing or out of range.
        if (markId < 0)
        {
            return 0;
        }
        if (LevelConfig == null) return 0;
        CourseConfig cc = LevelConfig.Course;
        if (cc == null) return 0;
        List<CourseConfig.Mark> ccm = cc.Marks;
        if (ccm == null || ccm.Count == 0) return 0;

        int legIdCorrected = legId - 1;
        if (legIdCorrected < 0) legIdCorrected = 0;
        if (precomputedLegs == null || legIdCorrected >= precomputedLegs.Length) return 0;
        LegInfo legInfo = precomputedLegs[legIdCorrected];
        if (legInfo == null || legInfo.startMarksIndexes == null || markId >= legInfo.startMarksIndexes.Length) return 0;
        int buoyId = precomputedLegs[legIdCorrected].startMarksIndexes[markId];
        if (buoyId < 0 || buoyId >= ccm.Count) return 0;
        CourseConfig.Mark mark = ccm[buoyId];
        if (mark == null) return 0;

        return "p".Equals(mark.Leave) ? 1 : -1;
    }
    /// <summary>
    /// Get starting positions.
    /// </summary>
    public List<Vector3> StartPositions
    {
        // The start line ends are leg 0's start buoy positions. Fewer than two gives null.
        get
        {
            var positions = GetLegStartPositions(0);
            if (positions != null && positions.Count > 1) return positions;
            return null;
        }
    }

    /// <summary>
    /// Built lazily on the first read where start positions exist, then kept. It is not rebuilt
    /// when the course changes.
    /// </summary>
    private Plane? startPlane = null;

    /// <summary>
    /// Gets the top plane of the start line in Unity space coordinates.
    /// </summary>
    public Plane? StartPlane
    {
        get
        {
            // The plane passes through both start line ends and a point one unit above their
            // midpoint (abCenter - Vector3.down), so it stands vertical along the line.
            if (!startPlane.HasValue)
            {
                List<Vector3> startPositions = StartPositions;
                if (startPositions != null) {
                    Vector3 abCenter = Singleton<GameplayManager>.Instance.GetLegAvgStartPos(0);
                    startPlane = new Plane(startPositions[0], startPositions[1], abCenter - Vector3.down);
                }
            }
            return startPlane;
        }
    }

    /// <summary>
    /// True when the point sees the two line ends at an angle over 90 degrees, meaning it lies
    /// inside the sphere whose diameter is the start line. With ends (0,0,0) and (10,0,0), point
    /// (5,0,1) gives -24 and is on the line, while (5,0,6) gives 11 and is not. Requires
    /// StartPositions to be non-null.
    /// </summary>
    public bool IsOnStartLine(Vector3 point)
    {
        var gameConfig = Singleton<GameplayManager>.Instance;
        var startPositions = gameConfig.StartPositions;

        var abPos1 = point - startPositions[0];
        var abPos2 = point - startPositions[1];

        var dp = Vector3.Dot(abPos1, abPos2);

        return dp < 0;
    }

    /// <summary>
    /// legId is 1-based, with 0 and below clamped to the first leg. Returns null when the leg does
    /// not exist.
    /// </summary>
    public List<Vector3> GetLegStartPositions(int legId)
    {
        int legIdCorrected = legId - 1;
        if (legIdCorrected < 0) legIdCorrected = 0;
        if (precomputedLegs == null || legIdCorrected >= precomputedLegs.Length) return null;
        return precomputedLegs[legIdCorrected].legUnityStartPositions;
    }
    /// <summary>
    /// Same numbering as GetLegStartPositions, but returns the leg's end buoy positions.
    /// </summary>
    public List<Vector3> GetLegEndPositions(int legId)
    {
        int legIdCorrected = legId - 1;
        if (legIdCorrected < 0) legIdCorrected = 0;
        if (precomputedLegs == null || legIdCorrected >= precomputedLegs.Length) return null;
        return precomputedLegs[legIdCorrected].legUnityEndPositions;
    }
    /// <summary>
    /// Gets the average position of both marks that determine the start of the race or a leg. WorldPos.
    /// </summary>
    /// <param name="legId">Leg identifier. 0 for the start.</param>
    public Vector3? GetLegAverageStartPosition(int legId)
    {
        // Same 1-based numbering. Returns null rather than a zero vector when the leg is missing.
        int legIdCorrected = legId - 1;
        if (legIdCorrected < 0) legIdCorrected = 0;
        if (precomputedLegs == null || legIdCorrected >= precomputedLegs.Length) return null;
        return precomputedLegs[legIdCorrected].avgUnityStartPos;
    }
    /// <summary>
    /// Gets the average position of both marks that determine the end of the race or a leg. WorldPos.
    /// </summary>
    /// <param name="legId">Leg identifier. 0 for the start.</param>
    public Vector3? GetLegAverageEndPosition(int legId)
    {
        int legIdCorrected = legId - 1;
        if (legIdCorrected < 0) legIdCorrected = 0;
        if (precomputedLegs == null || legIdCorrected >= precomputedLegs.Length) return null;
        return precomputedLegs[legIdCorrected].avgUnityEndPos;
    }
    /// <summary>
    /// Gets the type (wind behaviour involving the vessel) of the specified leg.
    /// </summary>
    /// <param name="legId">Leg identifier. 0 for the start.</param>
    public WindLegType GetLegType(int legId, LegInfo legInfo = null, bool shouldForceComputation = false)
    {
        // legId 0 or below means the start line, n means course leg n - 1, and anything above the
        // leg count gives None. A stored type is returned unless it is None or computation is
        // forced. Computing needs legInfo, and without it the result is None.
        int legCount = (LevelConfigLoaded && LevelConfig.Course.Legs != null) ? LevelConfig.Course.Legs.Count : 0;
        if (legCount == 0 || legId > legCount)
        {
            return WindLegType.None;
        }
        WindLegType windLeg = WindLegType.None;
        if (legId <= 0)
        {
            windLeg = LevelConfig.Course.StartLineWindType;
            if (shouldForceComputation || windLeg == WindLegType.None)
            {
                if (legInfo == null ||legInfo.legUnityStartPositions.Count < 2)
                {
                    return WindLegType.None;
                }
                float windOrientation = LevelConfig.Wind.WindDirectionMean.ToUnityWindDirectionDegrees();
                Vector3 startLinePoint1 = legInfo.legUnityStartPositions[0];
                Vector3 startLinePoint2 = legInfo.legUnityStartPositions[legInfo.legUnityStartPositions.Count -1];
                // The start line's orientation is its own direction turned 90 degrees. It is
                // stored in the course config as a side effect.
                float startLineOrientation = Mathf.Atan2(startLinePoint2.z - startLinePoint1.z, startLinePoint2.x - startLinePoint1.x) * Mathf.Rad2Deg + 90;

                LevelConfig.Course.StartLineOrientation = startLineOrientation;
                
                windLeg = _GetLegWindType(windOrientation, startLineOrientation);
            }
        }
        else
        {
            CourseConfig.Leg leg = LevelConfig.Course.Legs[legId - 1];
            if (leg == null)
            {
                return WindLegType.None;
            }
            windLeg = leg.WindType;
            if (shouldForceComputation || windLeg == WindLegType.None)
            {
                if (legInfo == null)
                {
                    return WindLegType.None;
                }
                float windOrientation = LevelConfig.Wind.WindDirectionMean.ToUnityWindDirectionDegrees();
                // Course legs use the direction from average start to average end.
                float legOrientation = Mathf.Atan2(legInfo.avgUnityEndPos.z - legInfo.avgUnityStartPos.z, legInfo.avgUnityEndPos.x - legInfo.avgUnityStartPos.x) * Mathf.Rad2Deg;

                windLeg = _GetLegWindType(windOrientation, legOrientation);
            }
        }
        
        return windLeg;
    }

    /// <summary>
    /// Classifies the angle between wind and leg orientation after folding it into 0..180: above
    /// 120 is Downwind, above 60 is Reaching, 0 to 60 is Upwind. Wind 90 with leg 80 differs by 10
    /// and is Upwind; with leg 10 it differs by 80 and is Reaching.
    /// </summary>
    WindLegType _GetLegWindType(float windUnityOrientation, float legUnityOrientation)
    {
        Utils.NormalizeAngleDegrees(ref windUnityOrientation);
        Utils.NormalizeAngleDegrees(ref legUnityOrientation);

        float angle = windUnityOrientation - legUnityOrientation;
        Utils.NormalizeAngleDegrees(ref angle);
        if (angle > 180f)
        {
            angle = 360f - angle;
        }
        if (angle > 120f)
        {
            return WindLegType.Downwind;
        }
        else if (angle > 60f)
        {
            return WindLegType.Reaching;
        }
        else if (angle >= 0f)
        {
            return WindLegType.Upwind;
        }
        return WindLegType.None;
    }
    /// <summary>
    /// Gets the length of the specified leg.
    /// </summary>
    /// <param name="legIndex">Leg identifier. 0 for the start.</param>
    public float GetLegLength(int legIndex)
    {
        // 0-based index. Returns 0 for an unknown leg.
        if (precomputedLegs != null && legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            return precomputedLegs[legIndex].length;
        }
        else
        {
            return 0f;
        }
    }
    /// <summary>
    /// Gets the pre-computed average start position for the specified leg.
    /// </summary>
    /// <param name="legIndex">Leg identifier. 0 for the start.</param>
    public Vector3 GetLegAvgStartPos(int legIndex)
    {
        // 0-based. Returns Vector3.zero when out of range, which cannot be told apart from a real
        // origin; the Nullable variant below returns null instead.
        if (precomputedLegs != null && legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            return precomputedLegs[legIndex].avgUnityStartPos;
        }
        else
        {
            return Vector3.zero;
        }
    }
    /// <summary>
    /// Gets the pre-computed average start position for the specified leg.
    /// </summary>
    /// <param name="legIndex">Leg identifier. 0 for the start.</param>
    public Vector3? GetLegAvgStartPosNullable(int legIndex)
    {
        if (precomputedLegs != null && legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            return precomputedLegs[legIndex].avgUnityStartPos;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Gets the pre-computed average end position for the specified leg.
    /// </summary>
    /// <param name="legIndex">Leg identifier. 0 for the start.</param>
    public Vector3 GetLegAvgEndPos(int legIndex)
    {
        if (precomputedLegs != null && legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            return precomputedLegs[legIndex].avgUnityEndPos;
        }
        else
        {
            return Vector3.zero;
        }
    }
    /// <summary>
    /// Gets the pre-computed average end position for the specified leg.
    /// </summary>
    /// <param name="legIndex">Leg identifier. 0 for the start.</param>
    public Vector3? GetLegAvgEndPosNullable(int legIndex)
    {
        if (precomputedLegs != null && legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            return precomputedLegs[legIndex].avgUnityEndPos;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Gets pre-computed all end position for the specified leg.
    /// </summary>
    /// <param name="legIndex">Leg identifier. 0 for the start.</param>
    public List<Vector3> GetLegAllEndPos(int legIndex)
    {
        // Returns an empty new list, not null, when the leg is missing.
        if (precomputedLegs != null && legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            return precomputedLegs[legIndex].legUnityEndPositions;
        }
        else
        {
            return new List<Vector3>();
        }
    }
    /// <summary>
    /// Builds guide points along the course from leg geometry. Leg directions come from
    /// GetLegVector in reaching mode, so they are start-to-end directions rather than wind
    /// directions.
    /// </summary>
    public List<Vector3> GetAllLegsPos()
    {
        List<Vector3> postions = new List<Vector3>();
        LegInfo leg;
        bool twoEndMarkLeg = false;
        int legCount = precomputedLegs.Length;
        if (precomputedLegs != null)
        {
            for (int i = 0; i < legCount; ++i)
            {
                leg = precomputedLegs[i];
                twoEndMarkLeg = leg.endBuoysIndexes.Length == 2;
                
                Vector3 upWindDirection = GetLegVector(i, WindLegType.Reaching);
                if (i == 0)
                {
                    // First point sits 30 units behind the first leg's start.
                    postions.Add(leg.avgUnityStartPos - upWindDirection * 30.0f);
                }
                // A leg ending at a two-buoy gate, other than the last leg, gets two points. With
                // ends (10,0,0) and (0,0,0), the average (5,0,0) and dir (10,0,0) give (3.5,0,0)
                // and (20,0,0).
                if (twoEndMarkLeg && i < legCount - 1)
                {
                    Vector3 dir = (leg.legUnityEndPositions[0] - leg.legUnityEndPositions[1]);
                    postions.Add(leg.avgUnityEndPos - dir * 0.15f);
                    postions.Add(leg.avgUnityEndPos + dir * 1.5f);
                }
                else if (i == legCount - 1)
                {
                    // The last leg ends 25 units past its average end.
                    postions.Add(leg.avgUnityEndPos + upWindDirection * 25.0f);
                }
                else
                {
                    Vector3 nextUpWindDirection = GetLegVector(i + 1, WindLegType.Reaching);
                    // Other turns get one point, 15 units past the end along this leg and 10 back
                    // along the next leg.
                    postions.Add(leg.avgUnityEndPos + upWindDirection * 15.0f - nextUpWindDirection * 10.0f);
                }
            }
        }

        return postions;
    }

    /// <summary>
    /// Builds a waypoint path through the course with a leg index for each point. It then sets
    /// tangents and records the last position of each leg. An empty course returns a track with
    /// null lists.
    /// </summary>
    public RaceTrack GetRaceTrack()
    {
        RaceTrack raceTrack = new RaceTrack();
        int legsCount = this.precomputedLegs != null ? precomputedLegs.Length : 0;
        if(legsCount == 0)
        {
            return raceTrack;
        }

        LegInfo leg;

        Vector3 buoyAvgEndPos, buoyAvgStartPos, legDir, legVectorReach, controlPoint2;
        float absoluteLegAngle, absoluteLegVectorReachAngle, differenceAngle, newAngle;
        float sign;
        for (int i = 0; i < legsCount; ++i)
        {
            leg = precomputedLegs[i];
            buoyAvgEndPos = GetLegAvgEndPos(i);
            buoyAvgStartPos = GetLegAvgStartPos(i);
            legDir = (buoyAvgEndPos - buoyAvgStartPos).normalized;
            if (i == 0)
            {
                // The path starts 30 units before the first leg's start, against its direction.
                raceTrack.Add(leg.avgUnityStartPos - legDir * 30.0f, i);
            }
            if (i == legsCount - 1)
            {
                // The final leg ends 25 units beyond its end, along its own direction.
                raceTrack.Add(leg.avgUnityEndPos + legDir * 25.0f, i);
            } else
            if(leg.endBuoysIndexes.Length == 2)
            {
                // Add buoy pos to y axis
                raceTrack.Add(buoyAvgEndPos, i);


                // For a two-buoy gate, the waypoint sits at the gate centre and a control point is
                // added beside it. differenceAngle is the signed turn from this leg's direction to
                // the next leg's.
                legVectorReach = GetLegVector(i + 1, WindLegType.Reaching);

                absoluteLegAngle = Mathf.Atan2(legDir.z, legDir.x) * Mathf.Rad2Deg;
                absoluteLegVectorReachAngle = Mathf.Atan2(legVectorReach.z, legVectorReach.x) * Mathf.Rad2Deg;
                differenceAngle = AlvaRen.Common.Utils.GetSignedDeltaAngle(absoluteLegAngle, absoluteLegVectorReachAngle);


                // The gate axis is flipped when needed so that it turns to the same side as the
                // course turn.
                legDir = (leg.legUnityEndPositions[1] - leg.legUnityEndPositions[0]);

                newAngle = Mathf.Atan2(legDir.z, legDir.x);

                // Inverse dir if not good
                if (Mathf.Sign(differenceAngle) != Mathf.Sign(AlvaRen.Common.Utils.GetSignedDeltaAngle(absoluteLegAngle, newAngle * Mathf.Rad2Deg)))
                {
                    legDir = (leg.legUnityEndPositions[0] - leg.legUnityEndPositions[1]);
                    newAngle = Mathf.Atan2(legDir.z, legDir.x);
                }
                
                // The side is picked at random, so repeated calls can return different control
                // points.
                sign = Random.value < 0.5f ? -1 : 1;
                
                newAngle = (differenceAngle / 180f * 45f * Mathf.Deg2Rad - newAngle) * sign;
                
                Vector3 x = new Vector3(Mathf.Cos(newAngle), 0, Mathf.Sin(newAngle));

                controlPoint2 = buoyAvgEndPos + (
                    legDir * 0.5f + x * 20f) * sign;

                raceTrack.Add(controlPoint2, i);
            }
            else
            {
                // Case 
                // (E1----E0)*----
                // -----(S1----S0)                
                Vector3 legEndA = precomputedLegs[i + 1].avgUnityEndPos;
                Vector3 legEndB = leg.avgUnityEndPos;
                Vector3 legStartB = leg.avgUnityStartPos;
                
                // For a single-point turn, both arms from the end point are cut to the shorter
                // arm's length. The waypoint is then placed 20 units from the end, on the side
                // away from the arms' midpoint. With end (0,0,0), next end (0,0,100) and start
                // (-50,0,0), the next arm shrinks to (0,0,50), the midpoint is (-25,0,25), and the
                // waypoint lands at about (14.1,0,-14.1).
                float distAB1 = Vector3.Distance(legEndA, legEndB);
                float distAB2 = Vector3.Distance(legStartB, legEndB);

                if(distAB1 > distAB2)
                {
                    legEndA = legEndB + (legEndA - legEndB).normalized * distAB2;
                } else
                {
                    legStartB = legEndB + (legStartB - legEndB).normalized * distAB1;
                }
                Vector3 midV = Vector3.Lerp(legEndA, legStartB, 0.5f);

                midV = legEndB + (legEndB - midV).normalized * 20f;

                raceTrack.Add(midV, i);
            }
        }

        raceTrack.worldPosPerLegEnd = new List<Vector3>();
        int tmpLegIndex = 0;
        int wayPointsCount = raceTrack.Count;

        // Endpoint tangents point along their single neighbouring segment, with length 35.
        if (wayPointsCount > 1)
        {
            raceTrack.waypoints[0] = new RaceWaypoint(
                raceTrack.waypoints[0].worldPos, 
                raceTrack.waypoints[0].legIndex, 
                (raceTrack.waypoints[1].worldPos - raceTrack.waypoints[0].worldPos).normalized * 35f);
            raceTrack.waypoints[wayPointsCount - 1] = new RaceWaypoint(
                raceTrack.waypoints[wayPointsCount - 1].worldPos,
                raceTrack.waypoints[wayPointsCount - 1].legIndex,
                (raceTrack.waypoints[wayPointsCount - 1].worldPos - raceTrack.waypoints[wayPointsCount - 2].worldPos).normalized * 35f);
            // Interior tangents run from the previous waypoint to the next one. Their length is
            // the smaller of 35 and two thirds of the distance to the next point, so a next point
            // 30 away gives 20.
            for (int i = 1; i < wayPointsCount - 1; ++i)
            {
                // When the leg index changes, the previous waypoint is recorded as the end of the
                // earlier leg.
                if (raceTrack.waypoints[i].legIndex != tmpLegIndex)
                {
                    tmpLegIndex = raceTrack.waypoints[i].legIndex;

                    raceTrack.worldPosPerLegEnd.Add(raceTrack.waypoints[i - 1].worldPos);
                }

                float dist = Vector3.Distance(raceTrack.waypoints[i].worldPos, raceTrack.waypoints[i + 1].worldPos) * 2/3f;
                raceTrack.waypoints[i] = new RaceWaypoint(
                    raceTrack.waypoints[i].worldPos,
                    raceTrack.waypoints[i].legIndex,
                    (raceTrack.waypoints[i + 1].worldPos - raceTrack.waypoints[i - 1].worldPos).normalized * (35 > dist ? dist : 35));

            }
            // The second-last waypoint ends its leg if the last waypoint belongs to another leg.
            // The last waypoint always provides the final entry.
            if(raceTrack.waypoints[wayPointsCount - 2].legIndex != raceTrack.waypoints[wayPointsCount - 1].legIndex)
            {
                raceTrack.worldPosPerLegEnd.Add(raceTrack.waypoints[wayPointsCount - 2].worldPos);
            }
        }
        if(wayPointsCount > 0)
        {
            raceTrack.worldPosPerLegEnd.Add(raceTrack.waypoints[wayPointsCount - 1].worldPos);
        }

        return raceTrack;
    }

    /// <summary>
    /// Path point with the leg it belongs to and a tangent, which is zero when not given.
    /// </summary>
    public struct RaceWaypoint
    {
        public Vector3 worldPos;
        public Vector3 tangeant;
        public int legIndex;

        public RaceWaypoint(Vector3 worldPos, int legIndex, Vector3 tangeant)
        {
            this.worldPos = worldPos;
            this.legIndex = legIndex;
            this.tangeant = tangeant;
        }
        public RaceWaypoint(Vector3 worldPos, int legIndex)
        {
            this.worldPos = worldPos;
            this.legIndex = legIndex;
            this.tangeant = Vector3.zero;
        }
    }
    /// <summary>
    /// A struct holding list references. Copies share the same lists once they exist, but Add on a
    /// copy whose list is still null creates a list only in that copy.
    /// </summary>
    public struct RaceTrack
    {
        public List<RaceWaypoint> waypoints;
        public List<Vector3> worldPosPerLegEnd;
        /// <summary>
        /// 0 while no waypoint has been added.
        /// </summary>
        public int Count
        {
            get
            {
                return waypoints == null ? 0 : waypoints.Count;
            }
        }
        public void Add(RaceWaypoint waypoint)
        {
            if(waypoints == null)
            {
                waypoints = new List<RaceWaypoint>();
            }
            waypoints.Add(waypoint);
        }
        public void Add(Vector3 worldPos, int legIndex, Vector3 tangeant)
        {
            Add(new RaceWaypoint(worldPos, legIndex, tangeant));
        }
        public void Add(Vector3 worldPos, int legIndex)
        {
            Add(new RaceWaypoint(worldPos, legIndex));
        }
    }
    /// <summary>
    /// Gets the list of buoys of the specified leg.
    /// </summary>
    /// <returns>The buoys.</returns>
    /// <param name="legIndex">Race leg index.</param>
    /// <param name="endBuoys">If set to <c>true</c>, return buoyss associated to leg end instead of leg start buoys.</param>
    public List<Buoy> GetBuoysOfLeg(int legIndex, bool endBuoys = true)
    {
        // 0-based leg index. Returns end buoys by default, or start buoys, looked up through the
        // beacon indexes stored in the leg. Returns an empty list for unknown legs.
        List<Buoy> buoysToReturn = new List<Buoy>();

        if ( precomputedLegs != null &&
            legIndex >= 0 &&
            legIndex < precomputedLegs.Length)
        {
            int[] buoysIdX = endBuoys ? precomputedLegs[legIndex].endBuoysIndexes : precomputedLegs[legIndex].startBuoysIndexes;
            if (buoysIdX != null && buoysIdX.Length > 0)
            {
                foreach (int buoyIndex in buoysIdX)
                {
                    buoysToReturn.Add(buoys[buoyIndex]);
                }
            }
        }
        return buoysToReturn;
    }
    /// <summary>
    /// Gets the distance from user to the end of the specified leg (horizontally only, useful for wind leg).
    /// </summary>
    /// <param name="pos">Position.</param>
    /// <param name="legIndex">Race leg index.</param>
    public float GetDistanceToLegEnd(Vector3 pos, int legIndex)
    {
        // legIndex is 0-based, and the +1 below converts it to GetLegType's numbering. A negative
        // index returns the straight distance to the first leg's start. A reaching leg gives the
        // straight distance to the leg end. Otherwise the distance is measured along the wind
        // direction sampled at the leg end. With wind direction (1,0,0), end (0,0,100) and
        // position (30,0,0), the result is 30. Without wind data it returns 0.
        float retVal = 0;

        if (precomputedLegs == null || precomputedLegs.Length == 0)  return retVal;

        Vector3 endPos = GetLegAvgEndPos(legIndex);
        
        if (legIndex < 0)
        {
            retVal = Vector3.Distance(pos, precomputedLegs[0].avgUnityStartPos) / 1f;
        }
        else if (GetLegType(legIndex + 1) == WindLegType.Reaching)
        {
            retVal = Vector3.Distance(pos, endPos) / 1f;
        }
        else if(Singleton<WindManager>.Instance && Singleton<WindManager>.Instance.Wind != null)
        {
            Vector3 dir = -Vector3.forward;
            WindData windData = Singleton<WindManager>.Instance.Wind.Run(endPos, Mathf.Max(0, Time.timeSinceLevelLoad));
            float rotation_y = windData.Direction.ToUnityWindDirectionDegrees();
            dir = Quaternion.Euler(0, rotation_y, 0) * Vector3.right;
            retVal = Mathf.Abs(Vector3.Dot(endPos - pos, dir)) / 1f;
        }
        return retVal;
    }
    // Note : Can use precomputed positions
    /// <summary>
    /// Gets the direction of the specified leg (normalized vector).
    /// </summary>
    /// <returns>The leg vector.</returns>
    /// <param name="legIndex">Race leg index.</param>
    /// <param name="forcedWindLegType">Forced wind leg type.</param>
    public Vector3 GetLegVector(int legIndex, WindLegType forcedWindLegType = WindLegType.None)
    {
        // Reaching gives the normalized average start-to-end direction, or zero when the start is
        // exactly the origin. Downwind gives the wind direction sampled at the leg end, upwind
        // gives its opposite, and None gives zero. Without wind data the wind direction defaults
        // to -Vector3.forward.
        Vector3 retVal = Vector3.zero;
        if (precomputedLegs == null || precomputedLegs.Length == 0)
        {
            return retVal;
        }
        Vector3 dir = -Vector3.forward;
        Vector3 endPos = GetLegAvgEndPos(legIndex);
        Vector3 startPos = GetLegAvgStartPos(legIndex);
        if (Singleton<WindManager>.Instance && Singleton<WindManager>.Instance.Wind != null)
        {
            WindData windData = Singleton<WindManager>.Instance.Wind.Run(endPos, Mathf.Max(0, Time.timeSinceLevelLoad));
            float rotation_y = windData.Direction.ToUnityWindDirectionDegrees();
            dir = Quaternion.Euler(0, rotation_y, 0) * Vector3.right;
        }
        switch (forcedWindLegType == WindLegType.None ? GetLegType(legIndex) : forcedWindLegType)
        {
            case WindLegType.Reaching:
                if (startPos != Vector3.zero)
                {
                    retVal = Vector3.Normalize(endPos - startPos);
                }
                break;

            // Inverse dir if downwind or upwind (because it doesn't really matter if we've to go + or - x dir)
            case WindLegType.Downwind:
                retVal = Vector3.Normalize(dir);
                break;
            case WindLegType.Upwind:
                retVal = Vector3.Normalize(-dir);
                break;
        }
        return retVal;
    }
    /// <summary>
    /// Gets the number of legs of the race.
    /// </summary>
    /// <returns>The leg count.</returns>
    public int GetLegCount()
    {
        // Count of precomputed legs, which stays at the last course's count after Reset.
        if (precomputedLegs != null)
        {
            return precomputedLegs.Length;
        }
        return 0;
    }
    /// <summary>
    /// Gets the remaining distance to race end.
    /// </summary>
    public float GetRemainingDistanceToRaceEnd(int legIndex)
    {
        // legIndex is 0-based. A negative index returns the whole course, which is leg 0's length
        // plus its remaining distance. Lengths 400, 300, 200 give 900 for -1, 500 for 0, and 0 for
        // index 2 or beyond.
        float result = 0;
        if (precomputedLegs.Length > 0)
        {
            if (legIndex < 0)
            {
                result = precomputedLegs[0].length + precomputedLegs[0].remainingDistanceToRaceEnd;
            }
            else if (legIndex < precomputedLegs.Length)
            {
                result = precomputedLegs[legIndex].remainingDistanceToRaceEnd;
            }
        }
        return result;
    }


    /// <summary>
    /// Draws each leg between its average start and end in the scene view, coloured by type: cyan
    /// for upwind, yellow for downwind, magenta for reaching, and white otherwise.
    /// </summary>
    void DebugDrawPrecomputedLegs()
    {
        Vector3 startPos, endPos;
        Color color;
        for (int i = 0; i < precomputedLegs.Length; i++)
        {
            startPos = GetLegAvgStartPos(i);
            endPos = GetLegAvgEndPos(i);

            color = Color.white;

            if (GetLegType(i) == WindLegType.Upwind)
                color = Color.cyan;
            else if (GetLegType(i) == WindLegType.Downwind)
                color = Color.yellow;
            else if (GetLegType(i) == WindLegType.Reaching)
                color = Color.magenta;


            Debug.DrawLine(startPos, endPos, color);
        }
    }
    #endregion

    #region Challenge/rewards
    /// <summary>
    /// Looks up the player's challenge whose id matches the config room's ChallengeID. Returns null
    /// when there is no player, no config or room, or no match.
    /// </summary>
    public Challenge? GetCurrentChallenge()
    {
        PlayerManager player = PlayerManager.Instance;
        if (player == null) return null;
        if (LevelConfig == null || LevelConfig.Room == null) return null;

        int challengeId = LevelConfig.Room.ChallengeID;

        var challenges = player.Challenges;
        int count = challenges == null ? 0 : challenges.Count;
        Challenge challenge;
        for (int i = 0; i < count; ++i)
        {
            challenge = challenges[i];
            if (challenge._id == challengeId)
            {
                return challenge;
            }
        }

        return null;
    }
    #endregion
}
