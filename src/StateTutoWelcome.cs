/*
 * Opens the tutorial with a translated welcome panel and starts the base scenario once the panel
 * reports it is shown, or at once when no panel exists.
 */
using UnityEngine;
using AlvaRen;

public class StateTutoWelcome : StateTutoBase
{    
    public StateTutoWelcome(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager)
    {
    }
    protected override void _StartScenario()
    {       
        if (TutorialPanel.Instance != null)
        {
            // The default text is used when the key has no translation.
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get("tutorial_welcome_panel", defaultValue:"<b>Bienvenue!</b>\nAvant de commencer, voici quelques indications pour manœuvrer ton bateau"), _OnPanelShown);
        }
        else
        {
            _OnPanelShown();
        }

    }

    void _OnPanelShown()
    {
        base._StartScenario();
    }
}
