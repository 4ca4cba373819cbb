/*
 * End-of-lesson step for the first sailing-school lesson. It records the lesson as finished,
 * unlocks and selects lesson 2, then swaps the tutorial UI for the mission end screen. _Reset
 * hides the end screen and restores the right UI part.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEndSchool1:StateTutoBase
{
    public StateTutoEndSchool1(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
                : base(stateData, index, legIndex, manager, null, true) { }

    protected override void _StartScenario()
    {
        TutorialManager.Instance.mission_finished_list[0] = 1;
        // Progress only moves forward. With unlocked_mission at 1 it becomes 2 and the user info
        // is sent with 1; with 4 it stays 4 and nothing is sent.
        if (TutorialManager.Instance.unlocked_mission < 2)
        {
            TutorialManager.Instance.unlocked_mission = 2;
            if (Singleton<GameSparksManager>.Instance != null)
                Singleton<GameSparksManager>.Instance.SetUserInfos(null, 1);
        }
		// The selection is set on every finish, even when no unlock happened.
		TutorialManager.Instance.selected_mission = 2;

		if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide(m_stateData.ValidationDelayS);
        }

        if(Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_01", string.Empty, "Un bateau est propulsé par le vent"));
            Singleton<EndScreenMissionManager>.Instance.Show();
        }

        if(TutorialKeyDisplayManager.Instance)
            TutorialKeyDisplayManager.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(false);

        base._StartScenario();
    }

    protected override void _Reset()
    {
        if(Singleton<EndScreenMissionManager>.Instance)
            Singleton<EndScreenMissionManager>.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(true);
        base._Reset();
    }

}
