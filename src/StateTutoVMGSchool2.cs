/*
 * Runs a tutorial step where the player must hold the boat near a target downwind VMG angle for
 * three seconds in total, while staying out of three start-line zones. Starting places the zone
 * colliders, shows the windsock highlight, the VMG tip and the key hints, and launches
 * _CheckVMGStep on the manager's coroutine proxy. The coroutine adds up time on target, drives the
 * tip gauge and the left/right key prompts, and then waits for the base started flag before it
 * marks success. Touching any zone marks failure. _EndScenario and _Reset hide the helpers, and
 * _Reset also destroys the colliders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AlvaRen;
using AlvaRen.Common;

public class StateTutoVMGSchool2 : StateTutoBase
{
    /// <summary>
    /// Seconds of on-target sailing needed; time off target is subtracted, so the seconds need not
    /// be consecutive.
    /// </summary>
    const float TIME_TO_STAY_VMG = 3.0f;
    /// <summary>
    /// Tolerance in degrees: the absolute TWA must differ from the target by strictly less than
    /// this.
    /// </summary>
    const float VAR_ANGLE_ALLOWED = 2.0f;
    /// <summary>
    /// Net on-target time, never below zero; only _Reset sets it back to zero.
    /// </summary>
    float m_directionCorrectTimeS;
    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;
    public StateTutoVMGSchool2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager)
    {
    }
    /// <summary>
    /// Sets up at once, then starts the check coroutine through the manager's proxy; the coroutine
    /// returns immediately if the state has already succeeded or failed.
    /// </summary>
    protected override void _StartScenario()
    {
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckVMGStep());
    }
    void _OnPanelShown()
    {
        float raceSize = m_manager.CurrentGameConfig.Course.Size;
        // All three colliders share _OnForbiddenZoneReached, so contact with any of them fails the
        // step.
        m_forbiddenCenterCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision centerCollider = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        centerCollider.Setup(StartLineCollision.Side.Center, raceSize, _OnForbiddenZoneReached, 3);

        m_forbiddenLeftCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision leftCollider = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        leftCollider.Setup(StartLineCollision.Side.Left, raceSize, _OnForbiddenZoneReached, 3);

        m_forbiddenRightCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision rightCollider = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        rightCollider.Setup(StartLineCollision.Side.Right, raceSize, _OnForbiddenZoneReached, 3);

        // FindObjectsOfTypeAll also returns inactive objects; the first match, if any, is shown.
        TutorialHightlightWindSockSchool[] arr = Resources.FindObjectsOfTypeAll<TutorialHightlightWindSockSchool>();
        TutorialHightlightWindSockSchool ins = arr != null && arr.Length > 0 ? arr[0] : null;
        if (ins != null)
        {
            ins.Show();
        }

        if (TutorialTipVMG.Instance != null)
        {
            TutorialTipVMG.Instance.Show(1.0f);
            // When the best VMG is already downwind, its TWA is the target; otherwise the downwind
            // best TWA is computed for the boat and the mean wind speed, on the side given by the
            // sign of the current TWA.
            if(VMG.Instance.Best.WindLegType == WindLegType.Downwind)
            {
                TutorialTipVMG.Instance.SetBestVMGTargeted(VMG.Instance.Best.TwaDegrees, TIME_TO_STAY_VMG, VAR_ANGLE_ALLOWED);
            }
            else
            {
                TutorialTipVMG.Instance.SetBestVMGTargeted(
                    VMG.Instance.GetBestVmgTwa(m_manager.CurrentGameConfig.Boat, m_manager.CurrentGameConfig.Wind.WindSpeedMean, WindLegType.Downwind, Mathf.Sign(VMG.Instance.Current.TwaDegrees)),
                    TIME_TO_STAY_VMG,
                    VAR_ANGLE_ALLOWED);
            }
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Show();
        }

        // The base start runs last, after every helper exists.
        base._StartScenario();
    }

    IEnumerator _CheckVMGStep()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }

        // Blocks until the tip holds a target of at most 180 degrees, which the loop below
        // compares against.
        yield return new WaitUntil(() => { return TutorialTipVMG.Instance.TargetBestVMGTWA <= 180.0f; });                

        while (m_directionCorrectTimeS < TIME_TO_STAY_VMG)
        {
            if (m_hasFailed)
            {
                yield break;
            }

            // Only the magnitude is compared, so the target applies on either tack; the signed
            // value picks the key hint.
            float signedTwaDegrees = UsersManager.Instance.LocalUser.BoatData.DisplayedState.Wind.TwaDegrees;
            float twaDegrees = Mathf.Abs(signedTwaDegrees);

            // Example: with target 140 and TWA -141.5, |141.5 - 140| = 1.5 < 2, so this frame
            // counts toward the three seconds.
            if (Mathf.Abs(twaDegrees - TutorialTipVMG.Instance.TargetBestVMGTWA) < VAR_ANGLE_ALLOWED)
            {
                m_directionCorrectTimeS += Time.deltaTime;
                if (TutorialKeyDisplayManager.Instance)
                {
                    TutorialKeyDisplayManager.Instance.OrderPressButton(global::TutorialKeyDisplayManager.listOfKeyType.NONE, false);
                }                
            }
            else
            {
                // Off target, time drains at the same rate and is clamped at zero: 1.5 s on target
                // followed by 2 s off leaves 0.
                m_directionCorrectTimeS -= Time.deltaTime;
                m_directionCorrectTimeS = Mathf.Max(m_directionCorrectTimeS, 0.0f);

                if (TutorialKeyDisplayManager.Instance)
                {
                    // Example: signed TWA 150 with signed target 140 gives 10 > 0, so LEFT is
                    // prompted; a zero or negative difference prompts RIGHT.
                    if (signedTwaDegrees - TutorialTipVMG.Instance.SignedTargetBestVMGTWA > 0.0f)
                    {
                        TutorialKeyDisplayManager.Instance.OrderPressButton(global::TutorialKeyDisplayManager.listOfKeyType.LEFT, false);
                    }
                    else
                    {
                        TutorialKeyDisplayManager.Instance.OrderPressButton(global::TutorialKeyDisplayManager.listOfKeyType.RIGHT, false);
                    }
                }
            }
            
            // Gauge fraction: 1.5 s gives 0.5, and it reaches 1 as the loop exits.
            TutorialTipVMG.Instance.SetLevelOfSuccess(m_directionCorrectTimeS / TIME_TO_STAY_VMG);

            yield return new WaitForEndOfFrame();
        }

        // Once the time is reached, success still waits for the base started flag; a failure in
        // the meantime ends the coroutine.
        while (!m_isStarted)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            yield return null;
        }

        if (m_hasFailed)
        {
            yield break;
        }

        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();        
    }

    /// <summary>
    /// Hides the tip but leaves it targeted with stricter values, four seconds and 1.5 degrees,
    /// using the same downwind target choice as _OnPanelShown.
    /// </summary>
    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if (TutorialTipVMG.Instance != null)
        {
            TutorialTipVMG.Instance.Hide();            
            if(VMG.Instance.Best.WindLegType == WindLegType.Downwind)
            {
                TutorialTipVMG.Instance.SetBestVMGTargeted(VMG.Instance.Best.TwaDegrees, TIME_TO_STAY_VMG + 1.0f, VAR_ANGLE_ALLOWED - 0.5f);
            }
            else
            {
                TutorialTipVMG.Instance.SetBestVMGTargeted(
                    VMG.Instance.GetBestVmgTwa(m_manager.CurrentGameConfig.Boat, m_manager.CurrentGameConfig.Wind.WindSpeedMean, WindLegType.Downwind, Mathf.Sign(VMG.Instance.Current.TwaDegrees)),
                    TIME_TO_STAY_VMG + 1.0f,
                    VAR_ANGLE_ALLOWED - 0.5f);
            }
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Hide();
        }

        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    /// <summary>
    /// Only the first contact counts, and only before success; later calls are ignored.
    /// </summary>
    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        m_hasFailed = true;
    }

    /// <summary>
    /// Zeroes the timer and destroys each collider, nulling its field so a repeated reset skips it.
    /// </summary>
    protected override void _Reset()
    {
        m_directionCorrectTimeS = 0.0f;
        if (m_forbiddenCenterCollider != null)
        {
            GameObject.Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }

        if (m_forbiddenLeftCollider != null)
        {
            GameObject.Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }

        if (m_forbiddenRightCollider != null)
        {
            GameObject.Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }
                   
        if (TutorialHightlightWindSockSchool.Instance != null)
        {
            TutorialHightlightWindSockSchool.Instance.Hide();
        }

        if (TutorialTipVMG.Instance != null)
        {
            TutorialTipVMG.Instance.Hide();
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Hide();
        }

        base._Reset();
    }
}
