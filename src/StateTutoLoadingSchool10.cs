/*
 * Loads the tenth school mission of the tutorial, which adds a second, computer-driven boat next
 * to the player's. Begin raises the saved school level to 10 and finds the tutorial entry for the
 * requested index. It then quits to the lobby, reuses the current gameplay scene, or reloads the
 * game config and gameplay scene. When the scene and level config are ready, it spawns the player
 * at the entry's start pose and spawns user 1 at a fixed offset with heading -41. It then spawns
 * the trajectory and wind-arrow helpers and enables the sail and trim controls. A polling callback
 * waits for both boat objects before colouring them and wiring the helpers. Control then moves to
 * the entry's named state. The callbacks share m_currentIndex, m_nextStateData and
 * m_currentDelayS.
 */
using UnityEngine;

public class StateTutoLoadingSchool10 : State {

	/// <summary>
	/// Starts at -2, so the first Begin always sees an index change and looks up -2 as the previous
	/// entry.
	/// </summary>
	private int m_currentIndex = -2;

	/// <summary>
	/// Delay handed to the next state. It is kept here so a start deferred by _OnGameplayInit uses
	/// the same value: 3 after a fresh load, 0 on scene reuse.
	/// </summary>
	private float m_currentDelayS;
	private TutorialManager.StateData m_nextStateData;

    private GameObject m_lineArrow;
    private GameObject m_windArrows;

    public StateTutoLoadingSchool10(string name) : base(name) {
    }
    
    public override void Begin(object arg = null) {

		// Only raises the level; a saved level above 10 is kept.
		if (Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 10)
		{
			Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 10;
		}
		
		// Captured before the overwrite so the previous entry can be compared with the new one.
		int oldIndex = m_currentIndex;
        StateTutoBase.Args args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        TutorialManager.StateData? oldData = TutorialManager.Instance.GetData(oldIndex);
        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);

