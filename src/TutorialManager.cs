using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using AlvaRen.Common.Config;
using AlvaRen.Common.Serialization;

/// <summary>
/// Runs the offline tutorials: the first race tutorial, the ten sailing-school lessons, the sandbox
/// and the race-course test of the editor. A lesson is a list of steps (StateTuto* states) played
/// in order by the state machine, each one entered through the lesson's loading state.
/// </summary>
[RequireComponent(typeof(DontDestroyOnLoad))]
public class TutorialManager : Singleton<TutorialManager>
{
	public enum ValidationType
	{
		None,
		Timout,
		PlayerAction,
		SucceedAndNoFail,
	}

	/// <summary>
	/// One step of a lesson: the state entered by name, its game config and where the player's boat
	/// starts; StartPosition (x, y) is the world position (x, 0, y).
	/// </summary>
	[Serializable]
	public struct StateData
	{
		public string Name;
		public string StreamingAssetsGameConfigFileName;
		public Vector2 StartPosition;
		public float StartHeading;
		public float DurationS;
		public float ValidationDelayS;
		public ValidationType ValidationType;
		public bool CanChangeCamera;
		public bool IsDefaultStart;
		public bool ShouldHightLightStartLineByDefault;
		public bool ShouldHideStartLineByDefault;
	}

	/// <summary>
	/// The boat counts as stuck head to wind once its true wind angle stays under MaxTwaDegrees
	/// for MaxTimeInSeconds.
	/// </summary>
	[Serializable]
	public class HeadWindData
	{
		public float MaxTwaDegrees = 30f;
		public float MaxTimeInSeconds = 5f;
		public float CoolDownTimeInSeconds = 2f;

		private float m_timeInHeadWindS;

		public bool Check(float deltaTimeS, bool shouldCount)
		{
			if (shouldCount)
			{
				User user = Singleton<UsersManager>.Instance != null ? Singleton<UsersManager>.Instance.LocalUser : null;
				if (user != null && user.BoatData != null && user.BoatData.DisplayedState != null
					&& Mathf.Abs(user.BoatData.DisplayedState.Wind.TwaDegrees) < MaxTwaDegrees)
				{
					m_timeInHeadWindS += deltaTimeS;
				}
				else
				{
					m_timeInHeadWindS = 0f;
				}
			}
			return m_timeInHeadWindS >= MaxTimeInSeconds;
		}

		public void Reset()
		{
			m_timeInHeadWindS = 0f;
		}
	}

	private struct Step
	{
		public StateData Data;
		public int LegIndex;
	}

	public const int SCHOOL_COUNT = 10;
	private const string LOADING_STATE = "StateTutoLoading";
	private const string PREFS_DONE = "OBRAREN_TutorialDone";
	private const string PREFS_FINISHED = "OBRAREN_SchoolFinished_";
	private const string PREFS_UNLOCKED = "OBRAREN_SchoolUnlocked";
	private const string PREFS_SELECTED = "OBRAREN_SchoolSelected";

	public event Action<TutorialGlobalState> OnTutorialGlobalEvent;
	public event Action OnResetTutorialEvent;

	[SerializeField] private string m_preferedAssetBundlesVersion = null;
	[SerializeField] private HeadWindData m_headWindConditions = new HeadWindData();

	private List<Step> m_steps = new List<Step>();
	private int m_currentSchool;
	private bool m_hasOverride;
	private StateData m_overrideState;
	private HeadWindData m_overrideHeadWind;

	public int[] mission_finished_list = new int[SCHOOL_COUNT];
	public int unlocked_mission = 1;
	public int selected_mission = 1;
	public bool onNextLoadingOpenOBRARENWindow;
	public bool wasInMissionLobbyTest;

	public bool allowHeadToWind;
	public bool displayVMG;
	public bool IA_turnLeftOrder;
	public GameObject Boat_IA_Accessor;

	public FSM StateMachine { get; private set; }
	public CoroutineProxy CoroutineProxy { get; private set; }
	public HeadWindData HeadWindConditions { get; private set; }
	public GameConfig CurrentGameConfig { get; set; }
	public BoatConfig NewBoatConfig { get; set; }
	public BoatConfig BoatConfig_IA { get; private set; }
	public int TutoLegIndex { get; set; }
	public bool IsRunning { get; private set; }
	public bool SandboxMode { get; private set; }

	public string PreferedAssetBundlesVersion { get { return m_preferedAssetBundlesVersion; } }

