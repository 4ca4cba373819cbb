/*
 * Runs one tutorial step that succeeds when the local boat's displayed heading is within 5 degrees
 * of -125 after the step has started. It fails when any of three start-line colliders reports its
 * zone. _StartScenario first runs _OnPanelShown, which builds the colliders, shows the control
 * highlight and a left-key prompt, and then calls base._StartScenario. Only after that does it
 * start the _CheckTackStep coroutine. The coroutine and the collider callback share the base
 * m_hasSucceeded and m_hasFailed flags, and each checks both before acting, so the first outcome
 * sticks.
 */
using System.Collections;
using UnityEngine;

public class StateTutoTackSchool1 : StateTutoBase
{
    private const float MIN_DIR_INPUT_TIME_TO_PASS = 2f;
    private const float MIN_ANGLE_DONE_TO_PASS = 30f;
    /// <summary>
    /// Collider instances created in _OnPanelShown; _Reset destroys each one and sets the field to
    /// null.
    /// </summary>
    private GameObject m_forbiddenCenterCollider;
    private GameObject m_forbiddenLeftCollider;
    private GameObject m_forbiddenRightCollider;

    public StateTutoTackSchool1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) 
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        _OnPanelShown();
        // Started after _OnPanelShown, so base._StartScenario has already run; the coroutine runs
        // on the manager's CoroutineProxy.
        m_manager.CoroutineProxy.StartCoroutine(_CheckTackStep());
    }

    private void _OnPanelShown()
    {
        float courseLength = m_manager.CurrentGameConfig.Course.Size;

        // Instantiate 3 forbidden colliders
        m_forbiddenCenterCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineCenter = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        // All three sides share the same callback and legId 2, so a report from any one of them
        // fails the step.
        startLineCenter.Setup(StartLineCollision.Side.Center, courseLength, _OnForbiddenZoneReached, legId: 2);
        m_forbiddenLeftCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineLeft = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        startLineLeft.Setup(StartLineCollision.Side.Left, courseLength, _OnForbiddenZoneReached, legId: 2);
        m_forbiddenRightCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineRight = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        startLineRight.Setup(StartLineCollision.Side.Right, courseLength, _OnForbiddenZoneReached, legId: 2);

        // Highlight controls
		TutorialHightlightControls[] allTutorialHightlightControls = Resources.FindObjectsOfTypeAll<TutorialHightlightControls>();
        // FindObjectsOfTypeAll also returns inactive objects; only the first match is shown, and
        // an empty result leaves nothing to show.
        TutorialHightlightControls tutorialHightlightControls = (allTutorialHightlightControls != null && allTutorialHightlightControls.Length > 0) ? allTutorialHightlightControls[0] : null;
        if (tutorialHightlightControls != null)
        {
            tutorialHightlightControls.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.LEFT, false);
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
        while (Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees - -125f) > 5f)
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

        // A failure set during the last yield is caught here before success is written.
        if (m_hasFailed)
        {
            yield break;
        }

        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }

    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        if (TutorialKeyDisplayManager.Instance)
        {
            TutorialKeyDisplayManager.Instance.Clear();
        }
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    /// <summary>
    /// Ignored once the step has an outcome, so touching a zone after success does not turn it into
    /// a failure.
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
    /// Each field is null-checked, so _Reset skips colliders that were never made or were already
    /// destroyed.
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
