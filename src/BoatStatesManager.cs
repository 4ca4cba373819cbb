/*
 * Runs the client-side boat simulation for every user and reconciles it with server state updates.
 * A server update passed to OnBoatStateUpdate waits for the next Update. That Update re-bases the
 * room clock on the server time plus an estimated lead, inserts each boat's server state into its
 * predicted-state buffer, and replays the local user's recorded inputs up to now. Frames without
 * an update step the simulation forward once. Either way, each user's last network state then
 * becomes the displayed state and moves the boat transform, snapped or smoothed, while boat
 * modifications, rank boosts and server rule data feed every step.
 */
using Services.GameSparks;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;

public class BoatStatesManager : Singleton<BoatStatesManager>
{        
    /// <summary>
    /// Race state from which SetBoatModification accepts a modification for any positive actor ID;
    /// before it, only the local user's own ID or a forced call gets through.
    /// </summary>
    public const RaceStateIDs MinStateForBoatMods = RaceStateIDs.Warning;
    /// <summary>
    /// Raised by SendLocalPlayerInput only when serializing the new action reports a change, not on
    /// every input.
    /// </summary>
    public System.Action OnLocalUserActionUpdated;
    private Simulation simulation;

    /// <summary>
    /// Multiplied by Time.deltaTime to give the per-frame interpolation fraction on the smoothed
    /// path; larger values converge faster, and Unity clamps the fraction to 1.
    /// </summary>
    [SerializeField] private float rotationSlerpDampingFactor = 5.0f;
    [SerializeField] private float positionLerpDampingFactor = 2.5f;

    /// <summary>
    /// The local user's current input in serializable form; Update simulates forward with its
    /// Current value and SendLocalPlayerInput sends it to the server.
    /// </summary>
    private SerializableBoatAction m_localUserSerializedAction;
    /// <summary>
    /// Recent local actions, sized by MaxPredictedStatesSize; the replay after a server update
    /// looks actions up by time here, and only forward steps add to it.
    /// </summary>
    private TimeBufferCollection<BoatAction> localUserActions;

    public Simulation Simulation { get { return simulation; } }
    
    /// <summary>
    /// Working state per user ID that the simulation advances; entries are created on first use in
    /// _UpdatePlayersLocally and are not removed here.
    /// </summary>
    private Dictionary<int, BoatState> activeBoatStates = new Dictionary<int, BoatState>();

    /// <summary>
    /// Holds at most one pending server update; if several arrive between two Updates, only the
    /// last one set is reconciled.
    /// </summary>
    private BoatStateUpdateCollection currentUpdateCollection;
    private bool isKicked;
    /// <summary>
    /// Chooses between interpolating the boat transform toward the new state and snapping it there.
    /// </summary>
    [SerializeField]
    private bool smoothCorrection;

    public void DumpLocalPlayerStates()
    {
        Debug.Log(Singleton<UsersManager>.Instance.LocalUser.BoatData.PredictedStates.ToString());
    }

    public Dictionary<int, BoatState> ActiveBoatStates
    {
        get
        {
            return this.activeBoatStates;
        }        
    }

    /// <summary>
    /// Capacity of the local action buffer, which bounds how many past steps can be replayed after
    /// a server update.
    /// </summary>
    public const int MaxPredictedStatesSize = 20;
    private const int maxExpectedNumberOfPlayers = 64;
    public long RoomTimeMs
    {
        get
        {
            return roomTimeMs;
        }
    }

    public float RoomTimeSeconds
    {
        get
        {
            // Example: 12345 ms gives 12.345 s.
            return (roomTimeMs / 1000.0f);
        }
    }


    public long FullStateUpdateMessagesReceived
    {
        get
        {
            return fullStateMessagesReceived;
        }
    }

    public int ServerBoatStateUpdatesExpectedIntervalMs
    {
        get;
        private set;        
    }

    public long PositionAndRuleUserStateForAllPlayersStateUpdateMessagesReceived
    {
        get
        {
            return positionAndRuleUserStateForAllPlayersMessagesReceived;
        }
    }

    public SerializableBoatAction LocalBoatAction
    {
        get { return m_localUserSerializedAction; }
    }

    //-------PRIVATE

    private long roomTimeMs;
    private long fullStateMessagesReceived;
    private long positionAndRuleUserStateForAllPlayersMessagesReceived;    
    /// <summary>
    /// Estimated lead of the client clock over the server timestamp; server states are stamped at
    /// its negation, and replay runs from there up to zero.
    /// </summary>
    private long clientAheadTimeMs;
    private long clientFramesElapsed;

    private ResponseServerSettings serverSettings;

    private BoatModifications boatModifications;
    /// <summary>
    /// Boost fraction per actor ID as last set by SetBoost; GetBoost applies it only from the
    /// rule's minimum leg on.
    /// </summary>
    private Dictionary<int, float> StatesBoost = new Dictionary<int, float>();

