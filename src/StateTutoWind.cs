/*
 * Shows a panel telling the player which side of the boat the wind comes from, rewrites the text
 * whenever the true wind angle changes sign, and highlights the windsock once the panel is shown.
 * _StartScenario samples the angle before the first display. Update resamples every frame, but
 * only after that first sample. _Reset restores the unsampled state.
 */
using UnityEngine;
using AlvaRen;

public class StateTutoWind : StateTutoBase
{
    bool m_isTwaInit = false;
    /// <summary>
    /// NaN marks "not yet sampled", and _Reset sets both fields back to it.
    /// </summary>
    float m_previousTwa = float.NaN;
    float m_currentTwa = float.NaN;
    /// <summary>
    /// A negative TWA selects the left/port wording; zero or positive selects right/starboard.
    /// </summary>
    string _PanelContent
    {
        get
        {
            return string.Format(
                Singleton<TranslationManager>.Instance.Get("tutorial_wind_panel", defaultValue: "La <color=#f39918ff>manche à air</color> indique la direction du vent. Ici le vent vient du côté {0} de ton bateau ({1})"), 
                m_currentTwa < 0.0f ? "<b>" + Singleton<TranslationManager>.Instance.Get("generic_adj_leftside_m", defaultValue: "gauche") + "</b>" : "<b>" + Singleton<TranslationManager>.Instance.Get("generic_adj_rightside_m", defaultValue: "droit") + "</b>",
                m_currentTwa < 0.0f ? "<b>" + Singleton<TranslationManager>.Instance.Get("generic_portside", defaultValue: "bâbord") + "</b>" : "<b>" + Singleton<TranslationManager>.Instance.Get("generic_starboard", defaultValue: "tribord") + "</b>");
        }
    }

    public StateTutoWind(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager)
    {
    }

    public override void Update()
    {
        if (m_isTwaInit && TutorialPanel.Instance != null)
        {
            _UpdateTwaData();
            // Mathf.Sign returns 1 for zero, so a move from -3 to 0 counts as a change and swaps
            // the text.
            if (Mathf.Sign(m_currentTwa) != Mathf.Sign(m_previousTwa))
            {
                TutorialPanel.Instance.SwitchContent(_PanelContent);
            }
        }

        base.Update();
    }

    void _UpdateTwaData()
    {
        float twa = UsersManager.Instance.LocalUser.BoatData.DisplayedState.Wind.TwaDegrees;
        // Normalizes to [-180, 180): 190 becomes -170, -190 becomes 170, and 180 becomes -180.
        while (twa >= 180.0f)
        {
            twa -= 360.0f;
        }

        while (twa < -180.0f)
        {
            twa += 360.0f;
        }

        // A NaN sample makes previous NaN too; otherwise previous takes the old current value.
        m_previousTwa = float.IsNaN(twa) ? twa : m_currentTwa;
        m_currentTwa = twa;
    }

    protected override void _StartScenario()
    {
        if (TutorialPanel.Instance != null)
        {
            _UpdateTwaData();
            TutorialPanel.Instance.Show(_PanelContent, _OnPanelShown, m_startDelayS);
            // Set after sampling, so the first comparison in Update uses the angle sampled here.
            m_isTwaInit = true;
        }
        else
        {
            _OnPanelShown();
        }
    }

    void _OnPanelShown()
    {
        TutorialHightlightWindSock[] arr = Resources.FindObjectsOfTypeAll<TutorialHightlightWindSock>();
        TutorialHightlightWindSock ins = arr != null && arr.Length > 0 ? arr[0] : null;
        if (ins != null)
        {
            ins.Show();
        }

        base._StartScenario();
    }

    protected override void _Reset()
    {
        if(TutorialHightlightWindSock.Instance != null)
        {
            TutorialHightlightWindSock.Instance.Hide();
        }

        m_isTwaInit = false;
        m_previousTwa = float.NaN;
        m_currentTwa = float.NaN;

        base._Reset();
    }
}
