/// <summary>
/// Runs the StateTutoBuoysSchool2_1 scenario with legGate 2, so colliders get 3, leaving the
/// targeted allure unchanged.
/// </summary>
public class StateTutoBuoysSchool1_2 : StateTutoBuoysSchool2_1
{
    public StateTutoBuoysSchool1_2(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
        : base(stateData, index, legIndex, manager)
    {
    }

    protected override void _StartScenario()
    {
        legGate = 2;
        _OnPanelShown();
    }
}