    /// <summary>
    /// Snaps the boat to the position and to a pure yaw heading; a missing boat is ignored.
    /// </summary>
    public void UpdateGameObjectFromHardCorrectPositionAndRotation(Boat targetGameObject, Vector3 unityPosition, float yEuler)
    {
        if (targetGameObject == null)
        {
            return;
        }

        targetGameObject.transform.position = unityPosition;

        Quaternion heading = Quaternion.Euler(0, yEuler, 0);
        targetGameObject.transform.rotation = heading;
    }

    public void UpdateGameObjectFromDesiredPositionAndRotation(Boat targetGameObject, Vector3 unityDesiredPosition, float yEuler)
    {
        if (targetGameObject)
        {
            // Moves a fixed fraction of the remaining distance each frame, so the boat approaches
            // the target exponentially; at 60 fps with the default 2.5 the fraction is about
            // 0.0167 × 2.5 ≈ 0.042, roughly 4% per frame.
            targetGameObject.transform.position = Vector3.Lerp(targetGameObject.transform.position, unityDesiredPosition, Time.deltaTime * this.positionLerpDampingFactor);

            Quaternion heading = Quaternion.Euler(0, yEuler, 0);
            targetGameObject.transform.rotation = Quaternion.Slerp(targetGameObject.transform.rotation, heading, Time.deltaTime * this.rotationSlerpDampingFactor);
        }
    }

    /// <summary>
    /// Only stores the update; HandleBoatStateUpdateCollection consumes it on the next Update. Null
    /// is ignored and leaves any pending update in place.
    /// </summary>
    public void OnBoatStateUpdate(BoatStateUpdateCollection updateCollection)
    {
        if (updateCollection == null)
        {
            return;
        }

        currentUpdateCollection = updateCollection;
    }

    /// <summary>
    /// Resets the time base and buffers; the Simulation itself is built later, once the level
    /// config and wind exist.
    /// </summary>
    protected override void OnAwake()
    {
        this.isKicked = false;

        this.m_localUserSerializedAction = new SerializableBoatAction();

        this.localUserActions = new TimeBufferCollection<BoatAction>(MaxPredictedStatesSize);

        this.currentUpdateCollection = null;
        this.roomTimeMs = 0;
        this.boatModifications = new BoatModifications();
    }

    private void Start()
    {
        // Without a GameManager the component disables itself, so Update never runs.
        if (Singleton<GameManager>.Instance == null)
        {
            enabled = false;
            return;
        }

        //Cache settings response
        serverSettings = Singleton<GameManager>.Instance.ServerSettingsResponse;

        //Hook up
        if (Singleton<GameplayManager>.Instance != null)
        {
            // Paired with the unsubscription in OnDestroy.
            Singleton<GameplayManager>.Instance.OnRaceStateChanged += OnRaceStateChanged;
        }

        //Force for soon comers
        OnRaceStateChanged();

        // In spectator mode, when the race is already past Warning, the mods reload runs again
        // after five seconds through Unity's name-based Invoke, which relies on the method keeping
        // the name OnRaceStateChanged.
        if (NetworkManager.IsSpectatorMode && Singleton<GameplayManager>.Instance.RaceState > RaceStateIDs.Warning)
            Invoke("OnRaceStateChanged", 5f);
    }

    public enum KeyPressed
    {
        None,
        Right,
        Left
    }

    private void Update()
    {
        //3 - Update the room time adding the elapsed milliseconds since the last frame.
        long elapsedMs = (long)(Time.deltaTime * 1000.0);
        // The clock advances before the configuration check, so room time keeps running before the
        // simulation exists; the cast truncates, e.g. a 0.0166 s frame adds 16 ms.
        roomTimeMs += elapsedMs;

        if (!ValidateIfLocalSimulationIsConfigured())
        {
            return;
        }

        // Each frame takes one of two paths: reconcile and replay when a server update is pending,
        // or one forward step with the current action, which is also recorded into the local
        // action buffer.
        if (!HandleBoatStateUpdateCollection())
        {
            //We don't have a state update to reconcile, so just simulate forward here.
            _UpdatePlayersLocally(roomTimeMs, elapsedMs, this.m_localUserSerializedAction.Current, false);
        }

        //4a - Smooth the movement of all players towards their last provided server state
        //Aply player states to model
        Singleton<UsersManager>.Instance.Users.ForEach(UpdateDisplayedState);

        // Counts only frames that reach the simulation.
        clientFramesElapsed++;
    }

