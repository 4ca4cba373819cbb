/*
 * Runs one tutorial step of school level 3: it raises the saved school level, loads the game
 * config and Gameplay scene for the step's entry when needed, places the player's boat, adds the
 * tutorial visuals and then enters the scenario state named by the entry. Control moves through
 * callbacks in this order: Begin, _OnGetConfig, _OnGameplaySceneLoaded, _OnCourseConfig, then
 * _GoToNextScenario, which may wait on _OnGameplayInit. Each handler removes its own event
 * subscription when it runs. A missing entry or a forced quit sends the player back to the lobby
 * through _OnDone.
 */
using System;
using UnityEngine;
using Gameplay;
using AlvaRen.Common;


public class StateTutoLoadingSchool3 : State {

    /// <summary>
    /// Delay in seconds passed to the next state. It is kept in a field because _OnGameplayInit
    /// takes no argument and retries with this value: 3 after course setup, 0 on the path that
    /// reuses the loaded scene.
    /// </summary>
    float m_currentDelayS;

    /// <summary>
    /// Starts at -2, so on the first Begin previousIndex is -2 and differs from any argument index
    /// except -2.
    /// </summary>
    int m_currentIndex = -2;

    GameObject m_lineArrow;

    GameObject m_windArrows;

    /// <summary>
    /// Entry for the current index, copied in Begin. Its Name is the state entered next, and its
    /// file name is the config that gets loaded.
    /// </summary>
    TutorialManager.StateData m_nextStateData;



    public StateTutoLoadingSchool3(string name) : base(name) {

    }

    /// <summary>
    /// arg must be a StateTutoBase.Args, and a null arg fails at the cast or at args.Index. The
    /// else-branches load a fresh config whenever the index is unchanged or no config is in memory.
    /// </summary>
    public override void Begin(object arg = null) {
        // The level is only ever raised: a saved level of 5 stays 5.
        if (GameSparksManager.Instance.playerDetails.SchoolLevel < 3)
            GameSparksManager.Instance.playerDetails.SchoolLevel = 3;

        int previousIndex = m_currentIndex;

        StateTutoBase.Args args = (StateTutoBase.Args)arg;

        m_currentIndex = args.Index;

        TutorialManager.StateData? previousData = TutorialManager.Instance.GetData(previousIndex);

        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);

