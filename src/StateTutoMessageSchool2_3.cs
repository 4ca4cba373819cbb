/*
 * Tutorial step that shows a panel message and starts the base scenario from the panel's shown
 * callback, or directly when there is no panel.
 */
using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoMessageSchool2_3 : StateTutoBase
{
	public StateTutoMessageSchool2_3(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		if (TutorialPanel.Instance != null)
		{
			TutorialPanel.Instance.Show("Vous devez replier votre SPI face au vent", _OnPanelShown);
		}
		else
		{
			_OnPanelShown();
		}

		
	}
	private void _OnPanelShown()
	{

		base._StartScenario();
	}
}
