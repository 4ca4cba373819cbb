/*
 * End step for lesson four. Index 3 is marked finished, and lesson 5 is unlocked if it was not
 * yet, then selected. The end screen with the lesson-four title replaces the tutorial panel, key
 * display and right UI part before the base start.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEndSchool4 : StateTutoBase
{
    public StateTutoEndSchool4( TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager )
                : base( stateData, index, legIndex, manager, null, true ) { }

    protected override void _StartScenario()
    {
        TutorialManager.Instance.mission_finished_list[3] = 1;
        // With unlocked_mission at 4 it becomes 5 and user info is sent with 4. At 5 or above
        // neither happens, so replaying never lowers progress.
        if (TutorialManager.Instance.unlocked_mission < 5)
        {
            TutorialManager.Instance.unlocked_mission = 5;
            if (Singleton<GameSparksManager>.Instance != null)
                Singleton<GameSparksManager>.Instance.SetUserInfos(null, 4);
        }
        TutorialManager.Instance.selected_mission = 5;

        if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide( m_stateData.ValidationDelayS );
        }

        if (Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_04", string.Empty, "Choisir sa voile"));
            Singleton<EndScreenMissionManager>.Instance.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
            TutorialKeyDisplayManager.Instance.Hide();

        // Passing false hides the right part; _Reset passes true to bring it back.
        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(false);

        base._StartScenario();
    }

    /// <summary>
    /// Restores the UI hidden in _StartScenario, then the base reset.
    /// </summary>
    protected override void _Reset()
    {
        if (Singleton<EndScreenMissionManager>.Instance)
            Singleton<EndScreenMissionManager>.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(true);
        base._Reset();
    }

}
