/*
 * Three tutorial loading states, for school levels 6, 7 and 8, prepare a gameplay session and then
 * hand control to the scenario state named in the tutorial data. Begin records the school level
 * and reads the tutorial entry for the requested index. It then either reuses the game config and
 * scene already loaded, or loads the config and then the gameplay scene. From there the callbacks
 * run in order: scene loaded, level config ready, boats added, level props spawned, and finally a
 * state change that first waits for gameplay initialisation if needed. A forced quit or a missing
 * tutorial entry ends the tutorial and returns to the lobby, and the three classes differ only in
 * the boats they place, the trajectory prefab and the UI they enable.
 */
using UnityEngine;
using AlvaRen.Common;

/// <summary>
/// Level 6 loader: places only the player's boat, with VMG display and the tack button enabled.
/// </summary>
public class StateTutoLoadingSchool6 : State
{
    /// <summary>
    /// Index of the tutorial entry being loaded; it starts at -2, so the first Begin sees a changed
    /// index unless -2 itself is requested.
    /// </summary>
    private int m_currentIndex        = -2    ;
    /// <summary>
    /// Start delay in seconds for the next state, kept so that a call deferred until gameplay init
    /// resumes with the same value: 3 after a fresh boat setup, 0 when the scene is reused.
    /// </summary>
    private float m_currentDelayS     ;
    /// <summary>
    /// Copy of the current tutorial entry; its Name picks the next state and its config file name
    /// decides whether a reload is needed.
    /// </summary>
    private TutorialManager.StateData m_nextStateData   ;
    /// <summary>
    /// Trajectory prefab instance for this level; it is sent the player's boat by message once that
    /// boat exists.
    /// </summary>
    private GameObject m_lineArrow;
    /// <summary>
    /// Wind arrow instance, parented to the player's boat once that boat exists.
    /// </summary>
    private GameObject m_windArrows;

    public StateTutoLoadingSchool6( string name ) : base( name ) { }

    public override void Begin(object arg = null)
    {
        // The stored school level is only ever raised, so replaying a lower level never lowers
        // recorded progress.
        if ( Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 6 )
        {
            Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 6;
        }

        // The old index is saved before it is overwritten so the previous entry's config can be
        // compared with the new one.
        int prevIndex = m_currentIndex;

        // A null argument, or one of another type, throws here.
        StateTutoBase.Args args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        TutorialManager.StateData? prevData    = TutorialManager.Instance.GetData( prevIndex );
        TutorialManager.StateData? currentData = TutorialManager.Instance.GetData( m_currentIndex );

        // A forced quit is honoured before the data check, so it ends the tutorial with
        // isForcedQuit set even when the index has no entry.
        if ( args.ShouldForceQuit )
        {
            _OnDone( true );
            return;
        }

        // When there is no entry for this index, the tutorial ends as a normal finish and returns
        // to the lobby.
        if ( !currentData.HasValue )
        {
            _OnDone( false );
            return;
        }

        m_nextStateData = currentData.Value;

        // The reuse path needs both a changed index and a config already in memory; re-entering
        // with the same index always falls through to a full reload.
        if ( prevIndex != m_currentIndex &&
             TutorialManager.Instance.CurrentGameConfig != null )
        {
            bool gameConfigEquals = false;
            if ( prevData.HasValue )
            {
                // The configs count as equal only when the previous file name is non-empty and
                // matches the new one; an empty name or no previous entry forces a reload.
                gameConfigEquals = 
                    !string.IsNullOrEmpty( prevData.Value.StreamingAssetsGameConfigFileName ) &&
                    prevData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
            }

            // Reuse also requires the gameplay scene to be current. With ShouldForceSceneLoad the
            // scene is reloaded but the config kept; otherwise the next scenario starts at once
            // with zero delay.
            if ( Singleton<GameManager>.Instance.SceneController.CurrentScene == "Gameplay" &&
                 gameConfigEquals )
            {
                if ( args.ShouldForceSceneLoad )
                {
                    Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                    Singleton<GameManager>.Instance.SceneController.LoadGameplayScene( true );
                }
                else
                {
                    _GoToNextScenario();
                }

                return;
            }
        }

        // The old config is dropped before LoadGameConfig, which reports back through
        // _OnGetConfig.
        TutorialManager.Instance.CurrentGameConfig = null;

        TutorialManager.Instance.LoadGameConfig(
                m_nextStateData.StreamingAssetsGameConfigFileName,
                _OnGetConfig,
                true
            );
    }

