/*
 * Lets a sandbox session pick a boat from the server's list and reload the tutorial with it. In
 * sandbox mode Start waits for GameSparksManager and requests boat configs. _OnDBBoatConfigs
 * clones the hidden selector template once per config and marks the panel initialised. It then
 * runs a load that ForceLoad queued earlier or, if nothing has been loaded yet, loads the first
 * boat. Selectors report clicks through OnSelect, which keeps at most one selected and enables the
 * load button. _LoadSelected copies the chosen config into TutorialManager and moves its state
 * machine to the loading state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SandboxLoadBoatPanel : Singleton<SandboxLoadBoatPanel>
{
    /// <summary>
    /// Static, so it outlives this panel and lets a recreated panel find the previously loaded boat
    /// through Loaded.
    /// </summary>
    public static string LoadedAssetBundleName;

    public SandboxLoadBoatSelector Selected { get; private set; }
    public SandboxLoadBoatSelector Loaded
    {
        get
        {
            // Looked up lazily by bundle name and cached; ForceLoad and _LoadSelected reset the
            // cache.
            if (m_loaded == null)
            {
                m_loaded = _FindSelector(LoadedAssetBundleName);
            }

            return m_loaded;
        }
    }

    [SerializeField]
    private SandboxLoadBoatSelector m_selectorModel;

    [SerializeField]
    private SpriteSwapButton m_btnLoad;
    
    [SerializeField]
    private GameObject m_container;

    private SandboxLoadBoatSelector m_loaded;
    private bool m_isInit;
    /// <summary>
    /// Bundle name requested by ForceLoad before the selectors existed; consumed once by
    /// _OnDBBoatConfigs.
    /// </summary>
    private string m_pushedLoadABName;

    private List<SandboxLoadBoatSelector> m_selectors = new List<SandboxLoadBoatSelector>();

    #region MonoBehaviour

    protected override void OnAwake()
    {
        Selected = null;
        // The template is only cloned and never shown itself.
        m_selectorModel.gameObject.SetActive(false);
        
        m_btnLoad.Button.onClick.AddListener(_LoadSelected);

        m_container.SetActive(false);
    }

    private IEnumerator Start()
    {
        if(TutorialManager.Instance == null || !TutorialManager.Instance.SandboxMode)
        {
            // Outside sandbox mode no configs are requested, so m_isInit stays false and _Show
            // never opens the container.
            m_isInit = false;
            yield break;
        }

        yield return new WaitUntil(() => Singleton<GameSparksManager>.Instance != null);
        Singleton<GameSparksManager>.Instance.GetBoatConfigs(_OnDBBoatConfigs, null, null);
    }

    #endregion

    /// <summary>
    /// Passing null, or a selector not in the list, clears every selection and disables the load
    /// button.
    /// </summary>
    public void OnSelect(SandboxLoadBoatSelector selected = null)
    {
        int size = m_selectors.Count;
        Selected = null;
        SandboxLoadBoatSelector selector;
        for (int i = 0; i < size; i++)
        {
            if((selector = m_selectors[i]) == null)
            {
                continue;
            }

            if(selected == selector)
            {
                selector.IsSelected = true;
                Selected = selector;
            }
            else
            {
                selector.IsSelected = false;
            }
        }
        
        m_btnLoad.IsEnabled = Selected != null;
    }

    public bool ForceLoad(string assetBundleName)
    {
        // The previous load record is cleared first. If the name then matches no selector, nothing
        // is selected, _LoadSelected returns early and the method still returns true.
        LoadedAssetBundleName = null;
        m_loaded = null;
        Debug.LogWarningFormat("Force loading of {0}".ColorTo("f2ad24"), assetBundleName);

        if(!m_isInit)
        {
            // Before initialisation the request is stored and replayed by _OnDBBoatConfigs; a
            // later call overwrites an earlier one.
            m_pushedLoadABName = assetBundleName;
            return false;
        }

        OnSelect(_FindSelector(assetBundleName));
        _LoadSelected();
        return true;
    }

    public void Show()
    {
        // Started and stopped by name, so a repeated Show restarts the wait instead of stacking a
        // second one.
        StopCoroutine("_Show");
        StartCoroutine("_Show");
    }

    public void Hide()
    {
        StopCoroutine("_Show");
        m_container.SetActive(false);
    }

    private IEnumerator _Show()
    {
        if(TutorialManager.Instance == null || !TutorialManager.Instance.SandboxMode)
        {
            m_isInit = false;
            Hide();
            yield break;
        }

        // The container opens only after the boat list has been built.
        yield return new WaitUntil(() => m_isInit);
        m_container.SetActive(true);
    }

    private void _OnDBBoatConfigs(Services.GameSparks.ResponseGetBoatConfigs response)
    {
        // Destroys selectors from any earlier response so they are not duplicated.
        _Reset();

        if(response == null || !response.IsValid)
        {
            return;
        }

        GameObject newSelectorObj;
        SandboxLoadBoatSelector selector;
        foreach(GSBoatConfig config in response.Data)
        {
            if(config == null)
            {
                continue;
            }

            newSelectorObj = Instantiate(m_selectorModel.gameObject);
            // Parented beside the template, keeping its local layout.
            newSelectorObj.transform.SetParent(m_selectorModel.transform.parent, false);
            selector = newSelectorObj.GetComponent<SandboxLoadBoatSelector>();
            selector.Setup(config, this);
            m_selectors.Add(selector);
        }

        m_isInit = true;

        if(!string.IsNullOrEmpty(m_pushedLoadABName))
        {
            ForceLoad(m_pushedLoadABName);
            m_pushedLoadABName = null;
            return;
        }

        // Auto-loads the first boat only when no bundle has been recorded as loaded yet.
        if(string.IsNullOrEmpty(LoadedAssetBundleName) && m_selectors.Count > 0)
        {
            OnSelect(m_selectors[0]);
            _LoadSelected();
        }
    }

    private void _Reset()
    {
        int size = m_selectors.Count;
        SandboxLoadBoatSelector selector;
        for (int i = 0; i < size; i++)
        {
            if((selector = m_selectors[i]) != null)
            {
                Destroy(selector.gameObject);
            }
        }

        m_selectors.Clear();
        Selected = null;
        m_btnLoad.IsEnabled = false;
    }

    private void _LoadSelected()
    {
        if(Selected == null)
        {
            return;
        }
        
        if(Selected.BoatConfig == null)
        {
            Debug.LogWarning("No boat config set".ColorTo("f2ad24"));
            return;
        }

        if(TutorialManager.Instance == null)
        {
            Debug.LogWarning("tutorial manager not found".ColorTo("f2ad24"));
            return;
        }

        // The load needs the tutorial's data at index 0; each failed check here logs and leaves
        // the previous load record untouched.
        if (!TutorialManager.Instance.GetData(0).HasValue)
        {
            Debug.LogWarning("No tutorial state data found".ColorTo("f2ad24"));
            return;
        }

        // Recorded before the state change so Loaded and the auto-load check see the new boat.
        LoadedAssetBundleName = Selected.AssetBundleName;
        m_loaded = Selected;

        TutorialManager.Instance.NewBoatConfig = new AlvaRen.Common.Config.BoatConfig(Selected.BoatConfig);
        TutorialManager.Instance.StateMachine.ChangeState("StateTutoLoading", new StateTutoBase.Args(0, true, false), true);
        // Clears the selection and disables the load button once the load has been started.
        OnSelect();
    }

    private SandboxLoadBoatSelector _FindSelector(string assetBundleName)
    {
        if(string.IsNullOrEmpty(assetBundleName))
        {
            return null;
        }
        int size = m_selectors != null ? m_selectors.Count : 0;
        SandboxLoadBoatSelector selector;
        for (int i = 0; i < size; i++)
        {
            if((selector = m_selectors[i]) == null)
            {
                continue;
            }

            if(selector.AssetBundleName == assetBundleName)
            {
                return selector;
            }
        }

        return null;
    }
}
