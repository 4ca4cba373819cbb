/*
 * End step for lesson five. It marks index 4 finished, unlocks lesson 6 when unlocked_mission is
 * below 6, and selects lesson 6. It then shows the mission end screen while hiding the tutorial
 * panel, key display and right UI part.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEndSchool5 : StateTutoBase
{
    public StateTutoEndSchool5( TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager )
                : base( stateData, index, legIndex, manager, null, true ) { }

    protected override void _StartScenario()
    {
        TutorialManager.Instance.mission_finished_list[4] = 1;
        // The guard keeps progress from going backward: from 5 the unlock rises to 6 and user info
        // is sent with 5, while from 8 nothing changes and nothing is sent.
        if (TutorialManager.Instance.unlocked_mission < 6)
        {
            TutorialManager.Instance.unlocked_mission = 6;
            if (Singleton<GameSparksManager>.Instance != null)
                Singleton<GameSparksManager>.Instance.SetUserInfos(null, 5);
        }
        TutorialManager.Instance.selected_mission = 6;

        if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide( m_stateData.ValidationDelayS );
        }

        if (Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_05", string.Empty, "Conseils pour barrer comme un champion"));
            Singleton<EndScreenMissionManager>.Instance.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
            TutorialKeyDisplayManager.Instance.Hide();

        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(false);

        // The base start runs only after the end screen is in place.
        base._StartScenario();
    }

    /// <summary>
    /// Reverses the end screen and UI changes, then the base reset.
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
