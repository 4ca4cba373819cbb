/*
 * Runs the same gennaker-hoisting check as StateTutoSpiOutSchool1, with legGate 4, so the
 * inherited forbidden triggers get 5. _StartScenario starts this class's own private _CheckSpi,
 * which matches the base one. The triggers and prompts live in base fields, and the inherited
 * _Reset and _EndScenario clear them.
 */
using System.Collections;
using UnityEngine;

public class StateTutoSpiOutSchool2 : StateTutoSpiOutSchool1
{
    const float MIN_DIR_INPUT_TIME_TO_PASS = 2.0f;
    const float MIN_ANGLE_DONE_TO_PASS = 30.0f;

    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;
    public StateTutoSpiOutSchool2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) { }

    protected override void _StartScenario()
    {
        // Set before _OnPanelShown, which reads legGate when building the triggers.
        legGate = 4;
        _OnPanelShown();
        m_manager.CoroutineProxy.StartCoroutine(_CheckSpi());
    }    

    
    IEnumerator _CheckSpi()
    {     
        if (m_hasSucceeded || m_hasFailed)
            yield break;
        while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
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
