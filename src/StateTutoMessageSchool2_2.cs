/*
 * Tutorial step that shows a panel message and starts the base scenario only once the panel
 * reports it is shown, or at once when there is no panel.
 */
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoMessageSchool2_2 : StateTutoBase
{
	public StateTutoMessageSchool2_2(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{

		if (TutorialPanel.Instance != null)
		{
			TutorialPanel.Instance.Show("Maintenant que le vent se trouve sur votre largue, l'allure de votre bateau est rapide", _OnPanelShown);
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