        // Forced quit wins over everything; a missing entry ends the tutorial normally.
        if(args.ShouldForceQuit) {
            _OnDone(true);
        } else if(data == null) {
            _OnDone();
        } else {
            m_nextStateData = (TutorialManager.StateData)data;

            // Reuse is only possible when the index changed and a config is already loaded.
            // Otherwise the config is always cleared and reloaded.
            if(oldIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null) {
                bool oldIsSameGc = false;
                if(oldData != null) {
                    // Requires a previous entry with a non-empty config file name equal to the new
                    // one, so two empty names are never a match.
                    oldIsSameGc = string.IsNullOrEmpty(((TutorialManager.StateData)oldData).StreamingAssetsGameConfigFileName) == false && ((TutorialManager.StateData)oldData).StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
                }

                // Same config already in the Gameplay scene: reload only the scene if forced,
                // otherwise go straight on with a zero delay.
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
            // On failure, jumps to StateTutoLoading with the next index; for example, index 7
            // sends Args(8, true).
            FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true), true);
        } else {
            Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
            Singleton<GameManager>.Instance.SceneController.LoadGameplayScene(true);
        }
    }

    private void _OnGameplaySceneLoaded() {
        // Self-unsubscribe, so the handler runs once per subscription.
        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;

        StateTutoBase stateTutoBase = FSM.PrevState as StateTutoBase;
        // Uses the previous state's LegIndex if it was a StateTutoBase, else -1.
        Singleton<GameplayManager>.Instance.VerifyBuoysStates((stateTutoBase != null) ? stateTutoBase.LegIndex : -1, false, false, true);

        // If the level config is not loaded, waits for OnLevelConfigChanged; _OnCourseConfig
        // unsubscribes itself.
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

		// No entry means start at the origin with heading 30 degrees.
		Vector2 boatPos = data != null ? ((TutorialManager.StateData) data).StartPosition : Vector2.zero;

		// Entry x and y map to world z and x: (3, 5) becomes (5, 0, 3).
		boatState.Advance.Position = new Vector3D(new Vector3(boatPos.y, 0, boatPos.x));
		boatState.Rotation.HeadingDegrees = data != null ? ((TutorialManager.StateData) data).StartHeading : 30f;
		// Player boat is user 0; CallWhenBoatSet finds it by that id.
		Singleton<UsersManager>.Instance.AddUser(0, boatState, Singleton<TranslationManager>.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"), 1000, TutorialManager.Instance.CurrentGameConfig.Boat, true, null);

        // Offsets the second boat by -7.5 on x and -5 on z from the player. A player at (5, 0, 3)
        // puts it at (-2.5, 0, -2).
        boatState.Advance.Position += new Vector3D(Vector3.forward * -5f + Vector3.right * -7.5f);
        boatState.Rotation.HeadingDegrees = -41f;
        // Reset before user 1 is added.
        TutorialManager.Instance.IA_turnLeftOrder = false;
        // User 1 is added with false where the player used true, and CallWhenBoatSet treats it as
        // the computer-driven boat.
        Singleton<UsersManager>.Instance.AddUser(1, boatState, "Autre bateau", 1000, TutorialManager.Instance.CurrentGameConfig.Boat, false, null);
        
        _HideAllBuoysPlusSpecialDisplay();
        DisplaySpeedAndWindsockVMG();

		// Stores 3 s so a deferred start through _OnGameplayInit waits the same time.
		_GoToNextScenario(m_currentDelayS = 3f);
	}

    private void _GoToNextScenario() {
        _GoToNextScenario(m_currentDelayS = 0f);
    }

    private void _GoToNextScenario(float startDelayS) {
        // Defers until OnInit when gameplay is not initialised; _OnGameplayInit retries with the
        // stored delay.
        if (Singleton<GameplayManager>.Instance.IsInit == false) {
            Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
        } else {
            Singleton<GameManager>.Instance.SceneController.FadeOut();

            // Re-checks the entry; if it is gone, the tutorial ends instead of changing state.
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
    /// Exit path: deactivates buoys if a GameplayManager exists, reports completion with the
    /// forced-quit flag, then goes back to the lobby through the network manager or a direct scene
    /// load.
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
    /// Shows the condition panel and allows heading into the wind. It hides the allures display and
    /// the tack button and shows the sail and trim buttons, with VMG display off.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG() {
        TutorialPanel.Instance.Hide(0);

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
    /// Despite the name, no buoy display is changed here. It only spawns the mission 10 trajectory
    /// and the wind arrows at the origin, then starts polling for the boats.
    /// </summary>
    private void _HideAllBuoysPlusSpecialDisplay()
    {
		//Load help 
        Object pfbTrajectoryMission10 = Resources.Load("Prefabs/Tutorial/TrajectoryMission10");
        Object pfbWindArrowMain = Resources.Load("Prefabs/Tutorial/WindArrowMain");

        m_lineArrow = (GameObject)Object.Instantiate(pfbTrajectoryMission10, Vector3.zero, Quaternion.identity);
        m_windArrows = (GameObject)Object.Instantiate(pfbWindArrowMain, Vector3.zero, Quaternion.identity);

        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }

    /// <summary>
    /// Polls every 0.01 s until both user 0 and user 1 have boat objects. If user 1 is missing, it
    /// logs a warning and returns before touching user 0, so the player boat is only set up once
    /// both exist.
    /// </summary>
    protected void CallWhenBoatSet()
    {
        //Set help 
        if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
			if (Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject != null)
			{
				// The second boat is coloured blue and exposed to TutorialManager as
				// Boat_IA_Accessor.
				Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.blue, Color.blue);
				TutorialManager.Instance.Boat_IA_Accessor =  Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.gameObject;
				// size is a Vector3 struct, so it is copied, edited and assigned back to widen the
				// collider's x extent to 13.45.
				var de = TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size;
				de.x = 13.45f;
				TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size = de;
				
			}
			else 
            {
				Debug.LogWarning("other boat for IA is not ready");
				TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
                return;
            }
			
			
            // Player boat red; both helpers get it through a GetMessageTargetBoat broadcast.
            Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);

            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            // Only the wind arrows are parented to the player boat, so they move with it.
            m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }
        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }
    }
}
