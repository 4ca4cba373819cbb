/*
 * Base step of the tutorial state machine. The constructor copies the step data and resets timers;
 * Begin takes the start delay, publishes the leg index, optionally checks buoys and calls
 * _StartScenario, which subclasses override and which must end by setting m_isStarted. Update then
 * watches success, failure, head wind and the step timer, and _OnDone either reloads the same
 * tutorial index or sends StateTutoLoading the next one; End saves progress and resets.
 */
using UnityEngine;
using System;

public class StateTutoBase : State
{
    /// <summary>
    /// When true, End stores m_tutoIndex in PlayerPrefs as progress, never lowering a stored value.
    /// </summary>
    public bool IsFromLaunchTutorial;

	public bool ShouldHightLightStarLine { get; protected set; }

	public bool ShouldHideStartLine { get; protected set; }

	public bool AllowCameraChange { get; protected set; }

	public bool IsDefaultStart { get; protected set; }

	protected int m_tutoIndex;

	public int Index { get { return m_tutoIndex; } }

    protected int m_legIndex;
    
    public int LegIndex { get { return m_legIndex; } }
    
    public TutorialManager.StateData m_stateData;

    protected bool m_isStarted;

	protected float m_remainingTimeS;

	protected float m_remainingValidationTimeS;

	protected float m_startDelayS = 1.0f;

    protected TutorialManager m_manager;

    protected bool m_hasSucceeded;

    protected bool m_hasFailed;

    protected bool m_shouldVerifyBuoysState = true;

    public StateTutoBase(TutorialManager.StateData stateData, int tutoIndex, int legIndex, TutorialManager manager, string name = null, bool shouldVerifyBuoysState = true)
        : base(name)
    {
        m_stateData = stateData;
        m_tutoIndex = tutoIndex;
        m_legIndex = legIndex;
        m_manager = manager;
        m_shouldVerifyBuoysState = shouldVerifyBuoysState;

        AllowCameraChange = m_stateData.CanChangeCamera;
        IsDefaultStart = m_stateData.IsDefaultStart;
        // Runs any derived _Reset override before the derived constructor body; its collider
        // fields are still null then, so only the shared resets take effect.
        _Reset();
    }

    public override void Begin(object arg = null)
    {
        // The argument must be a boxed float: a null or a boxed int fails this unboxing cast.
        m_startDelayS = (float)arg;

        _CheckUI();
			
		TutorialManager.Instance.TutoLegIndex = m_legIndex + 1;

        if (m_shouldVerifyBuoysState) {
            Singleton<GameplayManager>.Instance.VerifyBuoysStates(m_legIndex, false, false, true);
        }
        
        _StartScenario();
    }

    public override void End()
    {
		if (IsFromLaunchTutorial)
		{
			// The -1 default lets tutorial index 0 be saved on a first run; finishing index 2
			// after 3 was stored leaves 3.
			if (PlayerPrefs.GetInt("OBRAREN_TutorialIndex", -1) < m_tutoIndex)
			{
				PlayerPrefs.SetInt("OBRAREN_TutorialIndex", m_tutoIndex);
				PlayerPrefs.Save();
			}
		}

        _Reset();
    }

