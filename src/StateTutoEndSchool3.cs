/*
 * End step for lesson three. It records index 2 as finished, moves the unlock to lesson 4 when it
 * is lower, and selects lesson 4. It then replaces the tutorial panel, key display and right UI
 * part with the mission end screen, titled by the lesson-three menu key.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEndSchool3 : StateTutoBase
{
    public StateTutoEndSchool3( TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager )
                : base( stateData, index, legIndex, manager, null, true ) { }

    protected override void _StartScenario()
    {
        TutorialManager.Instance.mission_finished_list[2] = 1;
        // Index, unlock and reported number follow one pattern: finishing lesson n sets index n-1,
        // unlocks n+1 and reports n. Here that gives 2, 4 and 3.
        if (TutorialManager.Instance.unlocked_mission < 4)
        {
            TutorialManager.Instance.unlocked_mission = 4;
            if (Singleton<GameSparksManager>.Instance != null)
                Singleton<GameSparksManager>.Instance.SetUserInfos(null, 3);
        }
        // The selection changes even when the unlock does not.
        TutorialManager.Instance.selected_mission = 4;

        if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide( m_stateData.ValidationDelayS );
        }

        if (Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_03", string.Empty, "Comment remonter le vent"));
            Singleton<EndScreenMissionManager>.Instance.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
            TutorialKeyDisplayManager.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(false);

        base._StartScenario();
    }

    /// <summary>
    /// Undoes the end screen and right-part hiding, then the base reset.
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
