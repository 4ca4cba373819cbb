/// <summary>
/// Skips itself: starting asks the tutorial manager to skip the current state, without running the
/// base start.
/// </summary>
public class StateTutoSkipLoadSchool : StateTutoBase
{
    public StateTutoSkipLoadSchool(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager) { }

    protected override void _StartScenario()
    {
        TutorialManager.Instance.SkipCurrentState();       
    }
}