    public override void Update()
    {
        if (!m_isStarted)
            return;

		// Relies on enum order: validation types from SucceedAndNoFail upward wait
		// ValidationDelayS after success, then finish with the validation sound; returning here
		// skips failure, head wind and timeout checks during that wait.
		if (m_stateData.ValidationType >= TutorialManager.ValidationType.SucceedAndNoFail && m_hasSucceeded)
		{
			m_remainingValidationTimeS -= Time.deltaTime;
			if (m_remainingValidationTimeS <= 0.0f)
			{
				_OnDone(false, true);
			}
			return;
		}

		if (m_hasFailed)
		{
			// Clearing m_isStarted makes this branch run once; the panel then calls _OnFailure,
			// which replays the step.
			m_isStarted = false;
			if (TutorialHightlightRedThumb.Instance != null)
			{
				TutorialHightlightRedThumb.Instance.Show();
			}
            Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Penalty, null, true, 1f);
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get("tutorial_base_panel_failure", string.Empty, "<color=#ff0000ff>Oups</color>, c'est raté...\nAllez, réessaie!"), _OnFailure, 0f, 5f);
		}
		else if (m_manager.HeadWindConditions.Check(Time.deltaTime, true) && !TutorialManager.Instance.allowHeadToWind)
        {
            // HEAD WIND ISSUE (= "Restuck" face au vent)
            m_isStarted = false;
            // Reached when HeadWindConditions.Check, called every frame before the allow flag is
            // read, reports true; the panel then calls _OnStuckHeadWind to schedule a replay.
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get("tutorial_base_panel_stuck", string.Empty, "Attention! Evite de rester <b>face au vent</b>, tu risques de <color=#ff0000ff>ne plus pouvoir avancer</color>!\nReprenons"), _OnStuckHeadWind, 0f, 0f);
        }
        else
        {
            // A negative duration disables the timer, so only success, failure, head wind, skip or
            // quit end the step.
            if (m_stateData.DurationS < 0f)
                return;

            m_remainingTimeS -= Time.deltaTime;
            if (m_remainingTimeS <= 0.0f)
            {
                // On timeout, PlayerAction steps replay the same index; other types advance to the
                // next index without the sound.
                if (m_stateData.ValidationType == TutorialManager.ValidationType.PlayerAction)
                {
                    _OnDone(true);
                }
                else
                {
                    _OnDone();
                }
            }
        }
    }

    public void Skip()
    {
        _OnDone(false, false, true);
    }

    public void Quit()
    {
        _OnDone(false, false, false, true);
    }

    protected virtual void _Reset()
    {
        m_isStarted = false;
        m_hasFailed = false;
        m_hasSucceeded = false;
        m_remainingTimeS = m_stateData.DurationS;
        m_remainingValidationTimeS = m_stateData.ValidationDelayS;
        ShouldHightLightStarLine = m_stateData.ShouldHightLightStartLineByDefault;
        ShouldHideStartLine = m_stateData.ShouldHideStartLineByDefault;
        // Stopping the proxy's coroutines also cancels a head wind replay still waiting in
        // DelayedCall.
        m_manager.CoroutineProxy.StopAllCoroutines();
        m_manager.HeadWindConditions.Reset();

        // A Timout step without a positive duration is downgraded to None inside m_stateData
        // itself, so the change outlives this reset.
        if (m_stateData.ValidationType == TutorialManager.ValidationType.Timout && m_stateData.DurationS <= 0)
        {
            m_stateData.ValidationType = TutorialManager.ValidationType.None;
        }
    }

    protected virtual void _CheckUI()
    {
        if (TutorialUI.Instance == null)
            return;
    }

    protected virtual void _StartScenario()
    {
        m_isStarted = true;
    }

    protected virtual void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
		// Loads the next tutorial index; _OnDone passes a forced reload only on Skip.
		FSM.ChangeState("StateTutoLoading", new Args(m_tutoIndex + 1, shouldForceSceneReload, isQuit), false);
    }
		
    protected void _ReplayScenario()
    {
		FSM.ChangeState("StateTutoLoading", new Args(m_tutoIndex, true), false);
    }

    private void _OnStuckHeadWind()
    {
        m_remainingTimeS = -1f;

        m_manager.CoroutineProxy.DelayedCall(
            _ReplayScenario,
            m_manager.HeadWindConditions.CoolDownTimeInSeconds
        );
    }

    private void _OnFailure()
    {
        _OnDone(true);
    }

    public struct Args
    {
		public int Index;
		public bool ShouldForceSceneLoad;
		public bool ShouldForceQuit;

		public Args(int index, bool shouldForceSceneLoad, bool shouldForceQuit = false)
		{
			Index = index;
			ShouldForceSceneLoad = shouldForceSceneLoad;
			ShouldForceQuit = shouldForceQuit;
		}
    }

    private void _OnDone(bool shouldReplay = false, bool shouldPlayValidationSound = false, bool isSkip = false, bool isQuit = false)
    {
		// Skip and quit override replay and sound: Skip() reaches _EndScenario(true, false), which
		// sends Args(index + 1, true, false).
		if (isSkip || isQuit)
		{
			shouldReplay = false;
			shouldPlayValidationSound = false;
		}

		if (shouldPlayValidationSound)
		{
			Singleton<SoundsManager>.Instance.PlaySound(SoundAction.LegOK, null, true, 1f);
		}

		m_isStarted = false;
        
        if (shouldReplay)
        {
            _ReplayScenario();
        }
        else
        {
			_EndScenario(isSkip, isQuit);
        }
    }
}
