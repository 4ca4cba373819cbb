/*
 * Loads the second school mission of the tutorial. Begin raises the saved school level to 2 and
 * finds the tutorial entry for the requested index. It then ends the tutorial, reuses the open
 * gameplay scene, or reloads the game config and gameplay scene through _OnGetConfig and
 * _OnGameplaySceneLoaded. Once the level config is ready, it spawns the player's boat at the
 * entry's start pose and limits every buoy's display. It then spawns the mission 2 trajectory and
 * wind arrows and shows the allures display while hiding the sail, trim and tack buttons. A 0.01 s
 * polling callback attaches the helpers when the boat object exists, and control moves to the
 * entry's named state with m_currentDelayS as its delay.
 */
using UnityEngine;

public class StateTutoLoadingSchool2 : State {

    /// <summary>
    /// -2 guarantees that the first Begin sees an index change; it is also the index looked up as
    /// the previous entry on that call.
    /// </summary>
    private int m_currentIndex = -2;

    /// <summary>
    /// Delay given to the next state, remembered so a start deferred through _OnGameplayInit reuses
    /// it.
    /// </summary>
    private float m_currentDelayS;
    private TutorialManager.StateData m_nextStateData;

    private GameObject m_lineArrow;
    private GameObject m_windArrows;

    public StateTutoLoadingSchool2(string name) : base(name) {
    }
    
    public override void Begin(object arg = null) {

		// Raises the saved level to 2 only if it is lower; higher levels stay unchanged.
		if (Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 2)
		{
			Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 2;
		}
		
		// Saved before m_currentIndex changes so the old entry stays reachable.
		int oldIndex = m_currentIndex;
        StateTutoBase.Args args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        TutorialManager.StateData? oldData = TutorialManager.Instance.GetData(oldIndex);
        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);

        // Forced quit first; an index with no entry then ends the tutorial normally.
        if(args.ShouldForceQuit) {
            _OnDone(true);
        } else if(data == null) {
            _OnDone();
        } else {
            m_nextStateData = (TutorialManager.StateData)data;

            // Reuse needs a changed index and an already loaded config; every other case reloads
            // the config.
            if(oldIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null) {
                bool oldIsSameGc = false;
                if(oldData != null) {
                    // A match needs an existing previous entry whose non-empty config file name
                    // equals the new one, so empty names never match.
                    oldIsSameGc = string.IsNullOrEmpty(((TutorialManager.StateData)oldData).StreamingAssetsGameConfigFileName) == false && ((TutorialManager.StateData)oldData).StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
                }

                // Same config in the Gameplay scene: a forced scene reload, or a direct start with
                // zero delay.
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
            // A failed config load moves on to StateTutoLoading with index + 1; for example, index
            // 2 sends Args(3, true).
            FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true), true);
        } else {
            Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
            Singleton<GameManager>.Instance.SceneController.LoadGameplayScene(true);
        }
    }

    private void _OnGameplaySceneLoaded() {
        // Unsubscribes immediately so the handler runs once.
        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;

        StateTutoBase stateTutoBase = FSM.PrevState as StateTutoBase;
        // -1 is passed when the previous state is not a StateTutoBase.
        Singleton<GameplayManager>.Instance.VerifyBuoysStates((stateTutoBase != null) ? stateTutoBase.LegIndex : -1, false, false, true);

        // Waits for OnLevelConfigChanged when needed; _OnCourseConfig unsubscribes itself either
        // way.
        if(!Singleton<GameplayManager>.Instance.LevelConfigLoaded) {
            Singleton<GameplayManager>.Instance.OnLevelConfigChanged += _OnCourseConfig;
        } else {
            _OnCourseConfig();
        }
    }

    private void _OnCourseConfig() {
        Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= _OnCourseConfig;
        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);

        AlvaRen.Common.BoatState boatState = new AlvaRen.Common.BoatState();

		// Missing entry: origin position and heading 30 degrees.
		Vector2 boatPos = data != null ? ((TutorialManager.StateData) data).StartPosition : Vector2.zero;

		// x and y swap onto world z and x, so (3, 5) becomes (5, 0, 3).
		boatState.Advance.Position = new Vector3D(new Vector3(boatPos.y, 0, boatPos.x));
		boatState.Rotation.HeadingDegrees = data != null ? ((TutorialManager.StateData) data).StartHeading : 30f;
		// The player is user 0, the id polled by CallWhenBoatSet.
		Singleton<UsersManager>.Instance.AddUser(0, boatState, Singleton<TranslationManager>.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"), 1000, TutorialManager.Instance.CurrentGameConfig.Boat, true, null);
		
        boatState.Advance.Position += new Vector3D(Vector3.right * 10f);

        _HideAllBuoysPlusSpecialDisplay();
        DisplaySpeedAndWindsockVMG();

        // 3 s is stored so a deferred start after OnInit uses the same delay.
        _GoToNextScenario(m_currentDelayS = 3f);
    }

    private void _GoToNextScenario() {
        // Scene-reuse path; resets the stored delay to 0.
        _GoToNextScenario(m_currentDelayS = 0f);
    }

    private void _GoToNextScenario(float startDelayS) {
        // Gameplay not initialised: defer to OnInit, then retry in _OnGameplayInit.
        if (Singleton<GameplayManager>.Instance.IsInit == false) {
            Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
        } else {
            Singleton<GameManager>.Instance.SceneController.FadeOut();

            // Fetched again; a missing entry ends the tutorial instead of changing state.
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
    /// Deactivates buoys when possible, reports completion with the forced-quit flag, then returns
    /// to the lobby by network or scene load.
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
    /// Hides panel and key hints and shows the condition panel and allures, with VMG, heading into
    /// the wind, sail, trim and tack all off.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG() {
        TutorialPanel.Instance.Hide(0);
        
		TutorialHightlightRedThumb.Instance.IsSchool = true;

        TutorialKeyDisplayManager.Instance.Hide();
        
		TutorialUI.Instance.SetConditionPanelTuto(true);
      
        TutorialManager.Instance.displayVMG = false;
        TutorialManager.Instance.allowHeadToWind = false;
        TutorialUI.Instance.SetAllures(true);
        TutorialUI.Instance.SetButtonRightSail(false);
        TutorialUI.Instance.SetButtonRightTrim(false);
        TutorialUI.Instance.SetButtonRightTack(false);
    }
    
    private void _HideAllBuoysPlusSpecialDisplay()
    {
        var buoys = Singleton<GameplayManager>.Instance.Buoys;
        // A null buoy list gives a count of 0, so the loop is skipped.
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
        Object pfbTrajectoryMission2 = Resources.Load("Prefabs/Tutorial/TrajectoryMission2");
        Object pfbWindArrowMain = Resources.Load("Prefabs/Tutorial/WindArrowMain");

        m_lineArrow = (GameObject)Object.Instantiate(pfbTrajectoryMission2, Vector3.zero, Quaternion.identity);
        m_windArrows = (GameObject)Object.Instantiate(pfbWindArrowMain, Vector3.zero, Quaternion.identity);

        // The boat may not exist right after AddUser, so wiring it up is polled.
        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }
	
    /// <summary>
    /// Repeats every 0.01 s until user 0's boat object exists, then colours it red and broadcasts
    /// it to both helpers.
    /// </summary>
    protected void CallWhenBoatSet()
    {
        //Set help 
        if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);

            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            // Only the wind arrows follow the boat; the trajectory stays unparented.
            m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }
        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }
    }
}
