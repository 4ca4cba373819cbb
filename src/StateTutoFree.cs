/*
 * Minimal step that hides the tutorial panel, logs a warning, then starts the base scenario,
 * setting no success or failure itself.
 */
using UnityEngine;

public class StateTutoFree : StateTutoBase
{
	public StateTutoFree(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		Debug.LogWarning("Pick a model");

		if (TutorialPanel.Instance != null)
			TutorialPanel.Instance.Hide();

		base._StartScenario();
	}

}