    /// <summary>
    /// Returns false when nothing is pending. Otherwise it re-bases the clock, inserts server
    /// states at time -clientAheadTimeMs, then replays from there to 0 in frame-sized steps; the
    /// game time starts at the server's RoomTimeMs, so it ends at the re-based roomTimeMs. The
    /// pending update is cleared only at the end.
    /// </summary>
    private bool HandleBoatStateUpdateCollection()
    {
        //Check for server update
        if (currentUpdateCollection == null)
        {
            return false;
        }

        // Must run before insertion, because DeserializeAndInsertServerStateUpdate stamps server
        // states with the clientAheadTimeMs computed here.
        SynchronizeClientRoomTime();

        DeserializeAndInsertServerStateUpdate(currentUpdateCollection);

        //4 - Perform the resimulation using historical inputs and the inserted state
        long endStateTimestampMs = 0;
        long startStateTimestampMs = -clientAheadTimeMs;

        long resimulationGameTimeMs = currentUpdateCollection.RoomTimeMs;

        while (startStateTimestampMs < endStateTimestampMs)
        {
            //Add time //
            long stepElapsedTimeMs = (long)(Time.deltaTime * 1000.0);

            // The last step is clipped so the replay lands exactly on 0, and a zero frame time
            // makes the whole lead one step. Example with a 40 ms lead and 16 ms frames: -40 → -24
            // → -8, then 8 would pass 0, so the step becomes 8 and the loop ends after steps of
            // 16, 16 and 8.
            if (stepElapsedTimeMs <= 0 || ((startStateTimestampMs + stepElapsedTimeMs) > 0))
            {
                stepElapsedTimeMs = (-startStateTimestampMs);
            }

            startStateTimestampMs = startStateTimestampMs + stepElapsedTimeMs;
            resimulationGameTimeMs = resimulationGameTimeMs + stepElapsedTimeMs;

            //update local user using historical inputs
            int inputIndex = localUserActions.GetNearestNodeByTimeMs(startStateTimestampMs);

            if (inputIndex != -1)
            {
                // Passing true for isResimulation keeps replayed actions out of the action buffer.
                _UpdatePlayersLocally(resimulationGameTimeMs, stepElapsedTimeMs, this.localUserActions.GetByIndex(inputIndex), true, startStateTimestampMs);
            }        
        }

        // Clearing here means each server update is reconciled once.
        currentUpdateCollection = null;
        return true;
    }

    private void SynchronizeClientRoomTime()
    {
        // In networked game mode the lead is half the round trip, otherwise one frame. Example: a
        // 120 ms round trip gives 60, so a server RoomTimeMs of 10000 sets roomTimeMs to 10060.
        if (Singleton<NetworkManager>.Instance.GameMode == NetworkManager.Mode.Game)
        {
            clientAheadTimeMs = (Singleton<NetworkManager>.Instance.RoundTripTimeMs) / 2;   
        }
        else
        {
            clientAheadTimeMs = (long)(Time.deltaTime * 1000.0f);
        }
        // Discards whatever drift roomTimeMs built up locally since the last update.
        roomTimeMs = currentUpdateCollection.RoomTimeMs + clientAheadTimeMs;
    }

    public void SendLocalPlayerInput(BoatAction boatAction)
    {
        m_localUserSerializedAction.Set(boatAction);

        bool hadChanges = false;
        // The dictionary goes to the server on every call, changed or not; only the event depends
        // on hadChanges.
        Dictionary<byte, object> serializedAction = m_localUserSerializedAction.ToDictionary(out hadChanges);

        if(hadChanges && this.OnLocalUserActionUpdated != null)
        {
            this.OnLocalUserActionUpdated();
        }

        if (Singleton<NetworkManager>.Instance != null)
            Singleton<NetworkManager>.Instance.UpdateBoatStateOnServer(serializedAction);
    }

    /// <summary>
    /// Reads the gennaker flag from the local displayed state, returning false if any object along
    /// the chain is missing.
    /// </summary>
    public bool GetLocalUserIsInGennaker()
    {
        if (Singleton<UsersManager>.Instance != null &&
            Singleton<UsersManager>.Instance.LocalUser != null &&
            Singleton<UsersManager>.Instance.LocalUser.BoatData != null &&
            Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState != null)
        {
            return Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker;
        }

        return false;
    }

