/*
 * Tutorial step whose scenario start just defers to the base. It has helpers that show the
 * condition panel with VMG hidden, set buoys to limited display and spawn the TrajectoryMission3
 * arrow. The arrow is aimed at the player boat once that boat exists.
 */
using UnityEngine;

using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoMessageSchool3_1 : StateTutoBase
{
	GameObject m_lineArrow;
	public StateTutoMessageSchool3_1(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		base._StartScenario();
	}

	void DisplaySpeedAndWindsockVMG()
	{
		TutorialUI.Instance.SetConditionPanelTuto(true);
		TutorialManager.Instance.displayVMG = false;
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
		Object arrowsPrefab = Resources.Load("Prefabs/Tutorial/TrajectoryMission3");

		// Placed at the origin; its target is sent later by CallWhenBoatSet.
		m_lineArrow = (GameObject)Object.Instantiate(arrowsPrefab, Vector3.zero, Quaternion.identity);

		m_manager.CoroutineProxy.DelayedCall(CallWhenBoatSet);
	}

	protected void CallWhenBoatSet()
	{
		//Lorsque le bateau est set, on envoit la cible de la flèche, le joueur.
		if (Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject != null)
		{
			m_lineArrow.BroadcastMessage("GetMessageTargetBoat", Singleton<UsersManager>.Instance.GetUserById(0).BoatData.BoatObject.gameObject);
		}
		else
		{
			// Polls again through the manager's proxy until user 0's boat object exists.
			m_manager.CoroutineProxy.DelayedCall(CallWhenBoatSet);
		}
	}
}
