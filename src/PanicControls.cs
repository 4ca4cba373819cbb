/*
 * Shows a panic button while the local boat's recent motion looks like panic, and passes the
 * player's panic choice to the input layer. Once Start finds the local user, Check runs on a
 * repeating timer. Each run adds the boat's displayed state to a fixed-size history and asks
 * PanicModeHelper to judge it. The button can appear only during a race after the start delay, or
 * in a running tutorial. Update forwards the panic request to InputManager every frame, and a
 * click stays latched until the button is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;

/// <summary>
/// Specific class for panic controls, could be generalized to handle urgent controls.
/// </summary>
public class PanicControls : MonoBehaviour
{
	#region Private vars

    [SerializeField]
    private Button panicButton;
    [SerializeField]
    private Image panicImage;
    [SerializeField]
    private Animator panicAnimator;

    [SerializeField]
    private PanicModeHelper panicHelper;

    private User localUser;

    /// <summary>
    /// Holds maxLength samples, one per Check, so the helper sees about timeSpanCheckedInSeconds of
    /// history.
    /// </summary>
    private FixedSizedQueue<BoatState> lastBoatStates;
    private int maxLength;
    private float lastPanicModeTime;
    private float lastPanicClickTime;
    private bool hasClicked;
    private bool _isInPanicMode;

    private SoundPlayer soundPanic;
    private InputManager inputManager;

    #endregion

    #region Configurable Fields

    [Header("Panic mode trigger parameters")]
    [SerializeField]
    private int timeSpanCheckedInSeconds = 7;
    [SerializeField]
    private float timesCheckedPerSecond = 2;
    [SerializeField]
    [Range(0,30)]
    private int enableTimeAfterStartInSeconds = 5;
    [SerializeField]
    private int buttonHideDelay = 1;

    private bool currentButtonMode = true;

    #endregion

    #region Accessors

    /// <summary>
    /// Setting this also mirrors the value to InputsManager when that instance exists.
    /// </summary>
    private bool isInPanicMode {
        get {
            return _isInPanicMode;
        }
        set {
            _isInPanicMode = value;
            if (InputsManager.Instance != null)
                InputsManager.Instance.IsPanicModeOn = _isInPanicMode;
        }
    }

    private bool canShowbutton {
        get {
            if (((GameplayManager.Instance != null && GameplayManager.Instance.RaceState == RaceStateIDs.Racing && GameplayManager.Instance.RaceTimeSeconds >= enableTimeAfterStartInSeconds) || 
                (TutorialManager.Instance && TutorialManager.Instance.IsRunning)))
                return true;
            return false;
        }
    }

    #endregion

    #region Monobehaviour functions

    void Awake() {
        // Sample count for the checked window: 7 seconds at 2 checks per second gives 14, and at
        // 1.5 per second, 10.5 rounds up to 11.
        maxLength = Mathf.CeilToInt(timeSpanCheckedInSeconds * timesCheckedPerSecond);
        lastBoatStates = new FixedSizedQueue<BoatState>(maxLength);
        panicButton.onClick.AddListener(OnPanicClick);

        inputManager = InputManager.Instance;
    }

    void OnPanicClick() {
        hasClicked = true;
        // The click time blocks the button from reappearing for timeSpanCheckedInSeconds; see
        // TogglePanicOptions.
        lastPanicClickTime = Time.time;

        if (panicAnimator != null) {
            panicAnimator.SetBool("IsActive", false);
        }
    }

    IEnumerator Start() {
        yield return new WaitUntil(() => { return UsersManager.Instance != null && UsersManager.Instance.LocalUser != null; });
        localUser = UsersManager.Instance.LocalUser;

        // The first check runs after one second, then every 1 / timesCheckedPerSecond seconds,
        // which is 0.5 with the defaults.
        InvokeRepeating("Check", 1, 1 / timesCheckedPerSecond);

        // currentButtonMode starts true, so this call passes the early return and hides the button
        // at startup.
        TogglePanicOptions(false);
    }

    private void Check() {

        if (localUser.BoatData == null) {
            return;
        }

        BoatState displayedBoatState = new BoatState(localUser.BoatData.DisplayedState);
        lastBoatStates.Add(displayedBoatState);

        // default
        isInPanicMode = false;

        // Panic mode is cleared on every tick and set again only when the helper reports panic.
        // Outside a race or tutorial, the button keeps its current state. The button hides only
        // after buttonHideDelay seconds without a panic reading: with the last panic at 10 s and a
        // delay of 1, it hides at the first check after 11 s.
        if (canShowbutton) {
            bool isOn = panicHelper.IsInPanicMode(lastBoatStates.ToList());
            if (isOn) {
                TogglePanicOptions(true);
                lastPanicModeTime = Time.time;

                isInPanicMode = true;
            }
            else if (Time.time - lastPanicModeTime > buttonHideDelay) {
                TogglePanicOptions(false);
            }
        }
    }


    /// <summary>
    /// The request sent is true only while panic mode is on, the button is shown, and the player
    /// has clicked or pressed the panic input.
    /// </summary>
    void Update() {
        // Keep hasClicked when activated
        if (inputManager.GetInput(InputType.Panic, _isInPanicMode))
            hasClicked = true;

        // Fire asked for function even when moving
        if (hasClicked) {
            InputManager.Instance.SetUiPanic(_isInPanicMode && currentButtonMode);
        } else {
            InputManager.Instance.SetUiPanic(false);
        }
    }

    #endregion

    private void TogglePanicOptions(bool isOn = true) {

        if (currentButtonMode == isOn) {
            return;
        }

        // Blocks reshowing after a click: with the defaults, a click at 20 s keeps the button
        // hidden until after 27 s.
        if (isOn && Time.time - lastPanicClickTime < timeSpanCheckedInSeconds) {
            return;
        }

        if (panicAnimator != null) {
            panicAnimator.SetBool("IsActive", isOn);
        }
        panicButton.gameObject.SetActive(isOn);
        if (panicImage != null)
            panicImage.enabled = isOn;

        currentButtonMode = isOn;
        // Hiding clears the click latch, so the next panic needs a new click.
        if (!isOn) {
            hasClicked = false;
        }

        if (isOn) {
            soundPanic = SoundsManager.Instance.PlaySound(SoundAction.Panic);
        } else {
            SoundsManager.Instance.StopSound(soundPanic);
        }
    }

    void OnEnable() {
        // Restarts the repeating Check after a disable, once Start has found the local user.
        if (localUser != null && !IsInvoking("Check"))
            InvokeRepeating("Check", 1, 1 / timesCheckedPerSecond);
    }

    void OnDisable() {
        // Stops the repeating Check; OnEnable restarts it.
        CancelInvoke();
    }
}
