/*
 * End step for lesson ten. It marks the lesson finished at index 9, flags the OBRAREN window for
 * the next load on a first finish, sends user info, and replaces the tutorial UI with the mission
 * end screen. Unlike the earlier lesson-end steps, it unlocks and selects no further lesson.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEndSchool10 : StateTutoBase
{
    public StateTutoEndSchool10( TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager )
                : base( stateData, index, legIndex, manager, null, true ) { }

    protected override void _StartScenario()
    {
        // Checked before the flag is set, so the OBRAREN window opens only the first time lesson ten
        // is finished.
        if (TutorialManager.Instance.mission_finished_list[9] == 0)
        {
            TutorialManager.Instance.onNextLoadingOpenOBRARENWindow = true;
        }
        // Set after the check above. The user info with 10 is sent on every finish, not only the
        // first.
        TutorialManager.Instance.mission_finished_list[9] = 1;
        if (Singleton<GameSparksManager>.Instance != null)
            Singleton<GameSparksManager>.Instance.SetUserInfos(null, 10);

        if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide( m_stateData.ValidationDelayS );
        }

        // The end screen title uses the lesson-ten menu key.
        if (Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Instance.SetTextMission(Singleton<TranslationManager>.Instance.Get("sailing_school_menu_title_10", string.Empty, "De l'eau aux bouées"));
            Singleton<EndScreenMissionManager>.Instance.Show();
        }

        if (TutorialKeyDisplayManager.Instance)
            TutorialKeyDisplayManager.Instance.Hide();

        // The right UI part hidden here is shown again by _Reset.
        if (TutorialUI.Instance)
            TutorialUI.Instance.SetRightPart(false);

        base._StartScenario();
    }

    /// <summary>
    /// Restores the end screen and right UI part, then the base reset.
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