	public bool HasBeenDone
	{
		get { return PlayerPrefs.GetInt(PREFS_DONE, 0) == 1 || mission_finished_list[0] == 1; }
	}

	public bool ShouldHideStartLine
	{
		get
		{
			StateTutoBase state = StateMachine.CurrentState as StateTutoBase;
			return state != null && state.ShouldHideStartLine;
		}
	}

	protected override void OnAwake()
	{
		StateMachine = new FSM();
		CoroutineProxy = GetComponent<CoroutineProxy>();
		if (CoroutineProxy == null)
		{
			CoroutineProxy = gameObject.AddComponent<CoroutineProxy>();
		}
		HeadWindConditions = m_headWindConditions != null ? m_headWindConditions : new HeadWindData();
		BoatConfig_IA = new BoatConfig();
		StateMachine.SignalOnStateChanged += _OnStateChanged;
		_LoadProgress();
	}

	private void Update()
	{
		if (IsRunning)
		{
			StateMachine.Update();
		}
	}

	private void OnApplicationPause(bool isPaused)
	{
		StateMachine.IsPaused = isPaused;
		if (isPaused)
		{
			_SaveProgress();
		}
	}

	private void OnApplicationQuit()
	{
		_SaveProgress();
	}

	#region Launch

	/// <summary>
	/// Starts the race tutorial, or the sandbox with the config given to OverrideConfig.
	/// </summary>
	public void Launch(string preferedAssetBundlesVersion = null, bool isFromLaunchTutorial = false, bool sandboxMode = false)
	{
		if (!string.IsNullOrEmpty(preferedAssetBundlesVersion))
		{
			m_preferedAssetBundlesVersion = preferedAssetBundlesVersion;
		}
		List<Step> steps;
		if (sandboxMode)
		{
			steps = _MakeSteps(new[] { new[] { m_hasOverride ? m_overrideState : TutorialLessons.Sandbox } });
		}
		else
		{
			NewBoatConfig = null;
			steps = _MakeSteps(TutorialLessons.Tutorial);
		}
		m_currentSchool = 0;
		_Start(new StateTutoLoading(LOADING_STATE), steps, isFromLaunchTutorial, sandboxMode);
	}

	/// <summary>
	/// Starts sailing-school lesson number school (1 to 10).
	/// </summary>
	public void LaunchSchool(int school)
	{
		State loader = _MakeSchoolLoader(school);
		if (loader == null)
		{
			Debug.LogError("[TutorialManager] No sailing school lesson " + school);
			return;
		}
		m_currentSchool = school;
		selected_mission = school;
		wasInMissionLobbyTest = true;
		NewBoatConfig = null;
		_Start(loader, _MakeSteps(TutorialLessons.Schools[school - 1]), false, false);
	}

	/// <summary>
	/// Plays the current lesson again from its first step, or the selected one outside a lesson.
	/// </summary>
	public void RestartWholeMission()
	{
		LaunchSchool(m_currentSchool > 0 ? m_currentSchool : Mathf.Clamp(selected_mission, 1, SCHOOL_COUNT));
	}

	/// <summary>
	/// Sails the race course built in the race editor with the chosen boat, then returns to the
	/// editor.
	/// </summary>
	public void LaunchRaceCourseTest(StateTutoLoading.OverrideRaceCourse overrideRaceCourse, GSBoatConfig overrideBoatConfig, StateTutoLoading.OverrideBoatStart overrideBoatStart, string preferedAssetBundlesVersion = null)
	{
		if (!string.IsNullOrEmpty(preferedAssetBundlesVersion))
		{
			m_preferedAssetBundlesVersion = preferedAssetBundlesVersion;
		}
		m_currentSchool = 0;
		_Start(new StateTutoLoading(LOADING_STATE, overrideRaceCourse, overrideBoatConfig, overrideBoatStart), _MakeSteps(TutorialLessons.RaceCourseTest), false, false);
	}

	/// <summary>
	/// The next sandbox launch plays this step with these head wind conditions.
	/// </summary>
	public void OverrideConfig(StateData state, HeadWindData headWindData)
	{
		m_hasOverride = !string.IsNullOrEmpty(state.Name);
		m_overrideState = state;
		m_overrideHeadWind = headWindData;
	}

	#endregion

	#region Steps

