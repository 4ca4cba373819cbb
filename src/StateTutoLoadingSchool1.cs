/*
 * Loads the first school mission of the tutorial. It raises the saved school level and finds the
 * tutorial entry for the requested index, then takes one of three paths: quit to the lobby, reuse
 * the gameplay scene already open, or reload the game config and gameplay scene. Once the scene
 * and level config are ready, it spawns the player's boat at the entry's start pose and limits
 * buoy display. It also spawns a trajectory helper and a wind-arrow helper and sets which tutorial
 * controls are shown. Control then passes to the state named by the entry, waiting for gameplay
 * initialisation first if needed. The callbacks share m_currentIndex, m_nextStateData and
 * m_currentDelayS, and each event handler unsubscribes itself when it runs.
 */
using UnityEngine;

public class StateTutoLoadingSchool1 : State {

	/// <summary>
	/// Starts at -2, so the first Begin always sees an index change from any real index, and -2 is
	/// looked up as the previous entry.
	/// </summary>
	private int m_currentIndex = -2;

	/// <summary>
	/// Kept in a field so that a start deferred through _OnGameplayInit reuses the delay its caller
	/// chose: 3 after a fresh load, 0 when the scene is reused.
	/// </summary>
	private float m_currentDelayS;
	/// <summary>
	/// Copied in Begin. Its Name picks the state entered after loading, and its config file name is
	/// compared with the previous entry's.
	/// </summary>
	private TutorialManager.StateData m_nextStateData;

    //HELP MISSION 1
    private GameObject m_lineArrow;
    private GameObject m_windArrows;

    public StateTutoLoadingSchool1(string name) : base(name) {
    }
    
    /// <summary>
    /// arg must be a StateTutoBase.Args, because it is cast and read without a check.
    /// </summary>
    public override void Begin(object arg = null) {

		// Clamps the saved school level to at least 0. A negative level also calls
		// SetUserInfos(null) first: -1 gives that call and then 0, while 3 is left unchanged.
		if (Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 1)
		{
			if (Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 0)
			{
				Singleton<GameSparksManager>.Instance.SetUserInfos(null);
			}
			Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 0;
		}

        // Read before m_currentIndex is overwritten, so the previous entry can still be fetched
        // for comparison.
        int oldIndex = m_currentIndex;
        StateTutoBase.Args args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        TutorialManager.StateData? oldData = TutorialManager.Instance.GetData(oldIndex);
        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);

