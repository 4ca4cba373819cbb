/*
 * Sets up the next tutorial scenario of school level 9 and hands control to it. Begin picks one of
 * three paths: quit to the lobby, reuse the gameplay scene and config already loaded, or load the
 * config for the next step. From a config load or scene reload, control runs through a chain of
 * callbacks: _OnGetConfig, then _OnGameplaySceneLoaded, then _OnCourseConfig. That last step
 * places the player boat and an AI boat, sets up the UI and arrows, and calls _GoToNextScenario
 * with a 3-second delay. _GoToNextScenario waits for GameplayManager init, then moves the FSM to
 * the state named in the cached StateData, or ends the tutorial when no data exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoLoadingSchool9 : State
{
	/// <summary>
	/// Starts at -2 so that on the first Begin the saved previous index normally differs from
	/// args.Index, which lets the same-config shortcut run its check.
	/// </summary>
	int m_currentIndex = -2;

	/// <summary>
	/// Delay handed to the next state. It is stored so that _OnGameplayInit can replay the same
	/// delay when GameplayManager was not yet initialised on the first try.
	/// </summary>
	float m_currentDelayS;

	/// <summary>
	/// Data for m_currentIndex, cached in Begin; its Name picks the FSM state that
	/// _GoToNextScenario switches to.
	/// </summary>
	StateData m_nextStateData;

	/// <summary>
	/// Both arrow objects are created in _HideAllBuoysPlusSpecialDisplay and only get their target
	/// boat later, in CallWhenBoatSet.
	/// </summary>
	GameObject m_lineArrow;
	GameObject m_windArrows;

	public StateTutoLoadingSchool9(string name)
		: base(name) { }


	/// <summary>
	/// Only raises the saved school level: a player already above 9 keeps the higher value.
	/// </summary>
	public override void Begin(object arg = null)
	{
		if (Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel < 9)
		{
			Singleton<GameSparksManager>.Instance.playerDetails.SchoolLevel = 9;
		}

		// Save last index and search for next
		int prevIndex = m_currentIndex;

		// Callers must pass a StateTutoBase.Args; the cast depends on it, and the null default of
		// arg is not expected here.
		StateTutoBase.Args args = (StateTutoBase.Args)arg;
		m_currentIndex = args.Index;

		StateData? lastData = TutorialManager.Instance.GetData(prevIndex);
		StateData? nextData = TutorialManager.Instance.GetData(m_currentIndex);

		// Force quit
		if (args.ShouldForceQuit)
		{
			// The force-quit check runs before the data lookup, so quitting works even when the
			// index still has data.
			_OnDone(isForcedQuit: true);
			return;
		}

		// Next state does not exists
		if (!nextData.HasValue)
		{
			_OnDone(isForcedQuit: false);
			return;
		}

		// Past this point nextData is known to have a value.
		m_nextStateData = nextData.Value;

		// Next state already has good config => Simply go to next scenario
		if (prevIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null)
		{
			// Configs count as the same only when both file names match and are non-empty; two
			// steps with empty names always reload. The shortcut also needs the index to have
			// changed and a config to be loaded already.
			bool hasSameConfig = false;
			if (lastData.HasValue)
			{
				hasSameConfig = !string.IsNullOrEmpty(lastData.Value.StreamingAssetsGameConfigFileName) &&
								lastData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName;
			}

			if (Singleton<GameManager>.Instance.SceneController.CurrentScene == "Gameplay" && hasSameConfig)
			{
				// A forced reload goes through _OnGameplaySceneLoaded, so boats and displays are
				// rebuilt. Without it the current scene is kept and the next state starts with
				// zero delay.
				if (args.ShouldForceSceneLoad)
				{
					Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
					Singleton<GameManager>.Instance.SceneController.LoadGameplayScene(true);
				}
				else
				{
					_GoToNextScenario();
				}
				return;
			}
		}

		// Get games config for next state
		TutorialManager.Instance.CurrentGameConfig = null;
		// The config is cleared first so that nothing reads the previous step's config while the
		// load runs. The load finishes in _OnGetConfig.
		TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig, tutorial: true);
	}

	// Next scenario must be started
	void _OnGetConfig(bool success)
	{
		if (!success)
		{
			// On failure the step is skipped instead of retried. For example, a failure at index 3
			// logs "#4" (1-based) and moves StateTutoLoading to index 4.
			UnityEngine.Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #" + (this.m_currentIndex + 1) + ", going to next state");
			this.FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true), true);
			return;
		}

		// Subscribes before loading, so the callback is in place when the scene reports it has
		// loaded.
		Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
		Singleton<GameManager>.Instance.SceneController.LoadGameplayScene(true);
	}

	void _OnGameplaySceneLoaded()
	{
		// Unsubscribes first so that later gameplay scene loads do not run this setup again.
		Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;
		StateTutoBase prevState = this.FSM.PrevState as StateTutoBase;	// Cast

		// Uses the leg index of the previous state when it was a StateTutoBase, and -1 otherwise.
		Singleton<GameplayManager>.Instance.VerifyBuoysStates(prevState != null ? prevState.LegIndex : -1, false, false, true);

		if (!Singleton<GameplayManager>.Instance.LevelConfigLoaded)
		{
			// If the level config is not loaded yet, waits for OnLevelConfigChanged; otherwise
			// boats are placed right away.
			Singleton<GameplayManager>.Instance.OnLevelConfigChanged += _OnCourseConfig;
		}
		else
		{
			_OnCourseConfig();
		}
	}

	void _OnCourseConfig()
	{
		Singleton<GameplayManager>.Instance.OnLevelConfigChanged -= _OnCourseConfig;
		StateData? stateData = TutorialManager.Instance.GetData(m_currentIndex);

		// Init boat states
		AlvaRen.Common.BoatState boatState = new AlvaRen.Common.BoatState();

		// The 2D start position maps its y to world X and its x to world Z. For example, (10, 40)
		// becomes (40, 0, 10). With no data the boat starts at the origin, heading 30 degrees.
		Vector2 v2StartPosition = stateData.HasValue ? stateData.Value.StartPosition : Vector2.zero;	// Y to X
		boatState.Advance.Position = new Vector3D(new Vector3(v2StartPosition.y, 0, v2StartPosition.x));
		boatState.Rotation.HeadingDegrees = stateData.HasValue ? stateData.Value.StartHeading : 30;
		// Only index 4 starts under gennaker, and the input reset below uses the same choice.
		boatState.Sails.IsInGennaker = (m_currentIndex == 4);

		// Init action
		boatState.Action.SailSwitchToGennaker = (m_currentIndex == 4);

		// Init boats
		Singleton<UsersManager>.Instance.AddUser(0, boatState, Singleton<TranslationManager>.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"), 1000, TutorialManager.Instance.CurrentGameConfig.Boat, true);
		Singleton<InputsManager>.Instance.Reset(new BoatAction { SailSwitchToGennaker = (m_currentIndex == 4) });

		// The offsets below run after user 0 is added and before user 1 is added with the same
		// boatState object. Index 0, for example, moves it by (-25, 0, -20), sets heading -39, and
		// makes the AI 1.1 times the player's speed factor.
		if (m_currentIndex == 0)
		{
			boatState.Advance.Position += new Vector3D(new Vector3(0, 0, 20 * (-1)) + new Vector3(25 * (-1), 0, 0));
			boatState.Rotation.HeadingDegrees = -39;

			TutorialManager.Instance.BoatConfig_IA.Advance.SpeedFactor = TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor * 1.1f;
		}
		if (m_currentIndex == 2)
		{
			boatState.Rotation.HeadingDegrees = 39;
			boatState.Advance.Position += new Vector3D(new Vector3(0, 0, 20) + new Vector3(25 * (-1), 0, 0));

			TutorialManager.Instance.BoatConfig_IA.Advance.SpeedFactor = TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor * 1.075f;
		}
		if (m_currentIndex == 4)
		{
			boatState.Rotation.HeadingDegrees = -132;
			boatState.Advance.Position += new Vector3D(new Vector3(0, 0, 34.5f) + new Vector3(10.5f * (-1), 0, 0));

			TutorialManager.Instance.BoatConfig_IA.Advance.SpeedFactor = TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor * 1.05f;
		}

		// Runs for every index, including those without a per-index branch above.
		TutorialManager.Instance.BoatConfig_IA.Advance.SpeedLimitKnots = 0;
		Singleton<UsersManager>.Instance.AddUser(1, boatState, "Autre bateau", 1000, TutorialManager.Instance.BoatConfig_IA);

		// Hide all buoys
		_HideAllBuoysPlusSpecialDisplay();

		DisplaySpeedAndWindsockVMG();

		// Go to next state
		_GoToNextScenario(m_currentDelayS = 3);
	}

	void _GoToNextScenario()
	{
		// The zero delay is also stored in m_currentDelayS, so a deferred start through
		// _OnGameplayInit keeps it.
		_GoToNextScenario(m_currentDelayS = 0);
	}

	void _GoToNextScenario(float startDelayS)
	{
		// Init done ?
		if (!Singleton<GameplayManager>.Instance.IsInit)
		{
			// Returns at once; _OnGameplayInit calls back in with m_currentDelayS once
			// GameplayManager has finished init.
			Singleton<GameplayManager>.Instance.OnInit += _OnGameplayInit;
			return;
		}

		Singleton<GameManager>.Instance.SceneController.FadeOut();

		// Next state does not exist
		if (!TutorialManager.Instance.GetData(m_currentIndex).HasValue)
		{
			_OnDone();
		}
		else
		{
			// The delay is passed as the state argument of the next state.
			this.FSM.ChangeState(m_nextStateData.Name, startDelayS, false);
		}
	}

	void _OnGameplayInit()
	{
		// Unsubscribes before retrying so that one init event causes only one transition.
		Singleton<GameplayManager>.Instance.OnInit -= _OnGameplayInit;
		_GoToNextScenario(m_currentDelayS);
	}


	void _OnDone(bool isForcedQuit = false)
	{
		// The null check lets this also run when no GameplayManager exists, for example from an
		// early force quit.
		if (Singleton<GameplayManager>.Instance != null)
		{
			Singleton<GameplayManager>.Instance.DeactivateAllBuoys();
		}

		TutorialManager.Instance.OnDone(true, isForcedQuit: isForcedQuit);

		if (Singleton<NetworkManager>.Instance != null)
		{
			// Uses the network lobby return when a NetworkManager exists, and loads the lobby
			// scene directly otherwise.
			Singleton<NetworkManager>.Instance.ReturnToLobby();
		}
		else
		{
			Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
		}
	}

	void DisplaySpeedAndWindsockVMG()
	{
		// Sets the HUD for this step: condition panel and head-to-wind on; VMG, allures and the
		// tack button off; sail and trim buttons on.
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

	void _HideAllBuoysPlusSpecialDisplay()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<Buoy> buoys = Singleton<GameplayManager>.Instance.Buoys;
		// A null buoy list counts as empty, and null entries are skipped.
		int count = buoys == null ? 0 : buoys.Count;
		for (int i = 0; i < count; ++i)
		{
			Buoy buoy = buoys[i];
			if (buoy == null) { continue; }
			buoy.SetLimitedDisplayForMission(true);
		}

		// Add specific displays
		Object arrowsPrefab = Resources.Load("Prefabs/Tutorial/TrajectoryMission9");
		Object windArrowsPrefab = Resources.Load("Prefabs/Tutorial/WindArrowMain");

		m_lineArrow = (GameObject)Object.Instantiate(arrowsPrefab, Vector3.zero, Quaternion.identity);
		m_windArrows = (GameObject)Object.Instantiate(windArrowsPrefab, Vector3.zero, Quaternion.identity);

		// The boats may not be spawned yet, so targeting is deferred to CallWhenBoatSet, which
		// polls.
		TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet);
	}

	protected void CallWhenBoatSet()
	{
		//Lorsque le bateau est set, on envoit la cible de la flèche, le joueur.
		if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
		{
			// Both boats must exist. The AI branch returns early after rescheduling, so the player
			// boat's colour and the arrows are set only once both boats are ready.
			if (Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject != null)
			{
				Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.blue, Color.blue);
				// The AI boat is published through Boat_IA_Accessor; other tutorial states, such
				// as the collider setup in StateTutoPrioUnderWindDownwindLeft, wait on it.
				TutorialManager.Instance.Boat_IA_Accessor = Singleton<UsersManager>.Instance.GetUserById(1).BoatData.BoatObject.gameObject;

				// Only the width (x) of the AI box collider changes; y and z keep their prefab
				// values.
				Vector3 tempBoxSize = TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size;
				tempBoxSize.x = 13.45f;
				TutorialManager.Instance.Boat_IA_Accessor.GetComponent<BoxCollider>().size = tempBoxSize;
			}
			else
			{
				UnityEngine.Debug.LogWarning("other boat for IA is not ready");
				TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet);
				return;
			}

			Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>().SetColors(Color.red, Color.red);

			m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
			m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
			// Parenting makes the wind arrows follow the player boat.
			m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
		}
		else
		{
			// Polls again until the player boat exists.
			TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet);
		}
	}
}