    /// <summary>
    /// This is the callback for LoadGameConfig. On failure it forces the FSM to the generic
    /// StateTutoLoading state with the next index, skipping this entry; for example, a failure at
    /// index 3 logs #4 and moves on with index 4. On success the gameplay scene is loaded and
    /// _OnGameplaySceneLoaded continues.
    /// </summary>
    private void _OnGetConfig( bool success )
    {
        if ( !success )
        {
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + ( m_currentIndex + 1 ) +
                ", going to next state");

            FSM.ChangeState( "StateTutoLoading", new StateTutoBase.Args( m_currentIndex + 1, true, false ), forceChange: true );
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
            Singleton<GameManager>.Instance.SceneController.LoadGameplayScene( true );
        }
    }

    private void _OnGameplaySceneLoaded()
    {
        // Unsubscribing first means each subscription fires this handler once, so later scene
        // loads do not rerun the setup.
        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;
        // The previous state's leg index drives buoy setup; -1 is passed when the previous state
        // is not a StateTutoBase.
        StateTutoBase prevState = this.FSM.PrevState as StateTutoBase;
        Singleton<GameplayManager>.Instance.VerifyBuoysStates( prevState != null ? prevState.LegIndex : -1, activateStartBuoysNotEnd: false, shouldAllowOffscreenMarkers: false, allowDeactivateAsset: true );

        // If the level config is not loaded yet, setup waits for OnLevelConfigChanged; otherwise
        // it continues at once.
        if ( !Singleton<GameplayManager>.Instance.LevelConfigLoaded )
        {
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged += _OnCourseConfig;
            return;
        }

        _OnCourseConfig();
    }

    /// <summary>
    /// Builds the player's boat from the tutorial entry, then spawns the level props, sets up the
    /// UI and starts the next scenario with a 3 s delay.
    /// </summary>
    private void _OnCourseConfig()
    {
        // Removing a handler that was never added does nothing for a C# event, so this line is
        // valid on both the direct path and the event path.
        Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= _OnCourseConfig;
        TutorialManager.StateData? data = TutorialManager.Instance.GetData( m_currentIndex );

        BoatState lpBoatState = new BoatState();
        // Without an entry, the boat starts at the origin with a 30 degree heading.
        Vector2 position = data.HasValue ? data.Value.StartPosition : Vector2.zero;

        // The 2D start position maps with its axes swapped: x goes to world z and y to world x, so
        // (10, 50) becomes (50, 0, 10).
        lpBoatState.Advance.Position = new Vector3D( new Vector3( position.y, 0.0f, position.x ) );

        lpBoatState.Rotation.HeadingDegrees = data.HasValue ? data.Value.StartHeading : 30.0f;

        // Adds user 0, the player's boat, named from the translation table with a fallback, using
        // the boat from the current game config, which must be loaded by this point.
        Singleton<UsersManager>.Instance.AddUser(
                0,
                lpBoatState,
                Singleton<TranslationManager>.Instance.Get("tutorial_player_name", defaultValue: "Votre bateau"),
                1000,
                TutorialManager.Instance.CurrentGameConfig.Boat,
                true
            );

        lpBoatState.Advance.Position += new Vector3D( Vector3.right * 10.0f );

        // The props and UI are set up before the scenario change; the props then poll for the boat
        // object on their own.
        _HideAllBuoysPlusSpecialDisplay();
        DisplaySpeedAndWindsockVMG();
        // The assignment stores 3 s in m_currentDelayS, so a call deferred through _OnGameplayInit
        // keeps that delay.
        _GoToNextScenario( m_currentDelayS = 3.0f );
    }


    /// <summary>
    /// Entry point for the reuse path: records a zero start delay and forwards to the delayed
    /// overload.
    /// </summary>
    private void _GoToNextScenario()
    {
        _GoToNextScenario( m_currentDelayS = 0.0f );
    }

    /// <summary>
    /// Hands off to the scenario state. If GameplayManager is not initialised, it subscribes to
    /// OnInit and returns, and _OnGameplayInit later repeats this call with m_currentDelayS.
    /// Otherwise it rechecks the entry and switches the FSM to m_nextStateData.Name, passing the
    /// delay as the argument.
    /// </summary>
    private void _GoToNextScenario( float startDelayS )
    {
        if ( !Singleton<GameplayManager>.Instance.IsInit )
        {
            Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
            return;
        }

        // The fade-out starts before the data check, so it also runs when the tutorial ends
        // instead of continuing.
        Singleton<GameManager>.Instance.SceneController.FadeOut();

        TutorialManager.StateData? data = TutorialManager.Instance.GetData( m_currentIndex );
        if ( !data.HasValue )
        {
            _OnDone( false );
            return;
        }

        FSM.ChangeState( m_nextStateData.Name, startDelayS );
    }

    /// <summary>
    /// One-shot OnInit handler: it unsubscribes, then retries the hand-off with the stored delay.
    /// </summary>
    private void _OnGameplayInit()
    {
        Singleton<GameplayManager>.Instance.OnInit -= _OnGameplayInit;
        _GoToNextScenario( m_currentDelayS );
    }

    /// <summary>
    /// Ends the tutorial. Buoys are deactivated if a GameplayManager exists, and
    /// TutorialManager.OnDone is called with success true in every case. The player then returns to
    /// the lobby through the NetworkManager when one exists, or by loading the lobby scene
    /// directly.
    /// </summary>
    private void _OnDone( bool isForcedQuit = false )
    {
        if ( Singleton<GameplayManager>.Instance != null )
        {
            Singleton<GameplayManager>.Instance.DeactivateAllBuoys();
        }

        TutorialManager.Instance.OnDone( success: true, isForcedQuit: isForcedQuit );

        if ( Singleton<NetworkManager>.Instance != null )
        {
            Singleton<NetworkManager>.Instance.ReturnToLobby();
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
        }
    }

    /// <summary>
    /// Switches the tutorial UI to school mode: it hides the panel and key hints, shows the
    /// condition panel, enables VMG display and head-to-wind, turns Allures off, and enables the
    /// sail, trim and tack buttons.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG()
    {
        TutorialPanel.Instance.Hide();
        TutorialHightlightRedThumb.Instance.IsSchool = true;
        TutorialKeyDisplayManager.Instance.Hide();

        TutorialUI.Instance.SetConditionPanelTuto(true);
        TutorialManager.Instance.displayVMG = true;
        TutorialManager.Instance.allowHeadToWind = true;

        TutorialUI.Instance.SetAllures(false);
        TutorialUI.Instance.SetButtonRightSail(true);
        TutorialUI.Instance.SetButtonRightTrim(true);
        TutorialUI.Instance.SetButtonRightTack(true);
    }

    /// <summary>
    /// Limits the display of every non-null buoy, treating a null list as empty. It then spawns the
    /// level 6 trajectory and the wind arrows at the origin and schedules CallWhenBoatSet 0.01 s
    /// later.
    /// </summary>
    private void _HideAllBuoysPlusSpecialDisplay()
    {
        var buoys = (Singleton<GameplayManager>.Instance.Buoys);
            var count = (buoys != null) ? buoys.Count : 0;
            for (int i = 0; i < count; ++i)
            {
                Buoy buoy = buoys[i];
                if (buoy == null)
                {
                    continue;
                }
                buoy.SetLimitedDisplayForMission(true);
            }
        Object trajectory = Resources.Load("Prefabs/Tutorial/TrajectoryMission6");
        Object arrows = Resources.Load("Prefabs/Tutorial/WindArrowMain");
        m_lineArrow = (GameObject)(Object.Instantiate(trajectory, Vector3.zero, Quaternion.identity));
        m_windArrows = (GameObject)(Object.Instantiate(arrows, Vector3.zero, Quaternion.identity));

        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }
    /// <summary>
    /// Polls every 0.01 s, with no retry limit, until user 0's boat object exists. It then colors
    /// that boat red, sends it to both spawned props through GetMessageTargetBoat, and parents the
    /// wind arrows to it so they move with the boat.
    /// </summary>
    protected void CallWhenBoatSet()
    {
        if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);
            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }

        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }

    }

}

