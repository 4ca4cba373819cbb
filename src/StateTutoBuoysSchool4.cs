/*
 * Four StateTutoBuoysSchool2_1 steps for this lesson, setting legGate to 1 through 4 in turn and
 * then handing straight to the inherited _OnPanelShown. They touch no highlight, so whatever
 * wind-allure target an earlier step selected is left in place.
 */
using UnityEngine;
using Hardware;

public class StateTutoBuoysSchool4_1 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool4_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    
    protected override void _StartScenario()
    {
        // legGate is the only state these steps set; everything else comes from
        // StateTutoBuoysSchool2_1.
        legGate = 1;
        _OnPanelShown();
    }
}


public class StateTutoBuoysSchool4_2 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool4_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    protected override void _StartScenario()
    {
        legGate = 2;
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool4_3 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool4_3(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    protected override void _StartScenario()
    {
        legGate = 3;
        _OnPanelShown();
    }
}

public class StateTutoBuoysSchool4_4 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool4_4(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) {}
    protected override void _StartScenario()
    {
        // The highest legGate value used in this lesson.
        legGate = 4;
        _OnPanelShown();
    }
}