    /// <summary>
    /// Returns false outside the gameplay scene or until the level config and wind exist; builds
    /// the Simulation on the first call where both are present and reports success on that same
    /// call.
    /// </summary>
    private bool ValidateIfLocalSimulationIsConfigured()
    {
        if(!Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
        {
            return false;
        }

        //Validate loaded level
        if (simulation == null)
        {
            if (!Singleton<GameplayManager>.Instance.LevelConfigLoaded)
            {
                return false;
            }

            //Validate wind
            if (Singleton<WindManager>.Instance.Wind == null)
            {
                return false;
            }

            GameConfig levelConfig = Singleton<GameplayManager>.Instance.LevelConfig;
            // SetWindData and SetBoatConfig later replace this instance when they change the
            // config.
            simulation = new Simulation(Singleton<WindManager>.Instance.Wind, levelConfig);

            return true;
        }

        return true;
    }

    /// <summary>
    /// Records a modification for an actor and refreshes its boat's decorations. shouldChange holds
    /// when forced, or for a positive actor ID that is the local user or once the race has reached
    /// MinStateForBoatMods; actor 0 passes only when forced. Storing also needs the level's boat
    /// config.
    /// </summary>
    public void SetBoatModification(BoatModification boatModification, int actorID = 0, bool shouldForce = false)
    {
        var um = Singleton<UsersManager>.Instance;
        var localUser = um != null ? um.LocalUser : null;
        var gameplayManager = Singleton<GameplayManager>.Instance;
        var shouldChange =
            shouldForce || (actorID > 0 && 
            (
                (localUser != null && localUser.Id == actorID) || 
                (gameplayManager != null && gameplayManager.RaceState >= BoatStatesManager.MinStateForBoatMods)
            ));

        if (shouldChange && gameplayManager != null)
        {
            GameConfig levelConfig;
            if ((levelConfig = gameplayManager.LevelConfig) != null)
            {
                BoatConfig boatConfig;
                if ((boatConfig = levelConfig.Boat) != null)
                {
                    boatModifications.Add(actorID, boatModification, boatConfig);
                }
            }
        }

        // Decorations are refreshed even when shouldChange is false; then colors and the icon logo
        // are cleared rather than kept.
        var user = Singleton<UsersManager>.Instance.GetUserById(actorID, false);
        if (user != null && Singleton<BoatsDecorationsManager>.Instance != null)
        {
            if (user.BoatData != null && user.BoatData.BoatObject != null)
            {
                var colorDeco = shouldChange ? Singleton<BoatsDecorationsManager>.Instance.GetColorDecoration(boatModification.SelectedColor) : null;
                var logoDeco = shouldChange ? Singleton<BoatsDecorationsManager>.Instance.GetLogosDecoration(boatModification.SelectedLogo) : null;
                
                var bd = user.BoatData.BoatObject.GetComponent<BoatDecoration>();
                if (bd != null)
                {
                    //colors
                    if (colorDeco != null)
                    {
                        bd.SetColors(colorDeco.Color1, colorDeco.Color2);
                    }
                    else
                    {
                        bd.SetColors(null, null);
                    }

                    //logos
                    bd.SetIconLogo(logoDeco != null && !string.IsNullOrEmpty(logoDeco.LogoURL) ? logoDeco.LogoURL : null, false);
                    // The flag is set only for users with a country; the sponsor logo comes from
                    // the current challenge and is null when there is none.
                    if (!string.IsNullOrEmpty(user.Country))
                        bd.SetFlagLogo(CountryHelper.GetBoatFlagUrl(user.Country), false);

                    var challenge = gameplayManager != null ? gameplayManager.GetCurrentChallenge() : null;
                    bd.SetSponsorLogo(challenge?.boat.sponsor, false);

                }
            }
        }
    }

    /// <summary>
    /// Returns what boatModifications yields for the actor through TryGetValue;
    /// _UpdatePlayersLocally copies the result before adjusting it.
    /// </summary>
    public BoatModification GetBoatModification(int actorID)
    {
        var defaultBoatModification = new BoatModification(0, 0, 0, null, null, null, 1f, 1f, 1f, 1f, false);
        boatModifications.TryGetValue(actorID, out defaultBoatModification);
        return defaultBoatModification;
    }

    public float GetBoost(User user)
    {
        // A user gets a boost only once their leg index reaches the rule's MinLegForBoost and
        // SetBoost has run for them; otherwise the result is 0.
        if (user.LegIndex >= Singleton<GameplayManager>.Instance.LevelConfig.Rule.MinLegForBoost && StatesBoost.ContainsKey(user.Id))
        {
            return StatesBoost[user.Id];
        }
        return 0;
    }

    public void SetBoost(int actorID, int actorRank)
    {
        if (Singleton<GameplayManager>.Instance == null || !Singleton<GameplayManager>.Instance.LevelConfigLoaded)
        {
            return;
        }

        // Boost grows with rank and the leader gets 0: rank 3 with a BoostPercentage of 5 gives (3
        // - 1) × 5 / 100 = 0.1. An existing entry is overwritten.
        float boost = (actorRank - 1) * Singleton<GameplayManager>.Instance.LevelConfig.Rule.BoostPercentage / 100f;
        if (StatesBoost.ContainsKey(actorID))
        {
            StatesBoost[actorID] = boost;
        }
        else
        {
            StatesBoost.Add(actorID, boost);
        }
    }

    /// <summary>
    /// Changes the level's wind means, reconfigures the wind manager and rebuilds the Simulation so
    /// later steps use the new wind.
    /// </summary>
    public void SetWindData(int newDirection, int newSpeed)
    {
        Singleton<GameplayManager>.Instance.LevelConfig.Wind.WindDirectionMean = newDirection;
        Singleton<GameplayManager>.Instance.LevelConfig.Wind.WindSpeedMean = newSpeed;
        Singleton<WindManager>.Instance.ConfigureWind(Singleton<GameplayManager>.Instance.LevelConfig.Wind);
        simulation = new Simulation(Singleton<WindManager>.Instance.Wind, Singleton<GameplayManager>.Instance.LevelConfig);
    }

    /// <summary>
    /// Replaces the level's boat config and rebuilds the Simulation; states in activeBoatStates are
    /// kept.
    /// </summary>
    public void SetBoatConfig(BoatConfig newBoatConfig)
    {
        Singleton<GameplayManager>.Instance.LevelConfig.Boat = newBoatConfig;
        simulation = new Simulation(Singleton<WindManager>.Instance.Wind, Singleton<GameplayManager>.Instance.LevelConfig);
    }

    /// <summary>
    /// Succeeds only when the user, its BoatData and that BoatData's Setup are all present; when
    /// Setup is missing, boatData is left set while boatConfig stays null.
    /// </summary>
    private bool ValidateUserForEngineUpdate(User user, out BoatData boatData, out BoatConfig boatConfig)
    {
        boatConfig = null;
        boatData = null;
        if (user == null)
        {
            return false;
        }

        boatData = user.BoatData;
        if (boatData == null)
        {
            return false;
        }
        boatConfig = boatData.Setup;
        if (boatConfig == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// One simulation step for all users. Each working state is refreshed from the user's
    /// LastNetworkState, the local user gets the given action, and modifications and boost are
    /// attached. Simulation.Run then advances every state by timeStepMs at gameTimeMs, and each
    /// result is stamped and appended to its user's PredictedStates.
    /// </summary>
    private void _UpdatePlayersLocally(long gameTimeMs, long timeStepMs, BoatAction localUserAction, bool isResimulation, long stateTimestampMs = 0)
    {
        foreach (User user in Singleton<UsersManager>.Instance.Users)
        {
            //Lazily create State object on-the-fly
            BoatState boatState;
            if (!this.activeBoatStates.TryGetValue(user.Id, out boatState))
            {
                boatState = new BoatState();
                this.activeBoatStates[user.Id] = boatState;
                // Mods for remote users are fetched only when their state entry is first created.
                if (!user.IsLocal && Singleton<NetworkManager>.Instance != null){
                    //Load Boat Mods for non-local users
                    var mod = Singleton<NetworkManager>.Instance.LoadPlayerBoatMods(user.Id);
                    mod.Run(Singleton<GameplayManager>.Instance.LevelConfig.Boat);                    
                    SetBoatModification(mod, user.Id);
                }
                
            }

            //copy last states
            user.BoatData.LastNetworkState.CopyTo(boatState);

            //Update user action with local action if it is the local user
            if (user.IsLocal)
            {
                boatState.Action.CopyFrom(localUserAction);

                if (!isResimulation)
                {
                    localUserActions.AddLast(localUserAction, timeStepMs, saveClone: true);
                }
                
            }

            // In a running tutorial, user ID 1 follows the tutorial's turn-left order: its action
            // is forced to a left turn while the order is set, and reset to an empty action once
            // the order clears while the boat is still turning.
            if(TutorialManager.Instance != null && TutorialManager.Instance.IsRunning && user.Id == 1)
            {   
                //check if it's the ai boat playing the tutorial
                if (TutorialManager.Instance.IA_turnLeftOrder)
                {
                    //start turning left
                    boatState.Action.CopyFrom(new BoatAction() { XAxis = XAxis.Left });
                } else if (!TutorialManager.Instance.IA_turnLeftOrder && boatState.Action.XAxis != XAxis.None)
                {
                    //kill that turning
                    boatState.Action.CopyFrom(new BoatAction());
                }
                
            }

            //get updated boat modifications
            var boatModification = GetBoatModification(user.Id).Copy();
            
            // Before Racing, the local user's speed, rotation and sail-switch ratios are reset to
            // 1 on the copy, so stored modifications affect the local boat only once racing
            // starts; the stored entry is untouched because Copy was taken first.
            if (user.IsLocal && Singleton<GameplayManager>.Instance.RaceState < RaceStateIDs.Racing)
            {
                boatModification.DownwindSpeedRatio = 1.0f;
                boatModification.UpwindSpeedRatio = 1.0f;
                boatModification.RotationSpeedRatio = 1.0f;
                boatModification.SailSwitchTimeRatio = 1.0f;
            }
            
            if(boatState != null)
                boatState.BoatModification = boatModification;
            boatState.LegIndex = user.LegIndex;
            boatState.Advance.Boost = GetBoost(user); ;
        }


        //2 - Update all player states using the simulation
        simulation.Run(activeBoatStates, gameTimeMs, timeStepMs);

        //Post run
        RuleConfig setup = Singleton<GameplayManager>.Instance.LevelConfig.Rule;
        // With penalty speed mode on, each state's penalty activity follows the user's HasPenalty;
        // otherwise its remaining penalty time is zeroed.
        bool isPenaltyOn = setup.PenaltySpeedModeOn;
        foreach (User user in Singleton<UsersManager>.Instance.Users)
        {
            var boatState = this.activeBoatStates[user.Id];
            // This is 0 on the forward path and the current replay time during replay, matching
            // the -clientAheadTimeMs origin given to server states.
            boatState.TimeStampMs = stateTimestampMs;
            //get penalty state
            if (isPenaltyOn)
            {
                boatState.Penalty.IsActive = user.HasPenalty;
            }
            else
            {
                boatState.Penalty.RemainingTimeS = 0;
            }

            // Marks the state as predicted, unlike inserted server states, which set IsServer
            // true.
            boatState.IsServer = false;

            user.BoatData.PredictedStates.AddLast(nodeValue: boatState, timeMs: timeStepMs, saveClone: !isResimulation);
        }
    }

    public void OnRaceStateChanged()
    {
        // Stored boat mods are reloaded for every known boat while the race state is at or below
        // Finished.
        if (Singleton<GameplayManager>.Instance.RaceState <= RaceStateIDs.Finished)
        {
            // SetBoatModification still applies its own rule here, so before Warning only the
            // local user's mods are stored.
            foreach (var item in this.activeBoatStates)
            {
                var boatMods = Singleton<NetworkManager>.Instance.LoadPlayerBoatMods(item.Key);
                SetBoatModification(boatMods, item.Key);
            }
        }
        
    } 

    /// <summary>
    /// Shows a user's last network state: plays a penalty sound for remote boats whose penalty just
    /// became active, copies the state into DisplayedState stamped with roomTimeMs, and moves the
    /// boat object there in Unity coordinates.
    /// </summary>
    private void UpdateDisplayedState(User user)
    {
        //Display last state
        BoatData boatData = user.BoatData;

        var lastState = boatData.LastNetworkState;

        //Check for penalty - actually do not play sound for local player
        if (lastState.Penalty.IsActive && !boatData.DisplayedState.Penalty.IsActive && !user.IsLocal && SoundsManager.Instance != null && boatData != null && boatData.BoatObject != null)
        {
            // The sound plays only on the frame the penalty switches on, because DisplayedState
            // still holds the previous value until the copy below.
            SoundsManager.Instance.PlaySound(SoundAction.PenaltyOthers, boatData.BoatObject.BoatTransform, true, 1.0f);
        }

        lastState.CopyTo(boatData.DisplayedState);
        boatData.DisplayedState.LastUpdate = roomTimeMs;


        Vector3 unityPosition = OBRARENSimulationProjection.ToUnityPosition(boatData.DisplayedState.Advance.Position);
        float unityRotation = OBRARENSimulationProjection.ToUnityBoatHeadingDegrees(boatData.DisplayedState.Rotation.HeadingDegrees);
        if (this.smoothCorrection)
        {
            UpdateGameObjectFromDesiredPositionAndRotation(boatData.BoatObject, unityPosition, unityRotation);
        }
        else {
            UpdateGameObjectFromHardCorrectPositionAndRotation(boatData.BoatObject, unityPosition, unityRotation);
        }
    }

    /// <summary>
    /// A message carrying positions but no headings counts as a position-and-rule update for all
    /// players.
    /// </summary>
    private bool IsGlobalPositionAndRuleUserStateUpdate(BoatStateUpdateCollection updateCollection)
    {
        return (updateCollection.HasAdvancePosition && !updateCollection.HasRotationHeadingDegrees);
    }

    /// <summary>
    /// For each boat in the message it reads the state and keeps client-side timers and
    /// modification from the displayed state. Rule data is applied and the boat is hard-corrected
    /// on its first server state. The state then goes into the predicted buffer at
    /// -clientAheadTimeMs, and newer predictions are dropped so the replay starts from it.
    /// </summary>
    private void DeserializeAndInsertServerStateUpdate(BoatStateUpdateCollection updateCollection)
    {
        if (IsGlobalPositionAndRuleUserStateUpdate(this.currentUpdateCollection))
        {
            positionAndRuleUserStateForAllPlayersMessagesReceived++;
        }

        // The boat count comes from the length of the encoded speed array; indexes whose actor has
        // no usable user, boat data or setup are skipped.
        int userQuantity = updateCollection.AdvanceSpeedKnotsEncoded.Length;

        for (int i = 0; i < userQuantity; i++)
        {
            //validate user
            int actorID = updateCollection.GetActorIDByIndex(i);

            User user = Singleton<UsersManager>.Instance.GetUserById(actorID);
            
            BoatConfig boatConfig;
            BoatData boatData;
            if (!ValidateUserForEngineUpdate(user, out boatData, out boatConfig))
            {
                continue;
            }

            BoatState remoteBoatState = new BoatState();
            DeserializeRemoteBoatState(ref remoteBoatState, i, boatConfig, updateCollection);

            //Preserve local differences
            if (remoteBoatState.Sails.IsInGennaker != remoteBoatState.Action.SailSwitchToGennaker)
            {
                // While a sail switch is in progress (current sail differs from the requested
                // one), the countdown shown locally is kept; otherwise it is cleared.
                remoteBoatState.Sails.RemainingSwitchTimeS = boatData.DisplayedState.Sails.RemainingSwitchTimeS;
            }
            else
            {
                remoteBoatState.Sails.RemainingSwitchTimeS = 0;
            }
            // Penalty timers and the modification are not read from the message, so the displayed
            // values carry over.
            remoteBoatState.Penalty.Ratio = boatData.DisplayedState.Penalty.Ratio;
            remoteBoatState.Penalty.RemainingTimeS = boatData.DisplayedState.Penalty.RemainingTimeS;
            // A NaN angle target means there is no target, so the status becomes Idle; otherwise
            // the displayed status is kept.
            remoteBoatState.TargetAngle.Status = float.IsNaN(remoteBoatState.Action.AngleTarget) ? BoatState.TargetAngleData.ActiveStatus.Idle : boatData.DisplayedState.TargetAngle.Status;
            remoteBoatState.BoatModification = boatData.DisplayedState.BoatModification;

            DeserializeRuleState(user, i, updateCollection);
            
            user.PositionServer = remoteBoatState.Advance.Position.ToVector3();

            // HasReceivedServerState limits the hard correction and the transform snap to the
            // first server state per boat.
            if (!boatData.HasReceivedServerState)
            {
                //Right after the first server state, we should make a hard correction
                boatData.HardCorrect(remoteBoatState);
                boatData.HasReceivedServerState = true;
                
                //Hard correct new server states to prevent moving after a new player connect (CHALLENGE FIX)
                Vector3 unityPosition = OBRARENSimulationProjection.ToUnityPosition(remoteBoatState.Advance.Position);
                float unityRotation = OBRARENSimulationProjection.ToUnityBoatHeadingDegrees(remoteBoatState.Rotation.HeadingDegrees);
                UpdateGameObjectFromHardCorrectPositionAndRotation(boatData.BoatObject, unityPosition, unityRotation);
            }

            //attach timestamp
            remoteBoatState.IsServer = true;

            //Precondition: Only predicted or displayed states can drift from a new server state
            //New server states needs are new time reference Zero.
            remoteBoatState.TimeStampMs = -clientAheadTimeMs;

            //Insert into the proper predicted slot and prune longer predictions
            int insertIndex = boatData.PredictedStates.Insert(remoteBoatState);
            //Insert may force nodes to be overriden in a circular buffer, so we need to override the last states properly
            user.BoatData.PredictedStates.RemoveAllAfter(insertIndex);            
        }
    }

    /// <summary>
    /// Applies rule data for boat i: its rule state, the local user's own penalty, per-user
    /// priority (players only), remote penalty counts, and in spectator mode the pairwise
    /// priorities relative to the focused or local boat.
    /// </summary>
    private void DeserializeRuleState(User currentUser, int i, BoatStateUpdateCollection updateCollection)
    {
        this.DeserializeRuleUserState(currentUser, i, updateCollection);

        // The local user's penalty fields are taken only when both local-penalty flags are
        // present; remote users get theirs from the all-users section below.
        if (currentUser.IsLocal && updateCollection.HasRuleLocalUserLastPenaltyAndCount && updateCollection.HasRuleLocalUserLastPenaltyTimeToRecover)
        {
            currentUser.LastPenalty = updateCollection.LastPenalty;
            currentUser.SetupPenaltiesCount(updateCollection.PenaltiesCount);
        }

        //Player-only rule states
        if (!NetworkManager.IsSpectatorMode && updateCollection.HasRulePriorityRule)
        {
            currentUser.CurrentPriorityRule = updateCollection.GetPriorityRuleByIndex(i);
            // The local user's priority state is not set from this per-index flag.
            if (!currentUser.IsLocal)
                currentUser.CurrentPriorityState = updateCollection.GetHasPriorityByIndex(i) ? User.PriorityState.Priority : User.PriorityState.NoPriority;
        }

        if (updateCollection.HasRuleAllUsersLastPenaltyAndCount && !currentUser.IsLocal)
        {
            var count = updateCollection.GetPenaltyCountByIndex(i);

            currentUser.LastPenalty = updateCollection.GetLastPenaltyByIndex(i);
            currentUser.SetupPenaltiesCount(count);
            // When the user-state flag is also present, this count-based value replaces the
            // HasPenalty set in DeserializeRuleUserState, since it is assigned later.
            currentUser.HasPenalty = count > 0;
        }


        // Runs only while handling the focused or local boat at index i. Every boat in the message
        // is reset to no priority, then each other boat j gets the rule and state the message
        // pairs with boat i, so boat i itself stays at None.
        if (NetworkManager.IsSpectatorMode && updateCollection.HasAllPriorityRules && updateCollection.Size > 1)
            if (currentUser == Singleton<UsersManager>.Instance.FocusedUser || currentUser.IsLocal)
            {
                for (var j = 0; j < updateCollection.Size; j++)
                {
                    var actorId = updateCollection.GetActorIDByIndex(j);
                    User user = Singleton<UsersManager>.Instance.GetUserById(actorId);
                    if (user != null)
                    {
                        user.CurrentPriorityRule = PriorityRuleIDs.None;
                        user.CurrentPriorityState = User.PriorityState.None;
                        if (j != i)
                        {
                            bool hadPriority;
                            var priorityRule = updateCollection.GetPriorityRuleByIndexes(i, j, out hadPriority);
                            if (priorityRule != PriorityRuleIDs.None)
                            {
                                user.CurrentPriorityRule = priorityRule;
                                user.CurrentPriorityState = hadPriority ? User.PriorityState.Priority : User.PriorityState.NoPriority;
                            }
                        }
                    }
                }
            }
    }

    /// <summary>
    /// Updates rule state and data for boat i and stamps TimeOfTerminatedStateApplied with
    /// roomTimeMs only on the transition into Disqualified or Finished, so repeated messages keep
    /// the first time.
    /// </summary>
    private void DeserializeRuleUserState(User currentUser, int i, BoatStateUpdateCollection updateCollection)
    {
        if (!updateCollection.HasRuleUserState)
        {
            return;
        }

        UserStateIDs prevUserRuleState = currentUser.UserRuleState;

        currentUser.UserRuleState = updateCollection.GetUserStateByIndex(i);
        currentUser.UserRuleData = updateCollection.GetUserStateDataByIndex(i);
        if((currentUser.UserRuleState == UserStateIDs.Disqualified && prevUserRuleState != UserStateIDs.Disqualified)
            || (currentUser.UserRuleState == UserStateIDs.Finished && prevUserRuleState != UserStateIDs.Finished))
        {
            currentUser.TimeOfTerminatedStateApplied = roomTimeMs;
        }
        currentUser.HasPenalty = updateCollection.GetUserStateHasPenaltyByIndex(i);
    }

    /// <summary>
    /// Copies action, sail, trim, rotation, advance and drift fields for one index; the caller
    /// replaces the timestamp set here.
    /// </summary>
    private void DeserializeRemoteBoatState(ref BoatState remoteBoatState, int index, BoatConfig boatConfig, BoatStateUpdateCollection updateCollection)
    {
        remoteBoatState.TimeStampMs = updateCollection.RoomTimeMs;
        remoteBoatState.Action.TapCheck = updateCollection.GetActionTapCheckByIndex(index);
        remoteBoatState.Action.XAxis = updateCollection.GetActionXAxisByIndex(index);
        remoteBoatState.Action.AngleTarget = updateCollection.GetActionAngleTarget(index);
        remoteBoatState.Action.IsAngleTargetHeading = updateCollection.GetIsActionAngleTargetHeadingByIndex(index);
        remoteBoatState.Action.Trim = updateCollection.GetActionTrimByIndex(index);
        remoteBoatState.Action.SailSwitchToGennaker = updateCollection.GetActionSailSwitchToGennakerByIndex(index);
        remoteBoatState.Action.PanicMode = updateCollection.GetActionPanicModeByIndex(index);
        remoteBoatState.Sails.IsInGennaker = updateCollection.GetSailsIsInGennakerByIndex(index);
        remoteBoatState.Trim.Ratio = updateCollection.GetTrimRatioByIndex(index);
        remoteBoatState.Rotation.HeadingDegrees = updateCollection.GetRotationHeadingDegreesByIndex(index);
        remoteBoatState.Rotation.Speed = updateCollection.GetRotationSpeedByIndex(index);
        updateCollection.GetAvancePositiondByIndex(index, out remoteBoatState.Advance.Position);
        remoteBoatState.Advance.SpeedKnots = updateCollection.GetAdvanceSpeedKnotsByIndex(index);
        remoteBoatState.Drift.SpeedKnots = updateCollection.GetDriftSpeedKnotsByIndex(index);
        remoteBoatState.Drift.Ratio = updateCollection.GetDriftRatioByIndex(index);
    }

    void OnDestroy()
    {
        //Unhook events        
        if (Singleton<GameplayManager>.Instance != null)
        {
            Singleton<GameplayManager>.Instance.OnRaceStateChanged -= OnRaceStateChanged;
        }        
    }
}