/// <summary>
/// Level 7 loader: adds a second, slower boat behind the player; VMG display and the tack button
/// are off.
/// </summary>
public class StateTutoLoadingSchool7 : State
{
    private int m_currentIndex        = -2    ;
    private float m_currentDelayS     ;
    private TutorialManager.StateData m_nextStateData   ;
    private GameObject m_lineArrow;
    private GameObject m_windArrows;

    public StateTutoLoadingSchool7( string name ) : base( name ) { }

    /// <summary>
    /// Same flow as the level 6 loader, except that it records school level 7.
    /// </summary>
    public override void Begin(object arg = null)
    {
        if ( Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 7 )
        {
            Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 7;
        }

        int prevIndex = m_currentIndex;

        StateTutoBase.Args args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        TutorialManager.StateData? prevData    = TutorialManager.Instance.GetData( prevIndex );
        TutorialManager.StateData? currentData = TutorialManager.Instance.GetData( m_currentIndex );

        if ( args.ShouldForceQuit )
        {
            _OnDone( true );
            return;
        }

        if ( !currentData.HasValue )
        {
            _OnDone( false );
            return;
        }

        m_nextStateData = currentData.Value;

        if ( prevIndex != m_currentIndex &&
             TutorialManager.Instance.CurrentGameConfig != null )
        {
            bool gameConfigEquals = false;
            if ( prevData.HasValue )
            {
                gameConfigEquals = 
                    !string.IsNullOrEmpty( prevData.Value.StreamingAssetsGameConfigFileName ) &&
                    prevData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
            }

            if ( Singleton<GameManager>.Instance.SceneController.CurrentScene == "Gameplay" &&
                 gameConfigEquals )
            {
                if ( args.ShouldForceSceneLoad )
                {
                    Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                    Singleton<GameManager>.Instance.SceneController.LoadGameplayScene( true );
                }
                else
                {
                    _GoToNextScenario();
                }

                return;
            }
        }

        TutorialManager.Instance.CurrentGameConfig = null;

        TutorialManager.Instance.LoadGameConfig(
                m_nextStateData.StreamingAssetsGameConfigFileName,
                _OnGetConfig,
                true
            );
    }

