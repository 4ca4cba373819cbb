/*
 * Tutorial step that sets the wind-allure highlight to AUTO and then runs the base scenario
 * unchanged.
 */
using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;

public class StateTutoMessageSchool2_4 : StateTutoBase
{
	public StateTutoMessageSchool2_4(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.AUTO);
		base._StartScenario();
	}
}
