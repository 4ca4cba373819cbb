/*
 * Runs one tutorial step that succeeds once the local boat's displayed heading is within 5 degrees
 * of -55 after the step has started. It fails when any of three start-line colliders set up with
 * legId 3 reports its zone. _StartScenario calls _OnPanelShown, which creates those colliders,
 * shows the control highlight, prompts the right key and calls base._StartScenario, and then
 * starts _CheckTackStep on the manager's CoroutineProxy. The coroutine and _OnForbiddenZoneReached
 * write the shared base flags m_hasSucceeded and m_hasFailed, and each refuses to act once either
 * flag is set.
 */
using System.Collections;
using UnityEngine;

public class StateTutoTackSchool2 : StateTutoBase
{
    private const float MIN_DIR_INPUT_TIME_TO_PASS = 2f;
    private const float MIN_ANGLE_DONE_TO_PASS = 20f;
    /// <summary>
    /// Set in _OnPanelShown; _Reset destroys each one and then sets the field to null.
    /// </summary>
    private GameObject m_forbiddenCenterCollider;
    private GameObject m_forbiddenLeftCollider;
    private GameObject m_forbiddenRightCollider;

    public StateTutoTackSchool2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) 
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
        // Read once and passed to every collider's Setup.
        float courseLength = m_manager.CurrentGameConfig.Course.Size;

        // Instantiate 3 forbidden colliders
        m_forbiddenCenterCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineCenter = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        // The same callback serves all three sides, so any side reaching its zone marks the step
        // failed.
        startLineCenter.Setup(StartLineCollision.Side.Center, courseLength, _OnForbiddenZoneReached, legId: 3);
        m_forbiddenLeftCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineLeft = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        startLineLeft.Setup(StartLineCollision.Side.Left, courseLength, _OnForbiddenZoneReached, legId: 3);
        m_forbiddenRightCollider = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
        StartLineCollision startLineRight = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        startLineRight.Setup(StartLineCollision.Side.Right, courseLength, _OnForbiddenZoneReached, legId: 3);

        // Highlight controls
        TutorialHightlightControls[] allTutorialHightlightControls = Resources.FindObjectsOfTypeAll<TutorialHightlightControls>();
        // Picks the first highlight found, inactive ones included; when none exists, the highlight
        // step is skipped.
        TutorialHightlightControls tutorialHightlightControls = (allTutorialHightlightControls != null && allTutorialHightlightControls.Length > 0) ? allTutorialHightlightControls[0] : null;
        if (tutorialHightlightControls != null)
        {
            tutorialHightlightControls.Show();
        }

        // Unity's object truth test is false for a missing or destroyed manager, so in that case
        // the prompt is skipped.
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
        while (Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees - -55f) > 5f)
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

        // Catches a failure that arrived while the last frame was yielding.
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
    /// First outcome wins: a zone report after success is ignored.
    /// </summary>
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

        // The base reset runs last, after this step's objects are gone.
        base._Reset();
    }
}
