/*
 * Runs one tutorial step of school level 5: it raises the saved school level to at least 5, reuses
 * or loads the step's game config and Gameplay scene, places the player's boat with the level 5
 * trajectory and the wind arrows, and enables the VMG display and the sail button. Control flows
 * Begin, then _OnGetConfig, then _OnGameplaySceneLoaded, then _OnCourseConfig, then
 * _GoToNextScenario. The last step waits through _OnGameplayInit until gameplay is initialised and
 * reads the delay from m_currentDelayS. A forced quit or missing entry returns to the lobby
 * through _OnDone.
 */
using System;
using UnityEngine;
using Gameplay;
using AlvaRen.Common;

public class StateTutoLoadingSchool5 : State {

    /// <summary>
    /// Delay in seconds for the next state. It is stored because the retry in _OnGameplayInit takes
    /// no argument: 3 after course setup, 0 on the reuse path.
    /// </summary>
    float m_currentDelayS;

    /// <summary>
    /// -2 before the first Begin, so that call sees a changed index unless args.Index is also -2.
    /// </summary>
    int m_currentIndex = -2;

    GameObject m_lineArrow;

    GameObject m_windArrows;


    /// <summary>
    /// Entry for the current index, copied in Begin. It provides the config file name and the next
    /// state's Name.
    /// </summary>
    TutorialManager.StateData m_nextStateData;



    public StateTutoLoadingSchool5(string name) : base(name) {

    }

