/*
 * Reads the local player's steering input every frame and builds a BoatAction that is sent to
 * BoatStatesManager at a fixed rate. Three buffers cooperate. m_dataRealtime follows the input
 * each frame, and m_dataToSend gathers what the next send should carry, keeping trim and tap flags
 * until then. m_dataSent holds the last sent packet and is exposed as BoatAction. A short press on
 * left or right moves a heading target by one degree, while holding a direction steers directly
 * and cancels targets and assisted modes. Auto-tack targets the mirrored TWA, auto best VMG
 * follows VMG.Best, and panic clears every target and assisted mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen;
using AlvaRen.Common;
using AlvaRen.Common.Config;

public class InputsManager : Singleton<InputsManager>
{
    public BoatAction BoatAction { get { return m_dataSent; } }

    public float SendRateS { get { return m_sendRateS; } }

    public bool IsAutoBestVMGOn { get { return m_isAutoBestVMGOn; } }

    public bool IsAutoTacking { get { return m_isAutoTacking; } }

    public float TapMaxTimeS { get { return m_tapMaxTimeS; } }

    private BoatAction m_dataRealtime = new BoatAction();
    private BoatAction m_dataToSend = new BoatAction();
    private BoatAction m_dataSent = new BoatAction();

    private User m_localUser;

    /// <summary>
    /// A press counts as a tap while its held time is under m_tapMaxTimeS. NaN means no press is
    /// being timed.
    /// </summary>
    private bool _IsLastXAxisTap { get { return !float.IsNaN(LastXAxisPressTimeS) && LastXAxisPressTimeS < m_tapMaxTimeS; } }
    /// <summary>
    /// Looks the user up lazily and keeps retrying on each access while UsersManager or its
    /// LocalUser is not yet available.
    /// </summary>
    private User _LocalUser
    {
        get
        {
            if (m_localUser == null)
            {
                var usersManager = Singleton<UsersManager>.Instance;
                if (usersManager != null)
                {
                    m_localUser = usersManager.LocalUser;
                }
            }
            return m_localUser;
        }
    }

    [Header("Setup")]
    [SerializeField]
    private float
        m_tapMaxTimeS = .15f;
    [SerializeField]
    private float
        m_sendRateS = .1f; // 0 to send every frame
    /// <summary>
    /// Set only while no direction is held. It blocks a tap from setting a target while the boat is
    /// still turning fast without one.
    /// </summary>
    private bool
        m_canTap = true;
    private float
        m_startHeadingTap = float.NaN;
    /// <summary>
    /// Seconds the current direction has been held. It is reset to 0 on a new press and set to NaN
    /// once the key has been released.
    /// </summary>
    private float
        LastXAxisPressTimeS;

    [Header("Auto best VMG")]
    [SerializeField]
    private bool
        m_isAutoBestVMGOn;
    private bool
        m_isAutoTacking;
    /// <summary>
    /// Latches a panic request until the next send clears it.
    /// </summary>
    private bool
        m_isInPanicMode;
    public bool
        IsPanicModeOn;

    /// <summary>
    /// Countdown to the next send. It is carried over between sends so the average rate holds.
    /// </summary>
    private float m_timerS;

    /// <summary>
    /// Until the server settings arrive, the inspector value of m_sendRateS is used.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitUntil(
            () => GameManager.Instance != null &&
            GameManager.Instance.ServerSettingsResponse != null &&
            GameManager.Instance.ServerSettingsResponse.serverSettings != null
            );
        m_sendRateS = GameManager.Instance.ServerSettingsResponse.serverSettings.SendRateS;
    }

    private void Update()
    {
        // Skips the whole frame, including sending, until the user and all the boat data needed by
        // _Refresh exist.
        if (_LocalUser == null || _LocalUser.BoatData == null || _LocalUser.BoatData.DisplayedState == null || _LocalUser.BoatData.Setup == null)
        {
            return;
        }

        _Refresh(_LocalUser.BoatData.DisplayedState, _LocalUser.BoatData.Setup);
    }

    public void Reset(BoatAction initBoatAction)
    {
        // The passed object becomes the realtime buffer itself, not a copy. The two outgoing
        // buffers restart from new instances.
        m_dataRealtime = initBoatAction;

        m_dataToSend = new BoatAction();
        m_dataSent = new BoatAction();

        if (initBoatAction.SailSwitchToGennaker)
        {
            InputManager.Instance.onChangeSailType.Invoke();
        }
    }

    private void _Refresh(BoatState boatState, BoatConfig boatConfig)
    {
        float dTime = Time.deltaTime;

        // The previous axis is kept for edge detection. If both keys are down, Left wins.
        m_dataRealtime.XAxisPrevious = m_dataRealtime.XAxis;
        m_dataRealtime.XAxis = InputManager.Instance.GetInput(InputType.Left, false) ? XAxis.Left : InputManager.Instance.GetInput(InputType.Right, false) ? XAxis.Right : XAxis.None;
        m_isAutoBestVMGOn = InputManager.Instance.AutoBestVMGEnabled;

        if (m_isAutoTacking)
        {
            // Auto-tack ends once the TWA is within 0.01 degrees of the target, or when the target
            // has been cleared.
            if (float.IsNaN(m_dataRealtime.AngleTarget) || Mathf.Abs(boatState.Wind.TwaDegrees - m_dataRealtime.AngleTarget) < 0.01f)
            {
                m_isAutoTacking = false;
            }
        }

        if (m_dataRealtime.XAxis != XAxis.None)
        {
            // Same direction as last frame: the held time grows, and once it passes the tap limit
            // the press is no longer a tap. A switch from Left to Right counts as a new press.
            if (m_dataRealtime.XAxisPrevious == m_dataRealtime.XAxis)
            {
                LastXAxisPressTimeS += dTime;

                if (!_IsLastXAxisTap)
                {
                    m_dataRealtime.TapCheck = false;
                }
            }
            else
            {
                // The heading at press start is the fallback base for the tap target computed on
                // release.
                m_startHeadingTap = boatState.Rotation.HeadingDegrees;

                m_dataRealtime.TapCheck = true;
                LastXAxisPressTimeS = 0;
            }
        }
        else if (m_dataRealtime.XAxisPrevious != XAxis.None)
        {
            // Release frame: a short press nudges the target, but only if m_canTap was true before
            // the press.
            if (_IsLastXAxisTap && m_canTap)
            {
                if (m_dataRealtime.XAxisPrevious == XAxis.Left)
                {
                    // The base is the existing target, then the heading at press start, then the
                    // current heading. It is rounded and moved one degree down, e.g. 30 gives 29
                    // and -30 gives -31. Mathf.Sign(0) is 1, so 0 gives -1.
                    float incrementedAngleTarget = (!float.IsNaN(m_dataRealtime.AngleTarget) ? m_dataRealtime.AngleTarget : (!float.IsNaN(m_startHeadingTap) ? m_startHeadingTap : boatState.Rotation.HeadingDegrees));
                    float signOfAngleTarget = Mathf.Sign(incrementedAngleTarget);
                    float finalAngleTarget = ((Mathf.Abs(Mathf.Round(incrementedAngleTarget)) - signOfAngleTarget) * signOfAngleTarget);

                    m_dataRealtime.AngleTarget = finalAngleTarget;
                    m_dataRealtime.IsAngleTargetHeading = true;
                    m_dataRealtime.XAxis = XAxis.None;
                }
                else if (m_dataRealtime.XAxisPrevious == XAxis.Right)
                {
                    float incrementedAngleTarget = (!float.IsNaN(m_dataRealtime.AngleTarget) ? m_dataRealtime.AngleTarget : (!float.IsNaN(m_startHeadingTap) ? m_startHeadingTap : boatState.Rotation.HeadingDegrees));
                    float signOfAngleTarget = Mathf.Sign(incrementedAngleTarget);
                    // Same scheme moved one degree up, e.g. 30 gives 31, -30 gives -29 and 0 gives
                    // 1.
                    float finalAngleTarget = ((Mathf.Abs(Mathf.Round(incrementedAngleTarget)) + signOfAngleTarget) * signOfAngleTarget);

                    m_dataRealtime.AngleTarget = finalAngleTarget;
                    m_dataRealtime.IsAngleTargetHeading = true;
                    m_dataRealtime.XAxis = XAxis.None;
                }
                else if (!m_isAutoTacking)
                {
                    // remove target angle on tap release
                    m_dataRealtime.AngleTarget = float.NaN;
                }
            }
            else if (!m_isAutoTacking)
            {
                // A long press that was released clears the target unless auto-tack is holding it.
                m_dataRealtime.AngleTarget = float.NaN;
            }
        }
        else
        {
            LastXAxisPressTimeS = float.NaN;

            if (!m_isAutoTacking)
            {
                // remove target angle on tap release
                m_dataRealtime.AngleTarget = float.NaN;
            }

            m_startHeadingTap = float.NaN;
            // Allowed when a target exists or the turn rate is under a third of the base rotation
            // speed, e.g. under 10 for a base of 30.
            m_canTap = !float.IsNaN(m_dataRealtime.AngleTarget) || Mathf.Abs(boatState.Rotation.Speed) < boatConfig.Rotation.BaseSpeed * (1f / 3f);
        }

        m_dataRealtime.Trim = InputManager.Instance.TrimCommand;

        // Requests the sail opposite to the one the boat currently has.
        if (InputManager.Instance.SwitchingSailCommand)
        {
            // send a sail switch if we do a target gennaker/base change
            m_dataRealtime.SailSwitchToGennaker = !boatState.Sails.IsInGennaker;
        }

        m_dataToSend.TapCheck = false;

        // Panic clears targets and assisted modes in both this manager and InputManager. It sets
        // XAxisPrevious from the last sent axis so the next packet reports the release.
        if (m_isInPanicMode || InputManager.Instance.GetInput(InputType.Panic, IsPanicModeOn))
        {
            m_isInPanicMode = true;
            m_dataToSend.PanicMode = m_dataRealtime.PanicMode = true;
            m_dataToSend.AngleTarget = m_dataRealtime.AngleTarget = float.NaN;
            m_dataToSend.IsAngleTargetHeading = m_dataRealtime.IsAngleTargetHeading = false;
            InputManager.Instance.AutoBestVMGEnabled = m_isAutoBestVMGOn = false;
            InputManager.Instance.AutoTackingCommand = m_isAutoTacking = false;
            m_dataRealtime.XAxisPrevious = m_dataToSend.XAxisPrevious = m_dataSent.XAxis;
            m_dataRealtime.XAxis = m_dataToSend.XAxis = XAxis.None;
        }
        else if (InputManager.Instance.AutoTackingCommand)
        {
            // Targets the same wind angle on the other tack, rounded. For example, a TWA of 42.6
            // gives -43 as a wind angle rather than a heading.
            m_dataRealtime.AngleTarget = -Mathf.Round(boatState.Wind.TwaDegrees);
            m_dataRealtime.IsAngleTargetHeading = false;
            m_isAutoTacking = true;

            InputManager.Instance.AutoTackingCommand = false;
        }


        // Direct steering wins over everything else: it drops any target and switches off both
        // assisted modes.
        if (m_dataRealtime.XAxis != XAxis.None)
        {
            // do not use any target angle if any direction is currently pressed
            m_dataRealtime.AngleTarget = float.NaN;


            m_dataToSend.XAxisPrevious = m_dataToSend.XAxis;
            m_dataToSend.XAxis = m_dataRealtime.XAxis;
            if (m_dataRealtime.TapCheck)
            {
                m_dataToSend.TapCheck = true;
            }
            InputManager.Instance.AutoBestVMGEnabled = m_isAutoBestVMGOn = false;
            InputManager.Instance.AutoTackingCommand = m_isAutoTacking = false;
        }
        else if (!m_isAutoTacking && m_isAutoBestVMGOn)
        {
            var vmg = Singleton<VMG>.Instance;
            if (vmg != null)
            {
                if (vmg.Best != null)
                {
                    m_dataRealtime.AngleTarget = Mathf.Round(vmg.Best.TwaDegrees);
                    m_dataRealtime.IsAngleTargetHeading = false;
                }
            }
        }

        // A target replaces direct steering in the outgoing packet. Targets from assisted modes
        // are always sent as wind angles, not headings.
        if (!float.IsNaN(m_dataRealtime.AngleTarget))
        {
            m_dataToSend.AngleTarget = m_dataRealtime.AngleTarget;
            if (m_isAutoTacking || m_isAutoBestVMGOn)
            {
                m_dataRealtime.IsAngleTargetHeading = false;
            }
            m_dataToSend.IsAngleTargetHeading = m_dataRealtime.IsAngleTargetHeading;
            m_dataToSend.XAxis = XAxis.None;
        }

        m_dataToSend.SailSwitchToGennaker = m_dataRealtime.SailSwitchToGennaker;

        // Trim stays latched in the outgoing buffer until a send clears it, so a one-frame trim
        // press is not lost between sends.
        if (m_dataRealtime.Trim)
        {
            m_dataToSend.Trim = true;
        }

        // Subtracts frame time and adds one period on expiry. With a 0.1 s rate and 16 ms frames,
        // a send happens about every seventh frame. The very first frame sends because the timer
        // starts at 0.
        if (m_sendRateS > 0)
        {
            bool isSendingTime = false;
            if ((m_timerS -= dTime) <= 0f)
            {
                m_timerS += m_sendRateS;
                isSendingTime = true;
            }
            if (!isSendingTime)
            {
                return;
            }
        }

        // After copying, the one-shot fields are cleared for the next window. XAxisPrevious keeps
        // the axis just sent.
        m_dataSent.CopyFrom(m_dataToSend);

        m_dataToSend.XAxisPrevious = m_dataToSend.XAxis;
        m_dataToSend.XAxis = XAxis.None;
        m_dataToSend.AngleTarget = float.NaN;
        m_dataToSend.IsAngleTargetHeading = false;
        m_dataToSend.Trim = false;
        m_dataToSend.PanicMode = m_isInPanicMode = false;
        InputManager.Instance.SwitchingSailCommand = false;

        if (BoatStatesManager.Instance != null)
        {
            // The same m_dataSent instance is passed on every send and is overwritten by CopyFrom
            // on the next one.
            BoatStatesManager.Instance.SendLocalPlayerInput(m_dataSent);
        }
    }
}
