/// <summary>
/// Runs the StateTutoBuoysSchool2_1 start-line scenario with legGate -2, so colliders get -1, while
/// highlighting gate 1 and targeting the PRES allure.
/// </summary>
public class StateTutoBuoysHidden3_1 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysHidden3_1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        legGate = -2;
        legHighlightGate = 1;
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.PRES);
        _OnPanelShown();
    }
}
