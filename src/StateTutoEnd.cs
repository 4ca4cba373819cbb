/*
 * Final tutorial step that shows a closing panel, hides it after the state's validation delay and
 * then runs the base start.
 */
using UnityEngine;
using Services.GameSparks;

public class StateTutoEnd : StateTutoBase
{
    #region StateBaseStruct Members

    public StateTutoEnd(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
                : base(stateData, index, legIndex, manager, null, true) { }

    #endregion

    #region StateBaseClass Members

    protected override void _StartScenario()
    {
        if (TutorialPanel.Instance != null)
        {
            string key = "tutorial_end_panel";
            string keyButtonClose = "tutorial_label_button_close";
            string value = "<b>Super!</b>\nTu peux continuer à naviguer un peu ou <b>retourner au port</b> à l'aide du bouton <color=#ff0000ff>Passer</color>";
            // The close-button label is translated first, with the literal FERMER as its third
            // argument, and is passed as the second argument of the panel text lookup.
            // m_startDelayS is passed to Show as well.
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get(key, Singleton<TranslationManager>.Instance.Get(keyButtonClose, string.Empty, "FERMER"), value), _OnPanelShown, m_startDelayS);
        }
        else
        {
            // With no panel, the base start runs at once.
            _OnPanelShown();
        }
    }

    private void _OnPanelShown()
    {
        if (TutorialPanel.Instance != null)
        {
            TutorialPanel.Instance.Hide(m_stateData.ValidationDelayS);
        }

        base._StartScenario();
    }

    #endregion
}
