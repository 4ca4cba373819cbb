/// <summary>
/// Runs the StateTutoBuoysSchool2_1 start-line scenario with legGate -3, so colliders get -2, while
/// highlighting gate 2 and targeting the PRES allure.
/// </summary>
public class StateTutoBuoysHidden3_2 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysHidden3_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        legGate = -3;
        legHighlightGate = 2;
        TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.PRES);
        _OnPanelShown();
    }
}