	public StateData? GetData(int index)
	{
		if (index < 0 || index >= m_steps.Count)
			return null;
		return m_steps[index].Data;
	}

	public void SkipCurrentState()
	{
		StateTutoBase state = StateMachine.CurrentState as StateTutoBase;
		if (state != null)
		{
			state.Skip();
		}
	}

	public void Quit()
	{
		StateTutoBase state = StateMachine.CurrentState as StateTutoBase;
		if (state != null)
		{
			state.Quit();
		}
	}

	/// <summary>
	/// Called by the loading states when no step is left or the player quits: the tutorial stops
	/// running and progress is saved.
	/// </summary>
	public void OnDone(bool success, bool isForcedQuit, bool isFromLaunchTutorial = false)
	{
		if (!IsRunning)
			return;

		StateTutoBase last = StateMachine.PrevState as StateTutoBase;
		bool isFinished = success && (!isForcedQuit || (last != null && last.Index >= m_steps.Count - 1));

		IsRunning = false;
		m_currentSchool = 0;
		IA_turnLeftOrder = false;
		Boat_IA_Accessor = null;
		CurrentGameConfig = null;
		PlayerPrefs.SetInt(PREFS_DONE, 1);
		_SaveProgress();

		if (OnTutorialGlobalEvent != null)
		{
			OnTutorialGlobalEvent(isFinished ? TutorialGlobalState.FINISH : TutorialGlobalState.SKIP);
		}
	}

	/// <summary>
	/// Reads the step's game config (an XML GameConfig under StreamingAssets) on the next frame. A
	/// boat chosen in the sandbox replaces the file's boat unless tutorial is set.
	/// </summary>
	public void LoadGameConfig(string fileName, Action<bool> onDone, bool tutorial = false)
	{
		StartCoroutine(_LoadGameConfig(fileName, onDone, tutorial));
	}

	#endregion

	#region Progress

	/// <summary>
	/// Sets the lessons' progress from the school level kept on the account: every lesson up to it
	/// is finished and the next one is unlocked and selected.
	/// </summary>
	public void ResetTutorialFinishedStep(int schoolLevel)
	{
		int level = Mathf.Clamp(schoolLevel, 0, SCHOOL_COUNT);
		for (int i = 0; i < SCHOOL_COUNT; i++)
		{
			mission_finished_list[i] = i < level ? 1 : 0;
		}
		unlocked_mission = Mathf.Clamp(level + 1, 1, SCHOOL_COUNT);
		selected_mission = unlocked_mission;
		_SaveProgress();

		if (OnResetTutorialEvent != null)
		{
			OnResetTutorialEvent();
		}
	}

	private void _LoadProgress()
	{
		for (int i = 0; i < SCHOOL_COUNT; i++)
		{
			mission_finished_list[i] = PlayerPrefs.GetInt(PREFS_FINISHED + i, 0);
		}
		unlocked_mission = PlayerPrefs.GetInt(PREFS_UNLOCKED, 1);
		selected_mission = PlayerPrefs.GetInt(PREFS_SELECTED, 1);
	}

	private void _SaveProgress()
	{
		for (int i = 0; i < SCHOOL_COUNT; i++)
		{
			PlayerPrefs.SetInt(PREFS_FINISHED + i, mission_finished_list[i]);
		}
		PlayerPrefs.SetInt(PREFS_UNLOCKED, unlocked_mission);
		PlayerPrefs.SetInt(PREFS_SELECTED, selected_mission);
		PlayerPrefs.Save();
	}

	#endregion

	#region Private

	private void _Start(State loader, List<Step> steps, bool isFromLaunchTutorial, bool sandboxMode)
	{
		StateMachine.Clear();
		CoroutineProxy.StopAllCoroutines();

		m_steps = steps;
		SandboxMode = sandboxMode;
		HeadWindConditions = (sandboxMode && m_overrideHeadWind != null) ? m_overrideHeadWind : m_headWindConditions;
		HeadWindConditions.Reset();
		CurrentGameConfig = null;
		BoatConfig_IA = new BoatConfig();
		Boat_IA_Accessor = null;
		IA_turnLeftOrder = false;
		TutoLegIndex = 0;
		IsRunning = true;

		_SetServerSettings();

		StateMachine.AddState(loader);
		for (int i = 0; i < m_steps.Count; i++)
		{
			StateTutoBase state = _MakeState(m_steps[i], i);
			if (state != null)
			{
				state.IsFromLaunchTutorial = isFromLaunchTutorial;
				StateMachine.AddState(state);
			}
		}

		if (OnTutorialGlobalEvent != null)
		{
			OnTutorialGlobalEvent(TutorialGlobalState.START);
		}

		StateMachine.ChangeState(LOADING_STATE, new StateTutoBase.Args(0, true, false), true);
	}

