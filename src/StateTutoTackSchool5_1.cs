/*
 * Runs a tutorial step in which _OnPanelShown shows the control highlight, prompts the right key
 * and calls base._StartScenario, and then _CheckTackStep waits on the manager's CoroutineProxy.
 * The step succeeds once the local boat's displayed heading is within 20 degrees of 130 and the
 * base m_isStarted flag is set. A failure flag set in the meantime ends the wait without success.
 * _EndScenario hides the key display, and _Reset clears it along with the highlight.
 */
using System.Collections;
using UnityEngine;

public class StateTutoTackSchool5_1 : StateTutoBase
{
    private const float MIN_DIR_INPUT_TIME_TO_PASS = 2f;
    private const float MIN_ANGLE_DONE_TO_PASS = 30f;
    private GameObject m_forbiddenCenterCollider;
    private GameObject m_forbiddenLeftCollider;
    private GameObject m_forbiddenRightCollider;

    public StateTutoTackSchool5_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) 
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckTackStep());
    }

    private void _OnPanelShown()
    {
        // Highlight controls
        TutorialHightlightControls[] allTutorialHightlightControls = Resources.FindObjectsOfTypeAll<TutorialHightlightControls>();
        // Inactive objects are included in the search; with no match, nothing is shown.
        TutorialHightlightControls tutorialHightlightControls = (allTutorialHightlightControls != null && allTutorialHightlightControls.Length > 0) ? allTutorialHightlightControls[0] : null;
        if (tutorialHightlightControls != null)
        {
            tutorialHightlightControls.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.RIGHT, false);
        }

        base._StartScenario();
    }

    private IEnumerator _CheckTackStep()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            yield break;
        }

        // Wait for the Tack
        while (Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees - 130f) > 20f)
        {
            if (m_hasFailed)
            {
                yield break;
            }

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

        // Catches a failure set during the final yield.
        if (m_hasFailed)
        {
            yield break;
        }

        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }

    /// <summary>
    /// Hides the key display, rather than clearing it, before the base end runs.
    /// </summary>
    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Hide();
        }
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    /// <summary>
    /// Leaves the outcome unchanged once either flag is set.
    /// </summary>
    private void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }
        m_hasFailed = true;
    }

    /// <summary>
    /// Each destroy is null-checked, so fields that hold no collider are skipped.
    /// </summary>
    protected override void _Reset()
    {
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

        if (TutorialHightlightControls.Instance != null)
        {
            TutorialHightlightControls.Instance.Hide();
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Clear();
        }

        base._Reset();
    }
}
