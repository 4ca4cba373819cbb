/*
 * Turns keyboard key events and on-screen button states into sailing commands for the local boat,
 * and gates most of them on EnableUserInput, which checks whether the local user may act right
 * now. Each frame, Update polls the configured KeyEvents and routes them through Toggle and the
 * TryTo methods. Those methods set command properties whose setters refuse true while input is
 * disabled. Sail changes share one timer: TryToChangeSail starts it, Update advances it and
 * reports progress, and it returns to -1 once the displayed sail matches the requested one. The
 * auto best VMG flag is cleared whenever a gameplay scene loads.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class InputManager : PlayerPrefsManager<InputManager> {
    #region Properties

    /// <summary>
    /// Held states of the on-screen left, right and panic buttons, combined with the matching key
    /// events in GetInput.
    /// </summary>
    private bool uiLeft;
    private bool uiRight;
    private bool uiPanic;
    private bool m_autoTackingCommand;
    private bool m_switchingSailCommand;
    private bool m_trimCommand;

    /// <summary>
    /// Listeners are notified only on a real change, so assigning the current value again fires
    /// nothing.
    /// </summary>
    public bool AutoBestVMGEnabled {
        get { return autoBestVMGEnabled; }
        set {
            if (autoBestVMGEnabled != value) {
                autoBestVMGEnabled = value;
                OnAutoBestVMGToggled?.Invoke(autoBestVMGEnabled);
            }
        }
    }


    [SerializeField] private bool autoBestVMGEnabled;
    public Action<bool> OnAutoBestVMGToggled;

    /// <summary>
    /// True is stored only when input and gennaker use are allowed, and the local boat's displayed
    /// state exists. The current sail must also already match the requested one, so no switch is
    /// pending, and the timer must be idle at -1. For example, IsInGennaker false with
    /// SailSwitchToGennaker true means a switch is still in flight, so the request is refused.
    /// </summary>
    public bool SwitchingSailCommand {
        get { return m_switchingSailCommand; }
        set {
            if (!value) {
                m_switchingSailCommand = false;
            } else if (EnableUserInput
                && SailTypeEnabled
                && Singleton<UsersManager>.Instance.LocalUser != null
                && Singleton<UsersManager>.Instance.LocalUser.BoatData != null
                && Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState != null
                && Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker == Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Action.SailSwitchToGennaker
                && sailChangeTimer <= -1f) {
                m_switchingSailCommand = true;
            } else {
                m_switchingSailCommand = false;
            }
        }
    }

    /// <summary>
    /// False is always accepted, while true is replaced by the current EnableUserInput result.
    /// </summary>
    public bool AutoTackingCommand {
        get { return m_autoTackingCommand; }
        set {
            if (!value) {
                m_autoTackingCommand = false;
            } else {
                m_autoTackingCommand = EnableUserInput;
            }
        }
    }

    public bool TrimCommand {
        get { return m_trimCommand; }
        set {
            if (!value) {
                m_trimCommand = false;
            } else {
                m_trimCommand = EnableUserInput;
            }
        }
    }

    [Header("Settings")]
    [SerializeField] private KeyEvent sailType = new KeyEvent();
    [SerializeField] private KeyEvent sailTrim = new KeyEvent();
    [SerializeField] private KeyEvent sailUntrim = new KeyEvent();
    [SerializeField] private KeyEvent sailTacking = new KeyEvent();
    [SerializeField] private KeyEvent sailAutoBestVMG = new KeyEvent();

    [SerializeField] private KeyEvent showTooltips = new KeyEvent();

    [SerializeField] private KeyEvent left = new KeyEvent();
    [SerializeField] private KeyEvent right = new KeyEvent();
    [SerializeField] private KeyEvent panic = new KeyEvent();
    [SerializeField] private KeyEvent toggleCameraUp = new KeyEvent();
    [SerializeField] private KeyEvent toggleCameraDown = new KeyEvent();
    /// <summary>
    /// Millisecond threshold that IsTapDelayPassed compares keyDownTime against.
    /// </summary>
    [SerializeField] private double maxTapDurationInMs = 200;
    private long keyDownTime = -1;
    /// <summary>
    /// Uses the boat setup's switch time when all managers and the setup exist, and multiplies it
    /// by the boat modification's ratio once the race state reaches Racing. Example:
    /// SailSwitchTimeS 4 and ratio 0.5 give 4 s before the race and 2 s during it. Otherwise it
    /// falls back to the serialized value.
    /// </summary>
    public float SailChangeDuration {
        get {
            if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null
                && Singleton<BoatStatesManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser.BoatData != null
                && Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup != null && Singleton<GameplayManager>.Instance != null) {
                return (Singleton<GameplayManager>.Instance.RaceState < AlvaRen.Common.Protocol.RaceStateIDs.Racing) ?
                    Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup.Sails.SailSwitchTimeS :
                    Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup.Sails.SailSwitchTimeS * Singleton<BoatStatesManager>.Instance.GetBoatModification(Singleton<UsersManager>.Instance.LocalUser.Id).SailSwitchTimeRatio;
            }
            return sailChangeDuration;
        }
    }
    [SerializeField] private UnityEvent onToggleSailType = new UnityEvent();
    [SerializeField] private UnityEvent onToggleEase = new UnityEvent();
    [SerializeField] private UnityEvent onToggleTack = new UnityEvent();
    [SerializeField] private float sailChangeDuration = 2f;
    /// <summary>
    /// -1 means idle, and any value of 0 or more is the seconds elapsed in a sail switch.
    /// </summary>
    private float sailChangeTimer = -1f;

    [SerializeField] UnityEvent onToggleCamera = new UnityEvent();
    /// <summary>
    /// Forwards subscriptions to the serialized UnityEvent, so inspector listeners and code
    /// listeners share one invocation list.
    /// </summary>
    public event UnityAction OnToggleCamera {
        add {
            onToggleCamera.AddListener(value);
        }
        remove {
            onToggleCamera.RemoveListener(value);
        }
    }
    public void ToggleCamera() {
        onToggleCamera.Invoke();
    }
    #endregion

    protected override void OnAwake() {
        GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
        base.OnAwake();
    }

    /// <summary>
    /// Left and right are always cleared, but SetUiPanic(false) only takes effect while input is
    /// enabled.
    /// </summary>
    private void _OnGameplaySceneLoaded() {
        SetUiLeft(false);
        SetUiRight(false);
        SetUiPanic(false);
        SetAutoBestVMG();
    }

    protected override void OnLoad() {
    }

    protected override void OnSave() {
    }

    public UnityEvent OnTryToChangeSail = new UnityEvent();
    private SoundPlayer playerHoistSpi = null;

    /// <summary>
    /// The setter decides whether the switch may start. On success the lowering or hoisting sound
    /// is chosen from the current sail, and its handle is kept so Update can stop it. The timer
    /// starts at 0.001 so it counts as active, and this also blocks further requests because the
    /// setter needs the timer at -1.
    /// </summary>
    public void TryToChangeSail() {
        var command = true;

        SwitchingSailCommand = command;

        if (SwitchingSailCommand) {
            if (sailChangeTimer < 0) {
                if (Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker) {
                    playerHoistSpi = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.SpiDn, Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject.transform, true);
                } else {
                    playerHoistSpi = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.HoistSpi, Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject.transform, true);
                }

                sailChangeTimer = 0.001f;

                OnTryToChangeSail?.Invoke();
            }
        }
    }

    public void TryToTrimSails(bool trim) {
        TrimCommand = trim;
    }

    public void TryToEnableAutoTack(bool enable) {
        // The tacking sound plays only when enabling while InputsManager reports no auto tack
        // already running, so repeated presses do not replay it.
        if (enable && Singleton<InputsManager>.Instance != null && !Singleton<InputsManager>.Instance.IsAutoTacking) {
            Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Tacking, Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject.transform, true);
        }

        AutoTackingCommand = enable;
    }

    public void TryToToggleAutoBestVMG() {
        // Flips the flag only when the player owns the AUTO_BEST_VMG helper or a sandbox tutorial
        // is running. Otherwise the flag is forced off, so pressing the key without the helper
        // also clears an earlier enabled state.
        if (EnableUserInput && (Singleton<NavigationHelpManager>.Instance.HasNavHelper(NavHelpType.AUTO_BEST_VMG) || (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning && TutorialManager.Instance.SandboxMode))) {
            AutoBestVMGEnabled = !AutoBestVMGEnabled;
        } else {
            AutoBestVMGEnabled = false;
        }
    }

    /// <summary>
    /// Observation mode returns true before any user checks. Input is refused when there is no
    /// local user, while the logged-twice popup is visible, or once the user has finished, been
    /// disqualified or been removed.
    /// </summary>
    public bool EnableUserInput {
        get {
            if (NetworkManager.Instance != null && NetworkManager.Instance.GameMode == NetworkManager.Mode.Observation) {
                return true;
            }
    
            if (UsersManager.Instance == null)
                return false;

            User localUser = UsersManager.Instance.LocalUser;

            if (localUser == null)
                return false;

            if (LoggedTwicePopupDialog.Instance.Visible) {
                return false;
            }

            switch (localUser.UserRuleState) {
                case AlvaRen.Common.Protocol.UserStateIDs.Finished:
                case AlvaRen.Common.Protocol.UserStateIDs.Disqualified:
                case AlvaRen.Common.Protocol.UserStateIDs.Removed:
                    return false;
                default:
                    return true;
            }
        }
    }

    public bool SailTypeEnabled {
        // Also requires the level's boat to carry a gennaker.
        get { return EnableUserInput && GameplayManager.Instance.LevelConfig != null && GameplayManager.Instance.LevelConfig.Boat.Sails.HasGennaker ? true : false; }
    }

    /// <summary>
    /// Nothing happens while input is disabled. Tack invokes its event and then requests auto
    /// tacking, and enum values without a case are ignored.
    /// </summary>
    public void Toggle(InputToggle toggle) {
        if (EnableUserInput == false)
            return;

        switch (toggle) {
            case InputToggle.SailType:
                if (SailTypeEnabled)
                    onToggleSailType.Invoke();
                break;

            case InputToggle.Ease:
                onToggleEase.Invoke();
                break;

            case InputToggle.Tack:
                onToggleTack.Invoke();
                TryToEnableAutoTack(true);
                break;


            case InputToggle.Camera:
                ToggleCamera();
                break;
        }
    }

    public void SetUiLeft(bool on) {
        // Releasing is always allowed so a button cannot stay held after input is disabled, while
        // pressing needs input enabled.
        if (EnableUserInput || !on) {
            uiLeft = on;
        }
    }

    public void SetUiRight(bool on) {
        if (EnableUserInput || !on) {
            uiRight = on;
        }
    }

    public void SetUiPanic(bool on) {
        // Unlike left and right, panic changes in either direction only while input is enabled.
        if (EnableUserInput) {
            uiPanic = on;
        }
    }

    public void SetAutoBestVMG() {
        if (AutoBestVMGEnabled) {
            AutoBestVMGEnabled = false;
        }
    }

    /// <summary>
    /// Panic also needs isInPanic, so a held panic key with isInPanic false returns false.
    /// </summary>
    public bool GetInput(InputType type, bool isInPanic = false) {
        if (EnableUserInput == false)
            return false;

        switch (type) {
            case InputType.Left:
                return uiLeft || left.IsCurrentEvent();

            case InputType.Right:
                return uiRight || right.IsCurrentEvent();

            case InputType.Panic:
                return (uiPanic || panic.IsCurrentEvent()) && isInPanic;

            default:
                return false;
        }
    }

    public bool IsTapDelayPassed {
        get {
            // With keyDownTime at -1 and the default threshold of 200, this is false.
            return (keyDownTime > maxTapDurationInMs);
        }
    }

    public UnityEventFloat onToggleSailPercentage = new UnityEventFloat();
    public UnityEvent onChangeSailType = new UnityEvent();

    #region Tooltips
    private Tooltips tooltips;

    public void RegisterTooltips(Tooltips tooltips) {
        // A second registration logs a warning but still replaces the earlier tooltips.
        if (this.tooltips != null) {
            Debug.LogWarning("Tooltips already registered!", this);
        }
        this.tooltips = tooltips;
    }

    public void UnregisterTooltips() {
        tooltips = null;
    }
    #endregion

    #region Updates
    /// <summary>
    /// Keys are checked independently, so several can fire in one frame. If trim and untrim are
    /// both pressed, untrim runs last and TrimCommand ends false.
    /// </summary>
    private void Update() {
        if (EnableUserInput) {
            if (toggleCameraDown.IsCurrentEvent() || toggleCameraUp.IsCurrentEvent())
                ToggleCamera();

            if (tooltips != null) {
                if (showTooltips.IsCurrentEvent())
                    tooltips.Switch();
            }

            if (sailType.IsCurrentEvent())
                Toggle(InputToggle.SailType);

            if (sailTacking.IsCurrentEvent())
                Toggle(InputToggle.Tack);

            if (sailAutoBestVMG.IsCurrentEvent()) {
                TryToToggleAutoBestVMG();
            }

            if (sailTrim.IsCurrentEvent())
                TryToTrimSails(true);

            if (sailUntrim.IsCurrentEvent())
                TryToTrimSails(false);

            // Progress is the elapsed time over the duration, for example 1 s into a 2 s switch
            // reports 0.5.
            if (sailChangeTimer >= 0f) {
                sailChangeTimer += Time.deltaTime;

                onToggleSailPercentage.Invoke(sailChangeTimer / SailChangeDuration);

                if (sailChangeTimer >= SailChangeDuration) {
                    // While the displayed state has not caught up, the method returns with the
                    // timer still running, so progress keeps being reported past 1 each frame
                    // until the states match.
                    if (Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker != Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Action.SailSwitchToGennaker)
                        return;

                    sailChangeTimer = -1f;
                    onChangeSailType?.Invoke();

                    Singleton<SoundsManager>.Instance.StopSound(playerHoistSpi);

                    // The pop sound plays only after the gennaker has been dropped, and only if
                    // the boat object exists.
                    if (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker && Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject != null) {
                        Singleton<SoundsManager>.Instance.PlaySound(SoundAction.SpiPop, Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject.transform, true);
                    }
                }
            }
        }
    }
    #endregion

    #region Exit
    /// <summary>
    /// Saves the managers, then waits 0.6 s. Outside the editor, killing the process ends it before
    /// Application.Quit is reached, so in the editor only Application.Quit runs.
    /// </summary>
    private IEnumerator Exit() {
        Debug.LogWarning("Bye!");
        GameManager.Instance.ForceSaveManagers();

        yield return new WaitForSeconds(0.6f);

        if (!Application.isEditor) {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        Application.Quit();
    }
    #endregion
}