	private StateTutoBase _MakeState(Step step, int index)
	{
		Type type = string.IsNullOrEmpty(step.Data.Name) ? null : Type.GetType(step.Data.Name);
		if (type == null || !typeof(StateTutoBase).IsAssignableFrom(type))
		{
			Debug.LogError("[TutorialManager] Unknown tutorial state " + step.Data.Name);
			return null;
		}
		return (StateTutoBase)Activator.CreateInstance(type, step.Data, index, step.LegIndex, this);
	}

	private static List<Step> _MakeSteps(StateData[][] legs)
	{
		var steps = new List<Step>();
		for (int leg = 0; leg < legs.Length; leg++)
		{
			for (int i = 0; i < legs[leg].Length; i++)
			{
				steps.Add(new Step { Data = legs[leg][i], LegIndex = leg });
			}
		}
		return steps;
	}

	private static State _MakeSchoolLoader(int school)
	{
		switch (school)
		{
			case 1: return new StateTutoLoadingSchool1(LOADING_STATE);
			case 2: return new StateTutoLoadingSchool2(LOADING_STATE);
			case 3: return new StateTutoLoadingSchool3(LOADING_STATE);
			case 4: return new StateTutoLoadingSchool4(LOADING_STATE);
			case 5: return new StateTutoLoadingSchool5(LOADING_STATE);
			case 6: return new StateTutoLoadingSchool6(LOADING_STATE);
			case 7: return new StateTutoLoadingSchool7(LOADING_STATE);
			case 8: return new StateTutoLoadingSchool8(LOADING_STATE);
			case 9: return new StateTutoLoadingSchool9(LOADING_STATE);
			case 10: return new StateTutoLoadingSchool10(LOADING_STATE);
		}
		return null;
	}

	/// <summary>
	/// Without settings from the server (offline), the tutorial runs on the cached ones or the
	/// defaults, given to the game manager as tutorial settings.
	/// </summary>
	private void _SetServerSettings()
	{
		GameManager gameManager = Singleton<GameManager>.Instance;
		if (gameManager == null || gameManager.ServerSettingsResponse != null)
			return;

		SerializableServerSettings settings = gameManager.LocalStorage != null ? gameManager.LocalStorage.LoadObject<SerializableServerSettings>("SerializableServerSettings") : null;
		if (settings == null)
		{
			settings = new SerializableServerSettings().FromDefault();
		}
		gameManager.SetServerSettings(settings, false, true);
	}

	private IEnumerator _LoadGameConfig(string fileName, Action<bool> onDone, bool tutorial)
	{
		yield return null;

		GameConfig config = null;
		string path = string.IsNullOrEmpty(fileName) ? null : Path.Combine(Application.streamingAssetsPath, fileName);
		if (path != null && File.Exists(path))
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(path))
				{
					config = new XmlSerializer(typeof(GameConfig)).Deserialize(reader) as GameConfig;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("[TutorialManager] Could not read game config " + path + ": " + e.Message);
			}
		}
		else
		{
			Debug.LogError("[TutorialManager] No game config at " + path);
		}

		if (config != null && config.Boat != null)
		{
			if (!tutorial && NewBoatConfig != null)
			{
				config.Boat = NewBoatConfig;
			}
			CurrentGameConfig = config;
			BoatConfig_IA = _CopyBoatConfig(config.Boat);
		}
		else
		{
			config = null;
		}

		if (onDone != null)
		{
			onDone(config != null);
		}
	}

	private static BoatConfig _CopyBoatConfig(BoatConfig boatConfig)
	{
		using (var reader = new StringReader(GameConfigSerializer.ToXML(boatConfig)))
		{
			return new XmlSerializer(typeof(BoatConfig)).Deserialize(reader) as BoatConfig;
		}
	}

	private void _OnStateChanged(State prevState, State currentState)
	{
		StateTutoBase state = currentState as StateTutoBase;
		if (state != null && TutorialUI.Instance != null)
		{
			TutorialUI.Instance.Setup(state.AllowCameraChange, !SandboxMode);
		}
	}

	#endregion
}
