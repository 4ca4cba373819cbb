/*
 * Runs a tutorial step that asks the player to hold the local boat's true wind angle near the best
 * upwind VMG angle for three seconds. It fails when any of three start-line colliders reports its
 * zone. _StartScenario creates those colliders, shows the windsock highlight, the VMG tip with its
 * target angle and the key display, calls base._StartScenario and then starts _CheckVMGStep. The
 * coroutine builds up m_directionCorrectTimeS, prompts left or right keys and reports progress to
 * the tip. After the hold, it waits for the base start flag before marking success.
 */
using System.Collections;
using UnityEngine;
using AlvaRen.Common;

public class StateTutoVMGSchool1 : StateTutoBase
{
    private const float TIME_TO_STAY_VMG = 3f;
    private const float VAR_ANGLE_ALLOWED = 2f;
    /// <summary>
    /// Seconds of accumulated on-target holding; the loop never lets it go below 0, and _Reset
    /// zeroes it.
    /// </summary>
    private float m_directionCorrectTimeS;
    private GameObject m_forbiddenCenterCollider;
    private GameObject m_forbiddenLeftCollider;
    private GameObject m_forbiddenRightCollider;

    public StateTutoVMGSchool1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) 
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        float bassinSize = m_manager.CurrentGameConfig.Course.Size;

        //Instantiate 3 forbidden colliders
        m_forbiddenCenterCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCollisionCenter = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        // All three sides use legId 2 and the same callback, so any of them fails the step.
        forbiddenCollisionCenter.Setup(StartLineCollision.Side.Center, bassinSize, _OnForbiddenZoneReached, legId: 2);
        m_forbiddenLeftCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCollisionLeft = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        forbiddenCollisionLeft.Setup(StartLineCollision.Side.Left, bassinSize, _OnForbiddenZoneReached, legId: 2);
        m_forbiddenRightCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision forbiddenCollisionRight = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        forbiddenCollisionRight.Setup(StartLineCollision.Side.Right, bassinSize, _OnForbiddenZoneReached, legId: 2);
        
        // Highlight controls
		TutorialHightlightWindSockSchool[] allTutorialHightlightControls = Resources.FindObjectsOfTypeAll<TutorialHightlightWindSockSchool>();
        // FindObjectsOfTypeAll includes inactive objects; the first match is shown, and an empty
        // result skips it.
        TutorialHightlightWindSockSchool tutorialHightlightControls = (allTutorialHightlightControls != null && allTutorialHightlightControls.Length > 0) ? allTutorialHightlightControls[0] : null;
        if (tutorialHightlightControls != null)
        {
            tutorialHightlightControls.Show();
        }

        if (TutorialTipVMG.Instance != null)
        {
            TutorialTipVMG.Instance.Show();

            // Both branches give an upwind angle: the stored best is used when it is upwind,
            // otherwise an upwind best TWA is computed from the configured boat and mean wind
            // speed.
            if (Singleton<VMG>.Instance.Best.WindLegType == WindLegType.Upwind)
            {
                TutorialTipVMG.Instance.SetBestVMGTargeted(Singleton<VMG>.Instance.Best.TwaDegrees, 4f, 1.5f);
            }
            else
            {
                TutorialTipVMG.Instance.SetBestVMGTargeted(Singleton<VMG>.Instance.GetBestVmgTwa(m_manager.CurrentGameConfig.Boat, m_manager.CurrentGameConfig.Wind.WindSpeedMean, WindLegType.Upwind, 1f), 4f, 1.5f);
            }
		}

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Show();
        }

        base._StartScenario();
        // The check coroutine starts only after base._StartScenario has returned.
        m_manager.CoroutineProxy.StartCoroutine(_CheckVMGStep());
    }

    private IEnumerator _CheckVMGStep()
    {
        if(m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }

        //Wait for the target angle to be set
        yield return new WaitUntil(() => {
            return TutorialTipVMG.Instance.TargetBestVMGTWA <= 180f;
            });
        
        // Worked example with target 42: |TWA| 43.5 is 1.5 off, under the 2-degree allowance, so
        // frame time is added; |TWA| 45 is 3 off, so frame time is removed. At 60 frames a second,
        // about 180 on-target frames in a row reach 3 seconds.
        while (m_directionCorrectTimeS < TIME_TO_STAY_VMG)
        {
            if (m_hasFailed)
            {
                yield break;
            }

            float signedTwaDegrees = Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Wind.TwaDegrees;
            // The magnitude is compared with the unsigned target, so either tack counts; the sign
            // is kept for choosing the key.
            float twaDegrees = Mathf.Abs(signedTwaDegrees);

            if (Mathf.Abs(twaDegrees - TutorialTipVMG.Instance.TargetBestVMGTWA) < VAR_ANGLE_ALLOWED)
            {
                m_directionCorrectTimeS += Time.deltaTime;
                if (TutorialKeyDisplayManager.Instance)
                {
                    TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.NONE, false);
                }
            }
            else
            {
                m_directionCorrectTimeS -= Time.deltaTime;
                // Clamped so that time off target cannot build a debt below zero.
                m_directionCorrectTimeS = Mathf.Max(m_directionCorrectTimeS, 0f);
                if (TutorialKeyDisplayManager.Instance)
                {
                    // Signed TWA -30 with signed target -42 gives 12, so RIGHT is prompted; 35
                    // with target 42 gives -7, so LEFT is prompted.
                    if(signedTwaDegrees - TutorialTipVMG.Instance.SignedTargetBestVMGTWA > 0f)
                    {
                        TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.RIGHT, false);
                    }
                    else
                    {
                        TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.LEFT, false);
                    }
                }
            }

            // Progress fraction: for example, 1.5 s held gives 1.5 / 3 = 0.5.
            TutorialTipVMG.Instance.SetLevelOfSuccess(m_directionCorrectTimeS / TIME_TO_STAY_VMG);
            yield return new WaitForEndOfFrame();
        }
        
        // Wait for the mission start
        while (!m_isStarted)
        {
            if (m_hasFailed)
            {
                yield break;
            }
            yield return null;
        }

        // Catches a failure set during the last yield.
        if (m_hasFailed)
        {
            yield break;
        }

        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }

    /// <summary>
    /// Hides the VMG tip and the key display before the base end runs.
    /// </summary>
    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if (TutorialTipVMG.Instance != null)
        {
            TutorialTipVMG.Instance.Hide();
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Hide();
        }

        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    private void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }
        m_hasFailed = true;
    }

    protected override void _Reset()
    {
        // Zeroed so that a rerun of the step starts with no held time.
        m_directionCorrectTimeS = 0f;
        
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
