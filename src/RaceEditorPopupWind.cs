/*
 * Lists wind configurations from a ResponseGetWindConfigs as clones of a template selector and
 * lets the user pick one. On LoadWind it applies the pick to the WindSimulator, closes itself and
 * opens the wind edition and wind time popups. Setup stores the response, and Show requires it
 * before opening. Selectors report clicks through OnSelect, which marks the chosen one and enables
 * the load button.
 */
using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;

public class RaceEditorPopupWind : MonoBehaviour
{
    [SerializeField] private RaceEditorWindSelector m_selectorModel = null;
    [SerializeField] private WindSimulator m_windSim = null;

    [SerializeField] private SpriteSwapButton m_buttonLoad = null;

    private RaceEditorWindSelector m_selected = null;

    [SerializeField] private RaceEditorPopupWindEdition m_windEditionPopup = null;
    [SerializeField] private RaceEditorPopupWindTime m_windTimePopup = null;

    private ResponseGetWindConfigs serverConfigs = null;

    private List<RaceEditorWindSelector> m_selectors = new List<RaceEditorWindSelector>();

    #region methods

    public void Setup(ResponseGetWindConfigs windConfigs)
    {
        if (windConfigs == null || (!windConfigs.IsValid))
        {
            return;
        }

        serverConfigs = windConfigs;

        m_selected = null;

        GameObject go;
        RaceEditorWindSelector selector;
        // Null configs are skipped. Each clone is parented beside the template with its local
        // layout kept.
        foreach (GSWindConfig conf in windConfigs.Data)
        {
            if (conf == null)
            {
                continue;
            }

            go = Instantiate(m_selectorModel.gameObject);
            go.transform.SetParent(m_selectorModel.transform.parent, false);
            selector = go.GetComponent<RaceEditorWindSelector>();
            selector.Setup(conf, this);
            m_selectors.Add(selector);
        }

        if (m_buttonLoad)
        {
            m_buttonLoad.IsEnabled = false;
        }


    }

    public void Show()
    {
        if (serverConfigs != null)
        {
            gameObject.SetActive(true);
            
            foreach (GSWindConfig conf in serverConfigs.Data)
            {
                // Logs every stored config as a warning each time the popup opens.
                Debug.LogWarning("RaceEditorPopupWind windConf: " + conf.ToString());
            }
        }
    }

    public void LoadWind()
    {
        // Without a selection or a simulator the wind is left unchanged, but the popup still
        // closes and the edition and time popups still open.
        if (m_selected != null && m_windSim != null)
        {
            m_windSim.SetupWind(m_selected.WindConfig);
        }
        gameObject.SetActive(false);
        if (m_windEditionPopup != null)
        {
            m_windEditionPopup.Show();
        }
        if (m_windTimePopup != null)
        {
            m_windTimePopup.Show();
        }
    }

    public void OnSelect(RaceEditorWindSelector windSelector)
    {
        // Every listed selector is cleared before the new one is marked, so only windSelector
        // stays marked.
        foreach (RaceEditorWindSelector selector in m_selectors)
        {
            selector.IsSelected = false;
        }

        windSelector.IsSelected = true;
        if (m_buttonLoad)
        {
            m_buttonLoad.IsEnabled = true;
        }

        m_selected = windSelector;
    }
    #endregion methods
}