    /// <summary>
    /// arg must be a StateTutoBase.Args, and a null arg fails at the cast or at args.Index.
    /// ShouldForceQuit is tested before the entry lookup result.
    /// </summary>
    public override void Begin(object arg = null) {
        // Raises the saved level to 5 when lower and never lowers it.
        if (GameSparksManager.Instance.playerDetails.SchoolLevel < 5)
            GameSparksManager.Instance.playerDetails.SchoolLevel = 5;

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

            // An unchanged index, or no config in memory, falls to the reload branch.
            if (previousIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null) {
                bool isSameGameConfig = false;

                if (previousData.HasValue) {
                    // An empty name on the previous entry blocks reuse even if the new name is
                    // also empty.
                    isSameGameConfig = !string.IsNullOrEmpty(previousData.Value.StreamingAssetsGameConfigFileName) && previousData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
                }

                // With the same config in the Gameplay scene, either the scene is forced to reload
                // or the scenario starts immediately with delay 0.
                if (GameManager.Instance.SceneController.CurrentScene == "Gameplay" && isSameGameConfig) {
                    if (args.ShouldForceSceneLoad) {
                        GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                        GameManager.Instance.SceneController.LoadGameplayScene(true);
                    } else {
                        _GoToNextScenario();
                    }
                } else {
                    TutorialManager.Instance.CurrentGameConfig = null;

                    TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig, true);
                }
            } else {
                // Clears the config, then loads the entry's file, and _OnGetConfig continues.
                TutorialManager.Instance.CurrentGameConfig = null;

                TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig, true);
            }
        }
    }

    void _OnGetConfig(bool success) {
        if (!success) {
            // Logs the index plus one. The tutorial then moves to the next index rather than
            // stopping.
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + (m_currentIndex + 1) + ", going to next state");

            FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true), true);
        } else {
            GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;

            GameManager.Instance.SceneController.LoadGameplayScene(true);
        }
    }

    void _OnGameplaySceneLoaded() {
        GameManager.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;

        // Passes the previous StateTutoBase's LegIndex, or -1 when the previous state is any other
        // type.
        GameplayManager.Instance.VerifyBuoysStates(((FSM.PrevState as StateTutoBase) != null) ? (FSM.PrevState as StateTutoBase).LegIndex : -1, false, false, true);

        // Waits for the level config before placing the boat. The subscription is removed when
        // the handler runs.
        if (!GameplayManager.Instance.LevelConfigLoaded) {
            GameplayManager.Instance.OnLevelConfigChanged += _OnCourseConfig;
        } else {
            _OnCourseConfig();
        }
    }

    void _OnCourseConfig() {
        // Unsubscribing is harmless when this method is reached directly rather than through the
        // event.
        GameplayManager.Instance.OnLevelConfigChanged -= _OnCourseConfig;

        TutorialManager.StateData? data = TutorialManager.Instance.GetData(m_currentIndex);


        BoatState myOBStateServer = new BoatState();

        Vector2 startPosition = (data.HasValue) ? data.Value.StartPosition : Vector2.zero;
        // Axes are swapped: start (5, 2) gives (2, 0, 5).
        myOBStateServer.Advance.Position = new Vector3D(new Vector3(startPosition.y, 0f, startPosition.x));

        // The heading defaults to 30 degrees when the entry is missing.
        myOBStateServer.Rotation.HeadingDegrees = (data.HasValue) ? data.Value.StartHeading : 30F;

        // The boat is user 0, the id that CallWhenBoatSet waits for.
        UsersManager.Instance.AddUser(0, myOBStateServer, TranslationManager.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"), 1000, TutorialManager.Instance.CurrentGameConfig.Boat, true);
        myOBStateServer.Advance.Position += new Vector3D(Vector3.right * 10);

        _HideAllBuoysPlusSpecialDisplay();

        DisplaySpeedAndWindsockVMG();


        // The 3-second delay is stored so a deferred retry keeps it.
        _GoToNextScenario(m_currentDelayS = 3F);
	}

    void _GoToNextScenario() {

        _GoToNextScenario(m_currentDelayS = 0F);
    }

    /// <summary>
    /// Waits on OnInit when gameplay is not ready, otherwise it fades out and transitions.
    /// </summary>
    void _GoToNextScenario(float startDelayS) {
        if (!GameplayManager.Instance.IsInit) {
            GameplayManager.Instance.OnInit += _OnGameplayInit;
        } else {
            GameManager.Instance.SceneController.FadeOut(-1F, true);

            // A missing entry at this point ends the tutorial instead of changing state.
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
    /// Deactivates buoys only when a GameplayManager exists. The lobby is reached through
    /// NetworkManager if present, else through the scene controller.
    /// </summary>
    void _OnDone(bool isForcedQuit = false) {
        if (GameplayManager.Instance != null) {
            GameplayManager.Instance.DeactivateAllBuoys();
        }

        TutorialManager.Instance.OnDone(true, isForcedQuit);


        if (NetworkManager.Instance != null) {
            NetworkManager.Instance.ReturnToLobby();

        } else {
            GameManager.Instance.SceneController.LoadLobbyScene();
        }
    }



    /// <summary>
    /// Sets the tutorial UI for this level: VMG shown, heading to wind allowed, the sail button
    /// enabled, and the trim and tack buttons off.
    /// </summary>
    private void DisplaySpeedAndWindsockVMG()
    {
        TutorialPanel.Instance.Hide();
        TutorialHightlightRedThumb.Instance.IsSchool = true;
        TutorialKeyDisplayManager.Instance.Hide();
        TutorialUI.Instance.SetConditionPanelTuto(true);
        TutorialManager.Instance.displayVMG = true;
        TutorialManager.Instance.allowHeadToWind = true;
        TutorialUI.Instance.SetButtonRightSail(true);
		TutorialUI.Instance.SetButtonRightTrim(false);
		TutorialUI.Instance.SetButtonRightTack(false);
	}

	/// <summary>
	/// Limits each non-null buoy's display, then spawns the level 5 trajectory and the wind arrows
	/// at the origin before the boat is targeted.
	/// </summary>
	private void _HideAllBuoysPlusSpecialDisplay()
    {
        foreach (Buoy buoy in GameplayManager.Instance.Buoys)
        {
            if (buoy == null) continue;
            buoy.SetLimitedDisplayForMission(true);
        }
        UnityEngine.Object ArrowPrefab = Resources.Load("Prefabs/Tutorial/TrajectoryMission5");
        UnityEngine.Object WindArrows = Resources.Load("Prefabs/Tutorial/WindArrowMain");
        m_lineArrow = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(ArrowPrefab, Vector3.zero, Quaternion.identity);
        m_windArrows = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(WindArrows, Vector3.zero, Quaternion.identity);
        // Targeting is deferred 0.01 seconds because the boat object may not exist yet.
        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
    }

    protected void CallWhenBoatSet()
    {
        // Reschedules itself every 0.01 seconds, with no limit, until user 0 has a boat object.
        if (UsersManager.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            UsersManager.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);

            m_lineArrow.BroadcastMessage("GetMessageTargetBoat", UsersManager.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
            m_windArrows.BroadcastMessage("GetMessageTargetBoat", UsersManager.Instance.GetUserById(0).BoatData.BoatObject.gameObject);

            // The wind arrows follow the boat as children. The trajectory line is only given the
            // target.
            m_windArrows.transform.SetParent(UsersManager.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
        }
        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }
    }
}
