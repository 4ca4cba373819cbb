/*
 * Tutorial step that shows the wind-power tip while its scenario runs and hides it when the
 * scenario ends. It also has a helper that sets buoys to limited display, spawns the
 * TrajectoryMission1 arrow and points it at the player boat once that boat exists.
 */
using UnityEngine;

using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoMessageSchool1_1 : StateTutoBase
{
	GameObject m_lineArrow;
	public StateTutoMessageSchool1_1(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		// The tip is shown before the base start and hidden before the base end; each side checks
		// that the tip instance exists.
		if (TutorialTipWindPower.Instance)
		{
			TutorialTipWindPower.Instance.Show(1.0f);
		}

		base._StartScenario();
	}

	protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
	{
		if (TutorialTipWindPower.Instance)
		{
			TutorialTipWindPower.Instance.Hide();
		}

		base._EndScenario(shouldForceSceneReload, isQuit);
	}

	void DisplaySpeedAndWindsockVMG()
	{
		TutorialUI.Instance.SetConditionPanelTuto(true);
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
		Object arrowsPrefab = Resources.Load("Prefabs/Tutorial/TrajectoryMission1");

		// The arrow is placed at the origin and gets its target only in CallWhenBoatSet.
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
			// Reschedules itself through the manager's coroutine proxy until user 0's boat object
			// exists.
			m_manager.CoroutineProxy.DelayedCall(CallWhenBoatSet);
		}
	}
}
