/*
 * Four tutorial states that each close out a sailing-school mission and differ only in the
 * indices, numbers and text they use. Each _StartScenario writes progress into
 * TutorialManager.Instance: the finished flag, the unlocked mission and the selected mission. It
 * reports a new unlock through GameSparksManager, then changes the screen: the tutorial panel
 * hides after the state's validation delay, the end screen shows a translated mission title, and
 * the key display and the UI right part are hidden. base._StartScenario runs last. _Reset undoes
 * only the end screen and the right part, then calls the base reset.
 */
using Services.GameSparks;
using UnityEngine;

/// <summary>
/// Sets the finished flag at list index 5, raises unlock and selection to 7, and passes 6 to
/// SetUserInfos.
/// </summary>
public class StateTutoEndSchool6 : StateTutoBase
{
	public StateTutoEndSchool6(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		TutorialManager.Instance.mission_finished_list[5] = 1;
		// The unlock only moves forward. With unlocked_mission at 4 it becomes 7, but at 9 it
		// stays 9 and nothing is sent to GameSparks.
		if (TutorialManager.Instance.unlocked_mission < 7)
		{
			TutorialManager.Instance.unlocked_mission = 7;
			if (Singleton<GameSparksManager>.Instance != null)
			{
				// The server call is inside the raise, so it happens once per new unlock. It is
				// skipped when the GameSparksManager singleton is absent.
				Singleton<GameSparksManager>.Instance.SetUserInfos(null, 6, null, null);
			}
		}
		// Unlike the unlock, the selection is set unconditionally, so with unlocked_mission at 9
		// the selection still becomes 7.
		TutorialManager.Instance.selected_mission = 7;
		if (TutorialPanel.Instance != null)
			TutorialPanel.Instance.Hide(m_stateData.ValidationDelayS);

		if (Singleton<EndScreenMissionManager>.Instance)
		{
			// The title is looked up by key in TranslationManager, and the French text is passed
			// as the default value.
			Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_06", defaultValue: "Faire un parcours de régate"));
			Singleton<EndScreenMissionManager>.Instance.Show();
		}

		if (TutorialKeyDisplayManager.Instance)
		{
			TutorialKeyDisplayManager.Instance.Hide();
		}

		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(false);
		}

		base._StartScenario();
	}

	/// <summary>
	/// Undoes what _StartScenario showed or hid, then the base reset. Progress writes are kept.
	/// </summary>
	protected override void _Reset()
	{
		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.Hide();
		}

		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(true);
		}
		base._Reset();
	}
}

/// <summary>
/// Same sequence shifted by one: the finished flag at index 6, unlock and selection raised to 8,
/// and 7 passed to SetUserInfos.
/// </summary>
public class StateTutoEndSchool7 : StateTutoBase
{
	public StateTutoEndSchool7(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		TutorialManager.Instance.mission_finished_list[6] = 1;
		if (TutorialManager.Instance.unlocked_mission < 8)
		{
			TutorialManager.Instance.unlocked_mission = 8;
			if (Singleton<GameSparksManager>.Instance != null)
			{
				Singleton<GameSparksManager>.Instance.SetUserInfos(null, 7, null, null);
			}
		}
		TutorialManager.Instance.selected_mission = 8;
		if (TutorialPanel.Instance != null)
			TutorialPanel.Instance.Hide(m_stateData.ValidationDelayS);

		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_07", defaultValue: "Eviter le bateau devant"));
			Singleton<EndScreenMissionManager>.Instance.Show();
		}

		if (TutorialKeyDisplayManager.Instance)
		{
			TutorialKeyDisplayManager.Instance.Hide();
		}

		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(false);
		}

		base._StartScenario();
	}

	/// <summary>
	/// As in the previous state, the progress written at start survives a reset; only the end
	/// screen and the right UI part are restored.
	/// </summary>
	protected override void _Reset()
	{
		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.Hide();
		}
		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(true);
		}
		base._Reset();
	}
}

/// <summary>
/// Finished flag at index 7, unlock and selection raised to 9, and 8 passed to SetUserInfos; the
/// title key ends in 08.
/// </summary>
public class StateTutoEndSchool8 : StateTutoBase
{
	public StateTutoEndSchool8(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		TutorialManager.Instance.mission_finished_list[7] = 1;
		if (TutorialManager.Instance.unlocked_mission < 9)
		{
			TutorialManager.Instance.unlocked_mission = 9;
			if (Singleton<GameSparksManager>.Instance != null)
			{
				Singleton<GameSparksManager>.Instance.SetUserInfos(null, 8, null, null);
			}
		}
		TutorialManager.Instance.selected_mission = 9;
		if (TutorialPanel.Instance != null)
			TutorialPanel.Instance.Hide(m_stateData.ValidationDelayS);

		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_08", defaultValue: "Babord Tribord"));
			Singleton<EndScreenMissionManager>.Instance.Show();
		}

		if (TutorialKeyDisplayManager.Instance)
		{
			TutorialKeyDisplayManager.Instance.Hide();
		}

		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(false);
		}

		base._StartScenario();
	}

	protected override void _Reset()
	{
		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.Hide();
		}
		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(true);
		}
		base._Reset();
	}
}

/// <summary>
/// Last of the four: finished flag at index 8, unlock and selection raised to 10, and 9 passed to
/// SetUserInfos.
/// </summary>
public class StateTutoEndSchool9 : StateTutoBase
{
	public StateTutoEndSchool9(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		TutorialManager.Instance.mission_finished_list[8] = 1;
		if (TutorialManager.Instance.unlocked_mission < 10)
		{
			TutorialManager.Instance.unlocked_mission = 10;
			if (Singleton<GameSparksManager>.Instance != null)
			{
				Singleton<GameSparksManager>.Instance.SetUserInfos(null, 9, null, null);
			}
		}
		TutorialManager.Instance.selected_mission = 10;

		if (TutorialPanel.Instance != null)
			TutorialPanel.Instance.Hide(m_stateData.ValidationDelayS);

		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_09", defaultValue: "Au vent / sous le vent"));
			Singleton<EndScreenMissionManager>.Instance.Show();
		}

		if (TutorialKeyDisplayManager.Instance)
		{
			TutorialKeyDisplayManager.Instance.Hide();
		}

		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(false);
		}

		base._StartScenario();
	}

	protected override void _Reset()
	{
		if (Singleton<EndScreenMissionManager>.Instance)
		{
			Singleton<EndScreenMissionManager>.Instance.Hide();
		}
		if (TutorialUI.Instance)
		{
			TutorialUI.Instance.SetRightPart(true);
		}
		base._Reset();
	}
}
