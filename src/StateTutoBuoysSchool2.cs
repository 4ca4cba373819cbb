/*
 * Three tutorial steps that reuse the StateTutoBuoysSchool2_1 behaviour. They differ only in the
 * legGate value each sets (3, 4 and 5) before calling the inherited _OnPanelShown directly. The
 * first two also select the AUTO target on the wind-allure highlight.
 */
using UnityEngine;

public class StateTutoBuoysSchool2_3 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool2_3(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {
        legGate = 3;
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.AUTO);
        _OnPanelShown();
    }
    
}

public class StateTutoBuoysSchool2_4 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool2_4(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {
        legGate = 4;
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.AUTO);
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool2_5 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool2_5(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}

    protected override void _StartScenario()
    {
        // Unlike the two steps above, this one leaves the wind-allure highlight target as it was.
        legGate = 5;
        _OnPanelShown();
    }
}
