/*
 * Tutorial step that shows a text panel first and starts the base scenario only from the panel's
 * shown callback; without a panel, it starts at once.
 */
using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoMessageSchool1_2 : StateTutoBase
{
	public StateTutoMessageSchool1_2(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		
		if (TutorialPanel.Instance != null)
		{
			TutorialPanel.Instance.Show("Le vent propulse votre bateau. \nVous avancez donc automatiquement, et votre vitesse dépend de la force du vent.", _OnPanelShown);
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
