/*
 * End step for lesson two. It marks index 1 finished, raises unlocked_mission to 3 if it is lower,
 * and selects lesson 3. It then shows the mission end screen in place of the tutorial panel, key
 * display and right UI part; _Reset hides the end screen and restores the right part.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEndSchool2 : StateTutoBase
{
    public StateTutoEndSchool2( TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager )
                : base( stateData, index, legIndex, manager, null, true ) { }

    protected override void _StartScenario()
    {
        TutorialManager.Instance.mission_finished_list[1] = 1;
        // User info is sent with 2 only when this raises the unlock. Replaying with
        // unlocked_mission already at 3 or more changes nothing and sends nothing.
        if (TutorialManager.Instance.unlocked_mission < 3)
        {
            TutorialManager.Instance.unlocked_mission = 3;
            if (Singleton<GameSparksManager>.Instance != null)
                Singleton<GameSparksManager>.Instance.SetUserInfos(null, 2);
        }
        // Set on every finish, whatever the unlock check decided.
        TutorialManager.Instance.selected_mission = 3;

        if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide( m_stateData.ValidationDelayS );
        }

        if (Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_02", string.Empty, "Les allures d'un bateau"));
            Singleton<EndScreenMissionManager>.Instance.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
            TutorialKeyDisplayManager.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(false);

        base._StartScenario();
    }

    protected override void _Reset()
    {
        if (Singleton<EndScreenMissionManager>.Instance)
            Singleton<EndScreenMissionManager>.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(true);
        base._Reset();
    }

}