    /// <summary>
    /// Same failure handling as level 6: a failure at index N jumps to StateTutoLoading with index
    /// N + 1.
    /// </summary>
    private void _OnGetConfig( bool success )
    {
        if ( !success )
        {
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + ( m_currentIndex + 1 ) +
                ", going to next state");

            FSM.ChangeState( "StateTutoLoading", new StateTutoBase.Args( m_currentIndex + 1, true, false ), forceChange: true );
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
            Singleton<GameManager>.Instance.SceneController.LoadGameplayScene( true );
        }
    }

    private void _OnGameplaySceneLoaded()
    {
        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;
        StateTutoBase prevState = this.FSM.PrevState as StateTutoBase;
        Singleton<GameplayManager>.Instance.VerifyBuoysStates( prevState != null ? prevState.LegIndex : -1, activateStartBuoysNotEnd: false, shouldAllowOffscreenMarkers: false, allowDeactivateAsset: true );

        if ( !Singleton<GameplayManager>.Instance.LevelConfigLoaded )
        {
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged += _OnCourseConfig;
            return;
        }

        _OnCourseConfig();
    }

    /// <summary>
    /// Adds the player's boat as level 6 does, then moves the same BoatState and reuses it for a
    /// second boat.
    /// </summary>
    private void _OnCourseConfig()
    {
        Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= _OnCourseConfig;
        TutorialManager.StateData? data = TutorialManager.Instance.GetData( m_currentIndex );

        BoatState lpBoatState = new BoatState();
        Vector2 position = data.HasValue ? data.Value.StartPosition : Vector2.zero;

        lpBoatState.Advance.Position = new Vector3D( new Vector3( position.y, 0.0f, position.x ) );

        lpBoatState.Rotation.HeadingDegrees = data.HasValue ? data.Value.StartHeading : 30.0f;

        Singleton<UsersManager>.Instance.AddUser(
                0,
                lpBoatState,
                Singleton<TranslationManager>.Instance.Get("tutorial_player_name", defaultValue: "Votre bateau"),
                1000,
                TutorialManager.Instance.CurrentGameConfig.Boat,
                true
            );

        // lpBoatState is moved 45 units toward world -z and becomes the second boat's start state:
        // a player start of (50, 0, 10) puts the other boat at (50, 0, -35), with the same
        // heading.
        lpBoatState.Advance.Position += new Vector3D( Vector3.back * 45.0f);
        // BoatConfig_IA on TutorialManager is written in place, so the halved speed factor stays
        // set for anything that later uses that config; a player factor of 1.0 gives 0.5.
        TutorialManager.Instance.BoatConfig_IA.Advance.SpeedFactor = TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor * 0.5f;
        // This flag is set only after user 0 has been added, and is then passed in with user 1.
        lpBoatState.IsLimitedSpeedIA = true;
        // User 1 is the other boat, with a fixed name and the IA config; its last argument is
        // false where the player's is true.
        Singleton<UsersManager>.Instance.AddUser(
                1,
                lpBoatState,
                "Autre bateau",
                1000,
                TutorialManager.Instance.BoatConfig_IA,
                false
            );

        _HideAllBuoysPlusSpecialDisplay();
        DisplaySpeedAndWindsockVMG();
        _GoToNextScenario( m_currentDelayS = 3.0f );
    }


    private void _GoToNextScenario()
    {
        _GoToNextScenario( m_currentDelayS = 0.0f );
    }

    /// <summary>
    /// Same hand-off as level 6: waits for GameplayManager init, fades out, rechecks the entry and
    /// changes to the scenario state.
    /// </summary>
    private void _GoToNextScenario( float startDelayS )
    {
        if ( !Singleton<GameplayManager>.Instance.IsInit )
        {
            Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
            return;
        }

        Singleton<GameManager>.Instance.SceneController.FadeOut();

        TutorialManager.StateData? data = TutorialManager.Instance.GetData( m_currentIndex );
        if ( !data.HasValue )
        {
            _OnDone( false );
            return;
        }

        FSM.ChangeState( m_nextStateData.Name, startDelayS );
    }

    private void _OnGameplayInit()
    {
        Singleton<GameplayManager>.Instance.OnInit -= _OnGameplayInit;
        _GoToNextScenario( m_currentDelayS );
    }

    private void _OnDone( bool isForcedQuit = false )
    {
        if ( Singleton<GameplayManager>.Instance != null )
        {
            Singleton<GameplayManager>.Instance.DeactivateAllBuoys();
        }

        TutorialManager.Instance.OnDone( success: true, isForcedQuit: isForcedQuit );

        if ( Singleton<NetworkManager>.Instance != null )
        {
            Singleton<NetworkManager>.Instance.ReturnToLobby();
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
        }
    }

    /// <summary>
    /// Level 7 UI: the same as level 6 except that VMG display and the tack button are off.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG()
    {
        TutorialPanel.Instance.Hide();
        TutorialHightlightRedThumb.Instance.IsSchool = true;
        TutorialKeyDisplayManager.Instance.Hide();

        TutorialUI.Instance.SetConditionPanelTuto(true);
        TutorialManager.Instance.displayVMG = false;
        TutorialManager.Instance.allowHeadToWind = true;

        TutorialUI.Instance.SetAllures(false);
        TutorialUI.Instance.SetButtonRightSail(true);
        TutorialUI.Instance.SetButtonRightTrim(true);
        TutorialUI.Instance.SetButtonRightTack(false);
    }

    /// <summary>
    /// Same as level 6, except that it spawns the level 7 trajectory prefab.
    /// </summary>
    private void _HideAllBuoysPlusSpecialDisplay()
    {
        var buoys = (Singleton<GameplayManager>.Instance.Buoys);
            var count = (buoys != null) ? buoys.Count : 0;
            for (int i = 0; i < count; ++i)
            {
                Buoy buoy = buoys[i];
                if (buoy == null)
                {
                    continue;
                }
                buoy.SetLimitedDisplayForMission(true);
            }
        Object trajectory = Resources.Load("Prefabs/Tutorial/TrajectoryMission7");
        Object arrows = Resources.Load("Prefabs/Tutorial/WindArrowMain");
        m_lineArrow = (GameObject)(Object.Instantiate(trajectory, Vector3.zero, Quaternion.identity));
        m_windArrows = (GameObject)(Object.Instantiate(arrows, Vector3.zero, Quaternion.identity));

        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }
    /// <summary>
    /// Waits for both boats: it polls until user 0 exists and then until user 1 exists, logging a
    /// warning on each wait for user 1. Once both exist, the other boat is colored blue, sent to
    /// the trajectory through GetMessageOtherBoat and stored as Boat_IA_Accessor. The player's boat
    /// is then set up as in level 6.
    /// </summary>
    protected void CallWhenBoatSet()
    {
        if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            if (Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject != null)
            {
                Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.blue, Color.blue);
                m_lineArrow.BroadcastMessage("GetMessageOtherBoat", Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.gameObject);
                TutorialManager.Instance.Boat_IA_Accessor = Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.gameObject;
                // size is a Vector3 struct returned by value, so the copy is edited and written
                // back; only x changes, to 13.45, while y and z keep their values.
                var boxColiders = TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size;
                boxColiders.x = 13.45f;
                TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size =boxColiders;
            }
            else
            {
                Debug.LogWarning("other boat for IA is not ready");
                TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
                return;
            }
            Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);
            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }

        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }

    }

}