        if (args.ShouldForceQuit) {
            _OnDone(true);
        } else if (!data.HasValue) {
            _OnDone(false);
        } else {
            m_nextStateData = data.Value;

            if (previousIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null) {
                bool isSameGameConfig = false;

                if (previousData.HasValue) {
                    // Two empty or null file names do not count as the same config, so such
                    // entries always reload.
                    isSameGameConfig = !string.IsNullOrEmpty(previousData.Value.StreamingAssetsGameConfigFileName) && previousData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
                }

                // When the same config is already running in the Gameplay scene, the config load
                // is skipped. ShouldForceSceneLoad then chooses between reloading the scene and
                // going straight to the scenario with no delay.
                if (GameManager.Instance.SceneController.CurrentScene == "Gameplay" && isSameGameConfig) {
                    if (args.ShouldForceSceneLoad) {
                        GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                        GameManager.Instance.SceneController.LoadGameplayScene(true);
                    } else {
                        _GoToNextScenario();
                    }
                } else {
                    // The config is cleared before the load, and _OnGetConfig continues the chain
                    // once it finishes.
                    TutorialManager.Instance.CurrentGameConfig = null;

                    TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig, true);
                }
            } else {
                TutorialManager.Instance.CurrentGameConfig = null;

                TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig, true);
            }
        }
    }

    void _OnGetConfig(bool success) {
        if (!success) {
            // The log shows the index plus one. Loading then restarts at the next index, so a
            // config that fails skips one entry instead of stopping the tutorial.
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + (m_currentIndex + 1) + ", going to next state");

            FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true), true);
        } else {
            GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;

            GameManager.Instance.SceneController.LoadGameplayScene(true);
        }
    }

    void _OnGameplaySceneLoaded() {
        GameManager.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;

        // Passes the LegIndex of the previous state when that state is a StateTutoBase, otherwise
        // -1.
        GameplayManager.Instance.VerifyBuoysStates(((FSM.PrevState as StateTutoBase) != null) ? (FSM.PrevState as StateTutoBase).LegIndex : -1, false, false, true);

        // Course setup needs the level config, so it waits for OnLevelConfigChanged when the
        // config is not loaded yet. _OnCourseConfig removes that subscription when it runs.
        if (!GameplayManager.Instance.LevelConfigLoaded) {
            GameplayManager.Instance.OnLevelConfigChanged += _OnCourseConfig;
        } else {
            _OnCourseConfig();
        }
    }

    void _OnCourseConfig() {
        // Removing a handler that was never added does nothing, so this is harmless when the
        // method is called directly.
        GameplayManager.Instance.OnLevelConfigChanged -= _OnCourseConfig;

        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);


        BoatState myOBStateServer = new BoatState();

        Vector2 startPosition = (data.HasValue) ? data.Value.StartPosition : Vector2.zero;
        // The 2D start is mapped with y to X and x to Z. For example, a start of (5, 2) gives (2,
        // 0, 5).
        myOBStateServer.Advance.Position = new Vector3D(new Vector3(startPosition.y, 0f, startPosition.x));

        // The heading falls back to 30 degrees when there is no entry for the index.
        myOBStateServer.Rotation.HeadingDegrees = (data.HasValue) ? data.Value.StartHeading : 30F;

        // The boat is registered as user 0, the same id that CallWhenBoatSet later polls for.
        UsersManager.Instance.AddUser(0, myOBStateServer, TranslationManager.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"), 1000, TutorialManager.Instance.CurrentGameConfig.Boat, true);
        myOBStateServer.Advance.Position += new Vector3D(Vector3.right * 10);

        _HideAllBuoysPlusSpecialDisplay();

        DisplaySpeedAndWindsockVMG();


        // The 3-second delay is stored first, so a deferred retry after gameplay init uses the
        // same value.
        _GoToNextScenario(m_currentDelayS = 3F);
    }

    void _GoToNextScenario() {

        _GoToNextScenario(m_currentDelayS = 0F);
    }

    void _GoToNextScenario(float startDelayS) {
        // Until gameplay is initialised, the transition waits for OnInit. _OnGameplayInit then
        // calls back here with m_currentDelayS.
        if (!GameplayManager.Instance.IsInit) {
            GameplayManager.Instance.OnInit += _OnGameplayInit;
        } else {
            GameManager.Instance.SceneController.FadeOut(-1F, true);

            // The entry is read again here. If it is missing, the tutorial ends instead of
            // entering m_nextStateData.Name.
            if (!TutorialManager.Instance.GetData(m_currentIndex).HasValue) {
                _OnDone();
            } else {
                FSM.ChangeState(m_nextStateData.Name, startDelayS);
            }
        }
    }

    void _OnGameplayInit() {
        GameplayManager.Instance.OnInit -= _OnGameplayInit;

        _GoToNextScenario(m_currentDelayS);
    }

    /// <summary>
    /// Ends the tutorial. Buoys are deactivated only when a GameplayManager exists, and the manager
    /// is told whether this was a forced quit.
    /// </summary>
    void _OnDone(bool isForcedQuit = false) {
        if (GameplayManager.Instance != null) {
            GameplayManager.Instance.DeactivateAllBuoys();
        }

        TutorialManager.Instance.OnDone(true, isForcedQuit);


        // Returns through NetworkManager when one exists, otherwise it loads the lobby scene
        // directly.
        if (NetworkManager.Instance != null) {
            NetworkManager.Instance.ReturnToLobby();

        } else {
            GameManager.Instance.SceneController.LoadLobbyScene();
        }
    }



    /// <summary>
    /// Sets the tutorial UI for this level: allures shown in LIMITED mode, VMG hidden, heading to
    /// wind allowed, and the sail, trim and tack buttons switched off.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG()
    {
        TutorialPanel.Instance.Hide();
        TutorialHightlightRedThumb.Instance.IsSchool = true;
        TutorialKeyDisplayManager.Instance.Hide();
        TutorialUI.Instance.SetConditionPanelTuto(true);
        TutorialManager.Instance.displayVMG = false;
        TutorialManager.Instance.allowHeadToWind = true;
        TutorialUI.Instance.SetAllures(true);
        TutorialHighlightWindAllure.Instance.SetDisplayMode(TutorialHighlightWindAllure.displayAllureType.LIMITED);
		TutorialUI.Instance.SetButtonRightSail(false);
		TutorialUI.Instance.SetButtonRightTrim(false);
		TutorialUI.Instance.SetButtonRightTack(false);
	}

    private void _HideAllBuoysPlusSpecialDisplay()
    {
        foreach (Buoy buoy in GameplayManager.Instance.Buoys)
        {
            if (buoy == null) continue;
            buoy.SetLimitedDisplayForMission(true);
        }
        // Both prefabs are spawned at the origin. They only get a boat target once CallWhenBoatSet
        // finds the boat.
        UnityEngine.Object ArrowPrefab = Resources.Load("Prefabs/Tutorial/TrajectoryMission3");
        UnityEngine.Object WindArrows = Resources.Load("Prefabs/Tutorial/WindArrowMain");
        m_lineArrow = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(ArrowPrefab, Vector3.zero, Quaternion.identity);
        m_windArrows = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(WindArrows, Vector3.zero, Quaternion.identity);
        // The boat object may not exist yet, so targeting is deferred by 0.01 seconds.
        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }

    protected void CallWhenBoatSet()
    {
        // Polls every 0.01 seconds with no retry limit until user 0 has a boat object.
        if (UsersManager.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            UsersManager.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);

            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", UsersManager.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", UsersManager.Instance.GetUserById(0).BoatData.BoatObject.gameObject);

            // Only the wind arrows are parented to the boat. The trajectory line stays at the root
            // and only receives the target message.
            m_windArrows.transform.SetParent(UsersManager.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }
        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }
    }

}
