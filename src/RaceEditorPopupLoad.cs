/*
 * Lists race courses from a ResponseGetRaceCourses as clones of a hidden template selector, keeps
 * at most one of them selected, and on Load passes the chosen course's JSON to the
 * RaceEditorDataManager singleton. Setup must run before Show, because Show will not open while
 * the list is empty. Each Setup destroys the clones from the earlier call before building new
 * ones. Selectors report clicks through OnSelect, which is the only place that marks a selection
 * and enables the load button.
 */
using System.Collections.Generic;
using Services.GameSparks;
using UnityEngine;

public class RaceEditorPopupLoad : MonoBehaviour
{
    [SerializeField] private RaceEditorRaceCourseSelector m_selectorModel = null;

    private RaceEditorRaceCourseSelector m_selected = null;
    private List<RaceEditorRaceCourseSelector> m_selectors = new List<RaceEditorRaceCourseSelector>();

    [SerializeField] private SpriteSwapButton m_buttonLoad = null;

    #region methods
    /// <summary>
    /// Walks every selector, marking the one equal to selected and clearing the rest. If selected
    /// is null or not in the list, nothing stays selected and the load button is disabled.
    /// </summary>
    public void OnSelect(RaceEditorRaceCourseSelector selected)
    {
        int size = m_selectors.Count;

        m_selected = null;
        for (int i = 0; i < size; i++)
        {
            RaceEditorRaceCourseSelector selector = m_selectors[i];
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

        m_buttonLoad.IsEnabled = (m_selected != null);
    }

    #region monobehaviour
    private void Awake()
    {
        // The template exists only as the source for Instantiate, so it is hidden and never
        // appears as a course entry.
        m_selectorModel.gameObject.SetActive(false);
    }
    #endregion monobehaviour

    #region public
    public void Show()
    {
        if (m_selectors.Count == 0)
            return;

        gameObject.SetActive(true);
    }

    public void Setup(ResponseGetRaceCourses response)
    {
        _Reset();

        if (response == null || !response.IsValid)
            return;

        GameObject go;
        RaceEditorRaceCourseSelector selector;
        string json;
        foreach(var raceEntry in response.CollectionByDesc)
        {
            // Entries whose JSON is null are skipped. raceEntry.Value indexes JsonList, and
            // raceEntry.Key becomes the selector's first Setup argument.
            if ((json = response.JsonList[raceEntry.Value]) == null)
                continue;

            go = Instantiate(m_selectorModel.gameObject);
            // Passing false keeps the clone's local layout rather than its world position, so it
            // sits beside the template.
            go.transform.SetParent(m_selectorModel.transform.parent, false);
            selector = go.GetComponent<RaceEditorRaceCourseSelector>();
            selector.Setup(raceEntry.Key, json, this);
            m_selectors.Add(selector);
        }
    }

    public void Load()
    {
        if (m_selected == null)
            return;

        RaceEditorDataManager rdm = Singleton<RaceEditorDataManager>.Instance;
        if (rdm == null)
            return;

        rdm.JsonData = m_selected.JsonData;

        // Clearing the selection after the hand-over disables the load button until the user picks
        // again.
        DeselectAll();
    }
    #endregion public

    #region private
    public void DeselectAll()
    {
        int size = m_selectors.Count;
        for (int i = 0; i < size; i++)
        {
            RaceEditorRaceCourseSelector selector = m_selectors[i];
            if (selector != null)
                selector.IsSelected = false;
        }

        m_selected = null;
        m_buttonLoad.IsEnabled = false;
    }

    private void _Reset()
    {
        int size = m_selectors.Count;
        for (int i = 0; i < size; i++)
        {
            RaceEditorRaceCourseSelector selector = m_selectors[i];
            if (selector != null)
                Destroy(selector.gameObject);
        }
        m_selectors.Clear();

        m_selected = null;
        m_buttonLoad.IsEnabled = false;
    }
    #endregion private
    #endregion methods
}
