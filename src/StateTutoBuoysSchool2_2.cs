/// <summary>
/// Runs the StateTutoBuoysSchool2_1 scenario with legGate 2, so colliders receive 3 and the
/// highlight uses gate 2, targeting the AUTO allure.
/// </summary>
public class StateTutoBuoysSchool2_2 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool2_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        legGate = 2;
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.AUTO);
        _OnPanelShown();
    }
}
