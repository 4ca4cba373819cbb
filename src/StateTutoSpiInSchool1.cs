/*
 * A gennaker-lowering step built on StateTutoSpiOutSchool1. It reuses the inherited panel setup
 * with legGate 3, so the three forbidden start-line triggers get 4. It polls its own _CheckSpi,
 * which waits for the gennaker to be cleared rather than set. Cleanup comes from the inherited
 * _Reset and _EndScenario.
 */
using UnityEngine;

public class StateTutoSpiInSchool1 :  StateTutoSpiOutSchool1
{
    const float MIN_DIR_INPUT_TIME_TO_PASS = 2.0f;
    const float MIN_ANGLE_DONE_TO_PASS = 30.0f;

    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;

    public StateTutoSpiInSchool1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) { }

    protected override void _StartScenario()
    {
        // Must be set before _OnPanelShown, which reads legGate when it sets up the triggers.
        legGate = 3;
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckSpi());
    }

    /// <summary>
    /// Only failure aborts the waits. Success is set here alone, once the gennaker is down and the
    /// step has started.
    /// </summary>
    System.Collections.IEnumerator _CheckSpi()
    {     
        if (m_hasSucceeded || m_hasFailed)
            yield break;
        while (Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
        {
            if (m_hasFailed)
                yield break;
            yield return new WaitForEndOfFrame();
        }


        while (!m_isStarted)
        {
            if (m_hasFailed)
                yield break;
           yield return null;
        }
        if (m_hasFailed)
            yield break;
        m_hasSucceeded = true;
        TutorialHightlightGreenThumb.Instance.Show();
    }
}