/// <summary>
/// Level 8 loader: places a second, slightly faster boat ahead of the player, with gennaker
/// handling when the tutorial index is 4.
/// </summary>
public class StateTutoLoadingSchool8 : State
{
    private int m_currentIndex        = -2    ;
    private float m_currentDelayS     ;
    private TutorialManager.StateData m_nextStateData   ;
     private GameObject m_lineArrow;
     private GameObject m_windArrows;

    public StateTutoLoadingSchool8( string name ) : base( name ) { }

    public override void Begin(object arg = null)
    {
        // Same flow as the level 6 loader, except that it records school level 8.
        if ( Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 8 )
        {
            Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 8;
        }

        int prevIndex = m_currentIndex;

        StateTutoBase.Args args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        TutorialManager.StateData? prevData    = TutorialManager.Instance.GetData( prevIndex );
        TutorialManager.StateData? currentData = TutorialManager.Instance.GetData( m_currentIndex );

        if ( args.ShouldForceQuit )
        {
            _OnDone( true );
            return;
        }

        if ( !currentData.HasValue )
        {
            _OnDone( false );
            return;
        }

        m_nextStateData = currentData.Value;

        if ( prevIndex != m_currentIndex &&
             TutorialManager.Instance.CurrentGameConfig != null )
        {
            bool gameConfigEquals = false;
            if ( prevData.HasValue )
            {
                gameConfigEquals = 
                    !string.IsNullOrEmpty( prevData.Value.StreamingAssetsGameConfigFileName ) &&
                    prevData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
            }

            if ( Singleton<GameManager>.Instance.SceneController.CurrentScene == "Gameplay" &&
                 gameConfigEquals )
            {
                if ( args.ShouldForceSceneLoad )
                {
                    Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                    Singleton<GameManager>.Instance.SceneController.LoadGameplayScene( true );
                }
                else
                {
                    _GoToNextScenario();
                }

                return;
            }
        }

        TutorialManager.Instance.CurrentGameConfig = null;

        TutorialManager.Instance.LoadGameConfig(
                m_nextStateData.StreamingAssetsGameConfigFileName,
                _OnGetConfig,
                true
            );
    }

