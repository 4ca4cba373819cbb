/*
 * Tutorial step that sets the wind-allure highlight to AUTO before starting the base scenario. It
 * has helpers that set the HUD: condition panel and allures shown, VMG hidden. Other helpers set
 * buoys to limited display and spawn the TrajectoryMission2 line and the main wind arrows. Both
 * arrow sets aim at the player boat once it exists, and the wind arrows are parented to it.
 */
using UnityEngine;

using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoMessageSchool2_1 : StateTutoBase
{
	GameObject m_lineArrow;
	GameObject m_windArrows;
	public StateTutoMessageSchool2_1(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		// The highlight target is set before the base start so that it is in place when the
		// scenario begins.
		TutorialHighlightWindAllure.Instance.SetTargetedAllure(TutorialHighlightWindAllure.targetAllure.AUTO);

		base._StartScenario();
	}

	

	void DisplaySpeedAndWindsockVMG()
	{
		TutorialUI.Instance.SetConditionPanelTuto(true);
		TutorialManager.Instance.displayVMG = false;
		TutorialUI.Instance.SetAllures(true);
	}

	void _HideAllBuoysPlusSpecialDisplay()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<Buoy> buoys = Singleton<GameplayManager>.Instance.Buoys;
		int count = buoys == null ? 0 : buoys.Count;
		for (int i = 0; i < count; ++i)
		{
			Buoy buoy = buoys[i];
			if (buoy == null) { continue; }
			buoy.SetLimitedDisplayForMission(true);
		}


		// Add specific displays
		Object arrowsPrefab = Resources.Load("Prefabs/Tutorial/TrajectoryMission2");
		Object windArrowsPrefab = Resources.Load("Prefabs/Tutorial/WindArrowMain");

		m_lineArrow = (GameObject)Object.Instantiate(arrowsPrefab, Vector3.zero, Quaternion.identity);
		m_windArrows = (GameObject)Object.Instantiate(windArrowsPrefab, Vector3.zero, Quaternion.identity);

		// The player boat may not be spawned yet, so targeting goes through CallWhenBoatSet, which
		// polls.
		m_manager.CoroutineProxy.DelayedCall(CallWhenBoatSet);
	}

	protected void CallWhenBoatSet()
	{
		//Lorsque le bateau est set, on envoit la cible de la flèche, le joueur.
		if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
		{
			m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
			m_windArrows.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
			// Parenting makes the wind arrows move with the player boat.
			m_windArrows.transform.SetParent(Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject.transform);
		}
		else
		{
			// Polls again through the manager's proxy until user 0's boat object exists.
			m_manager.CoroutineProxy.DelayedCall(CallWhenBoatSet);
		}
	}
}
