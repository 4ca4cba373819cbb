/*
 * Lists boat configurations from a ResponseGetBoatConfigs as clones of a hidden template selector,
 * keeps at most one selected, and launches a race-course test with that boat through
 * TutorialManager. Setup rebuilds the list and destroys earlier clones. Show opens only when the
 * list is non-empty. Selectors report clicks through OnSelect, which alone enables the test
 * button. LaunchTest needs a selection, both singletons and the manager's override course data,
 * and returns silently if any of these is missing.
 */
using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;

public class RaceEditorPopupTest : MonoBehaviour
{
    [SerializeField] private RaceEditorBoatSelector m_selectorModel = null;

    private RaceEditorBoatSelector m_selected = null;
    private List<RaceEditorBoatSelector> m_selectors = new List<RaceEditorBoatSelector>();

    [SerializeField] private SpriteSwapButton m_btnTest = null;

    #region methods
    #region monobehaviour
    /// <summary>
    /// Marks only the selector equal to selected and clears the rest. A null or unknown argument
    /// leaves nothing selected and disables the test button.
    /// </summary>
    public void OnSelect(RaceEditorBoatSelector selected)
    {
        int size = m_selectors.Count;

        m_selected = null;
        for (int i = 0; i < size; i++)
        {
            RaceEditorBoatSelector selector = m_selectors[i];
            if (selector == null)
                continue;

            if (selected == selector)
            {
                selector.IsSelected = true;
                m_selected = selector;
            }
            else
            {
                selector.IsSelected = false;
            }
        }

        m_btnTest.IsEnabled = (m_selected != null);
    }

    private void Awake()
    {
        m_selectorModel.gameObject.SetActive(false);
        // LaunchTest is attached once here, so rebuilding the list through Setup leaves the
        // button's listener in place.
        m_btnTest.Button.onClick.AddListener(LaunchTest);
    }
    #endregion monobehaviour

    public void Show()
    {
        if (m_selectors.Count == 0)
            return;

        gameObject.SetActive(true);
    }

    public void Setup(ResponseGetBoatConfigs response)
    {
        _Reset();

        if (response == null || !response.IsValid)
            return;

        GameObject go;
        RaceEditorBoatSelector selector;
        foreach(var boatConf in response.Data)
        {
            // Null configs are skipped, so the list can hold fewer selectors than response.Data
            // has entries.
            if (boatConf == null)
                continue;

            go = Instantiate(m_selectorModel.gameObject);
            go.transform.SetParent(m_selectorModel.transform.parent, false);
            selector = go.GetComponent<RaceEditorBoatSelector>();
            selector.Setup(boatConf, this);
            m_selectors.Add(selector);
        }
    }

    public void LaunchTest()
    {
        if (m_selected == null)
            return;

        RaceEditorDataManager rdm = Singleton<RaceEditorDataManager>.Instance;
        if (rdm == null)
            return;

        TutorialManager tm = TutorialManager.Instance;
        if (tm == null)
            return;

        StateTutoLoading.OverrideRaceCourse orc = rdm.OverrideRaceCourseData;
        if (orc == null)
            return;

        // The boat starts from RaceEditorStartPoint.OverrideBoatStart. Afterwards the selection is
        // cleared, so the button stays disabled until a new pick.
        tm.LaunchRaceCourseTest(orc, m_selected.BoatConfig, RaceEditorStartPoint.OverrideBoatStart, null);
        DeselectAll();
    }

    public void DeselectAll()
    {
        int size = m_selectors.Count;
        for (int i = 0; i < size; i++)
        {
            RaceEditorBoatSelector selector = m_selectors[i];
            if (selector != null)
                selector.IsSelected = false;
        }

        m_selected = null;
        m_btnTest.IsEnabled = false;
    }

    /// <summary>
    /// Destroys each clone's GameObject and empties the list. Unity defers the actual destruction
    /// until the end of the frame, but the list is cleared at once.
    /// </summary>
    private void _Reset()
    {
        int size = m_selectors.Count;
        for (int i = 0; i < size; i++)
        {
            RaceEditorBoatSelector selector = m_selectors[i];
            if (selector != null)
                Destroy(selector.gameObject);
        }
        m_selectors.Clear();

        m_selected = null;
        m_btnTest.IsEnabled = false;
    }
    #endregion methods
}