        // A forced quit takes priority over everything else. A missing entry for the new index
        // ends the tutorial normally.
        if(args.ShouldForceQuit) {
            _OnDone(true);
        } else if(data == null) {
            _OnDone();
        } else {
            m_nextStateData = (TutorialManager.StateData)data;

            // Reuse is considered only when the index changed and a config is already loaded.
            // Every other case clears the config and loads it again.
            if(oldIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null) {
                bool oldIsSameGc = false;
                if(oldData != null) {
                    // True only when the previous entry exists and names a non-empty config file
                    // equal to the new entry's, so two empty names never count as a match.
                    oldIsSameGc = string.IsNullOrEmpty(((TutorialManager.StateData)oldData).StreamingAssetsGameConfigFileName) == false && ((TutorialManager.StateData)oldData).StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
                }

                // When the same config is already running in the Gameplay scene, either reload
                // just the scene (ShouldForceSceneLoad) or skip loading and move on with no delay.
                if(Singleton<GameManager>.Instance.SceneController.CurrentScene == "Gameplay" && oldIsSameGc == true) {
                    if(args.ShouldForceSceneLoad) {
                        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                        Singleton<GameManager>.Instance.SceneController.LoadGameplayScene(true);
                    } else {
                        _GoToNextScenario();
                    }
                } else {
                    TutorialManager.Instance.CurrentGameConfig = null;
                    TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig);
                }
            } else {
                TutorialManager.Instance.CurrentGameConfig = null;
                TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig);
            }
        }
    }

    private void _OnGetConfig(bool success) {
        if(!success) {
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + (m_currentIndex + 1) + ", going to next state");
            // A failed load skips ahead by re-entering StateTutoLoading with the next index; for
            // example, a failure at index 4 sends Args(5, true).
            FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true), true);
        } else {
            Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
            Singleton<GameManager>.Instance.SceneController.LoadGameplayScene(true);
        }
    }

    private void _OnGameplaySceneLoaded() {
        // Unsubscribes first, so a later gameplay-scene load does not run this handler again.
        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;

        StateTutoBase stateTutoBase = FSM.PrevState as StateTutoBase;
        // Passes the previous state's LegIndex when that state is a StateTutoBase, otherwise -1.
        Singleton<GameplayManager>.Instance.VerifyBuoysStates((stateTutoBase != null) ? stateTutoBase.LegIndex : -1, false, false, true);

        // Waits for OnLevelConfigChanged when the level config is not ready yet; _OnCourseConfig
        // removes that subscription itself.
        if(!Singleton<GameplayManager>.Instance.LevelConfigLoaded) {
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged += _OnCourseConfig;
        } else {
            _OnCourseConfig();
        }
    }

    /// <summary>
    /// Removing the handler does nothing when this method was called directly rather than through
    /// the event.
    /// </summary>
    private void _OnCourseConfig() {
        Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= _OnCourseConfig;
        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);

		AlvaRen.Common.BoatState boatState = new AlvaRen.Common.BoatState();

		// Without an entry, the boat starts at the origin with heading 30 degrees.
		Vector2 boatPos = data != null ? ((TutorialManager.StateData) data).StartPosition : Vector2.zero;

		// The entry's x and y are swapped onto world z and x, so (3, 5) becomes (5, 0, 3).
		boatState.Advance.Position = new Vector3D(new Vector3(boatPos.y, 0, boatPos.x));
		boatState.Rotation.HeadingDegrees = data != null ? ((TutorialManager.StateData) data).StartHeading : 30f;
		// Registers the player's boat as user 0, the id that CallWhenBoatSet looks up later.
		Singleton<UsersManager>.Instance.AddUser(0, boatState, Singleton<TranslationManager>.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"), 1000, TutorialManager.Instance.CurrentGameConfig.Boat, true, null);

        boatState.Advance.Position += new Vector3D(Vector3.right * 10f);
        
        
        _HideAllBuoysPlusSpecialDisplay();
        DisplaySpeedAndWindsockVMG();

		// Records 3 s as the delay, so a deferred start through _OnGameplayInit waits the same
		// time.
		_GoToNextScenario(m_currentDelayS = 3f);
	}

    private void _GoToNextScenario() {
        _GoToNextScenario(m_currentDelayS = 0f);
    }

    private void _GoToNextScenario(float startDelayS) {
        // If gameplay is not initialised, waits for OnInit; _OnGameplayInit then retries with
        // m_currentDelayS.
        if (Singleton<GameplayManager>.Instance.IsInit == false) {
            Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
        } else {
            Singleton<GameManager>.Instance.SceneController.FadeOut();

            // The entry is looked up again; if it has gone, the tutorial ends instead of changing
            // state.
            TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);
            if(data == null) {
                _OnDone();
            } else {
                FSM.ChangeState(m_nextStateData.Name, startDelayS, false);
            }
        }
	}

    private void _OnGameplayInit() {
        Singleton<GameplayManager>.Instance.OnInit -= _OnGameplayInit;

        _GoToNextScenario(m_currentDelayS);
    }

    /// <summary>
    /// Shared exit path: clears buoys when a GameplayManager exists, reports completion with the
    /// forced-quit flag, then returns to the lobby.
    /// </summary>
    private void _OnDone(bool isForcedQuit = false) {
        if(Singleton<GameplayManager>.Instance != null) {
            Singleton<GameplayManager>.Instance.DeactivateAllBuoys();
        }

        TutorialManager.Instance.OnDone(true, isForcedQuit);

        if(Singleton<NetworkManager>.Instance != null) {
            Singleton<NetworkManager>.Instance.ReturnToLobby();
        } else {
            Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
        }
    }

    /// <summary>
    /// Hides the tutorial panel and key hints, turns off VMG display and heading into the wind, and
    /// hides the sail, trim and tack buttons.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG() {
        TutorialPanel.Instance.Hide(0);

		TutorialHightlightRedThumb.Instance.IsSchool = true;

        TutorialKeyDisplayManager.Instance.Hide();

        TutorialManager.Instance.displayVMG = false;
        TutorialManager.Instance.allowHeadToWind = false;
        TutorialUI.Instance.SetButtonRightSail(false);
        TutorialUI.Instance.SetButtonRightTrim(false);
        TutorialUI.Instance.SetButtonRightTack(false);
    }
    
    private void _HideAllBuoysPlusSpecialDisplay()
    {
        //> Mission 1 specific
        var buoys = Singleton<GameplayManager>.Instance.Buoys;
        // A null buoy list is treated as empty.
        int buoyCount = buoys != null ? buoys.Count : 0;
        for (int i = 0; i < buoyCount; i++)
        {
            Buoy buoy = buoys[i];
            if (buoy != null)
            {
                buoy.SetLimitedDisplayForMission(true);
            }
        }

        //Load help 
        Object pfbTrajectoryMission1 = Resources.Load("Prefabs/Tutorial/TrajectoryMission1");
        Object pfbWindArrowMain = Resources.Load("Prefabs/Tutorial/WindArrowMain");

        m_lineArrow = (GameObject)Object.Instantiate(pfbTrajectoryMission1, Vector3.zero, Quaternion.identity);
        m_windArrows = (GameObject)Object.Instantiate(pfbWindArrowMain, Vector3.zero, Quaternion.identity);

        // The boat object may not exist yet right after AddUser, so attaching the helpers is done
        // by polling.
        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }

    /// <summary>
    /// Retries every 0.01 s until user 0 has a boat object. It then colours the boat red and passes
    /// it to both helpers through a GetMessageTargetBoat broadcast.
    /// </summary>
    protected void CallWhenBoatSet()
    {
        //Set help 
        if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);

            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            // Only the wind arrows are parented to the boat so they follow it; the trajectory line
            // stays unparented.
            m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }
        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }
    }
}