    private void _OnGetConfig( bool success )
    {
        if ( !success )
        {
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + ( m_currentIndex + 1 ) +
                ", going to next state");

            FSM.ChangeState( "StateTutoLoading", new StateTutoBase.Args( m_currentIndex + 1, true, false ), forceChange: true );
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
            Singleton<GameManager>.Instance.SceneController.LoadGameplayScene( true );
        }
    }

    private void _OnGameplaySceneLoaded()
    {
        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;
        StateTutoBase prevState = this.FSM.PrevState as StateTutoBase;
        Singleton<GameplayManager>.Instance.VerifyBuoysStates( prevState != null ? prevState.LegIndex : -1, activateStartBuoysNotEnd: false, shouldAllowOffscreenMarkers: false, allowDeactivateAsset: true );

        if ( !Singleton<GameplayManager>.Instance.LevelConfigLoaded )
        {
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged += _OnCourseConfig;
            return;
        }

        _OnCourseConfig();
    }

    private void _OnCourseConfig()
    {
        Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= _OnCourseConfig;
        TutorialManager.StateData? data = TutorialManager.Instance.GetData( m_currentIndex );

        BoatState lpBoatState = new BoatState();
        // At index 4 the player starts already in gennaker with the switch action set, and the
        // reused state carries the same flags to the other boat; any other index leaves both
        // false.
        lpBoatState.Sails.IsInGennaker = (m_currentIndex == 4);
        lpBoatState.Action.SailSwitchToGennaker = (m_currentIndex == 4);
        Vector2 position = data.HasValue ? data.Value.StartPosition : Vector2.zero;

        lpBoatState.Advance.Position = new Vector3D( new Vector3( position.y, 0.0f, position.x ) );

        lpBoatState.Rotation.HeadingDegrees = data.HasValue ? data.Value.StartHeading : 30.0f;

        Singleton<UsersManager>.Instance.AddUser(
                0,
                lpBoatState,
                Singleton<TranslationManager>.Instance.Get("tutorial_player_name", defaultValue: "Votre bateau"),
                1000,
                TutorialManager.Instance.CurrentGameConfig.Boat,
                true
            );

        // The inputs are reset with the same gennaker switch flag as the starting boat state.
        Singleton<InputsManager>.Instance.Reset(new BoatAction { SailSwitchToGennaker = ( m_currentIndex == 4) });

        // Second boat: moved 85 units along world +z with heading -39. At index 4 the heading
        // becomes -132 and the boat moves a further 19.5 along +z and 9.5 along +x, a total offset
        // of (9.5, 0, 104.5) from the player's start.
        lpBoatState.Advance.Position += new Vector3D( Vector3.forward * 85.0f);
        lpBoatState.Rotation.HeadingDegrees = -39.000f;
        if(m_currentIndex == 4)
        {
            lpBoatState.Rotation.HeadingDegrees = -132.0f;
            lpBoatState.Advance.Position +=new Vector3D( Vector3.forward * 19.5f + Vector3.right * 9.5f);
        }

        // The speed factor is set relative to the player's config: 1.2x at index 4, 1.025x
        // otherwise, so a factor of 2.0 gives 2.4 or 2.05. It is written, along with the speed
        // limit, into the shared BoatConfig_IA.
        TutorialManager.Instance.BoatConfig_IA.Advance.SpeedFactor = (m_currentIndex == 4)? TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor * 1.2f : TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor * 1.025f;
        TutorialManager.Instance.BoatConfig_IA.Advance.SpeedLimitKnots = 0.0f;
        Singleton<UsersManager>.Instance.AddUser(
                1,
                lpBoatState,
                "Autre bateau",
                1000,
                TutorialManager.Instance.BoatConfig_IA,
                false
            );

        _HideAllBuoysPlusSpecialDisplay();
        DisplaySpeedAndWindsockVMG();
        _GoToNextScenario( m_currentDelayS = 3.0f );
    }


    private void _GoToNextScenario()
    {
        _GoToNextScenario( m_currentDelayS = 0.0f );
    }

    private void _GoToNextScenario( float startDelayS )
    {
        if ( !Singleton<GameplayManager>.Instance.IsInit )
        {
            Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
            return;
        }

        Singleton<GameManager>.Instance.SceneController.FadeOut();

        TutorialManager.StateData? data = TutorialManager.Instance.GetData( m_currentIndex );
        if ( !data.HasValue )
        {
            _OnDone( false );
            return;
        }

        FSM.ChangeState( m_nextStateData.Name, startDelayS );
    }

    private void _OnGameplayInit()
    {
        Singleton<GameplayManager>.Instance.OnInit -= _OnGameplayInit;
        _GoToNextScenario( m_currentDelayS );
    }

    private void _OnDone( bool isForcedQuit = false )
    {
        if ( Singleton<GameplayManager>.Instance != null )
        {
            Singleton<GameplayManager>.Instance.DeactivateAllBuoys();
        }

        TutorialManager.Instance.OnDone( success: true, isForcedQuit: isForcedQuit );

        if ( Singleton<NetworkManager>.Instance != null )
        {
            Singleton<NetworkManager>.Instance.ReturnToLobby();
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
        }
    }

    /// <summary>
    /// Level 8 UI: VMG display on and the tack button off.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG()
    {
        TutorialPanel.Instance.Hide();
        TutorialHightlightRedThumb.Instance.IsSchool = true;
        TutorialKeyDisplayManager.Instance.Hide();

        TutorialUI.Instance.SetConditionPanelTuto(true);
        TutorialManager.Instance.displayVMG = true;
        TutorialManager.Instance.allowHeadToWind = true;

        TutorialUI.Instance.SetAllures(false);
        TutorialUI.Instance.SetButtonRightSail(true);
        TutorialUI.Instance.SetButtonRightTrim(true);
        TutorialUI.Instance.SetButtonRightTack(false);
    }

    /// <summary>
    /// Same as level 6, except that it spawns the level 8 trajectory prefab.
    /// </summary>
    private void _HideAllBuoysPlusSpecialDisplay()
    {
        var buoys = (Singleton<GameplayManager>.Instance.Buoys);
            var count = (buoys != null) ? buoys.Count : 0;
            for (int i = 0; i < count; ++i)
            {
                Buoy buoy = buoys[i];
                if (buoy == null)
                {
                    continue;
                }
                buoy.SetLimitedDisplayForMission(true);
            }
        Object trajectory = Resources.Load("Prefabs/Tutorial/TrajectoryMission8");
        Object arrows = Resources.Load("Prefabs/Tutorial/WindArrowMain");
        m_lineArrow = (GameObject)(Object.Instantiate(trajectory, Vector3.zero, Quaternion.identity));
        m_windArrows = (GameObject)(Object.Instantiate(arrows, Vector3.zero, Quaternion.identity));
        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }
    /// <summary>
    /// Same two-boat wait as level 7, but the trajectory is not sent the other boat; only the
    /// player's boat is broadcast to the props.
    /// </summary>
    protected void CallWhenBoatSet()
    {
        if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            if (Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject != null)
            {
                Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.blue, Color.blue);
                TutorialManager.Instance.Boat_IA_Accessor = Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.gameObject;
                // The collider size is copied, edited and written back, widening only x to 13.45.
                var boxColiders = TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size;
                boxColiders.x = 13.45f;
                TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size = boxColiders;
            }
            else
            {
                Debug.LogWarning("other boat for IA is not ready");
                TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
                return;
            }
            Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);
            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }

        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }

    }

}
