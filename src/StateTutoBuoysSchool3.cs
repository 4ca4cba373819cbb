/*
 * Two StateTutoBuoysSchool2_1 steps that set legGate to 1 and 2, point the wind-allure highlight
 * at its PRES target, and then call the inherited _OnPanelShown without showing a panel of their
 * own.
 */
using UnityEngine;
using Hardware;

public class StateTutoBuoysSchool3_1 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool3_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    
    protected override void _StartScenario()
    {
        legGate = 1;
        // The highlight target is set before _OnPanelShown, so it is in place when the inherited
        // step logic starts.
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.PRES);
        _OnPanelShown();
        
    }
}

public class StateTutoBuoysSchool3_2 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool3_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {
        legGate = 2;
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.PRES);
        _OnPanelShown();
    }
}
