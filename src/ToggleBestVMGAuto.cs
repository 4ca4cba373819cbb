/*
 * Shows one of two buttons for the auto best-VMG helper: m_buttonDisabled while the helper is off
 * and m_buttonEnabled while it is on, with both routing clicks to TryToggle. InputManager holds
 * the actual setting. This component mirrors it by applying the current value in Start and then
 * following the toggle event. The whole object deactivates in Awake when the navigation help
 * manager is absent or lacks that helper.
 */
using UnityEngine;

public class ToggleBestVMGAuto : MonoBehaviour
{
    [SerializeField]
    private SpriteSwapButton m_buttonDisabled = null;

    [SerializeField]
    private SpriteSwapButton m_buttonEnabled = null;

    /// <summary>
    /// Pressed if either button is held, whichever one is visible.
    /// </summary>
    public bool IsDown { get { return m_buttonDisabled.IsDown || m_buttonEnabled.IsDown; } }

    private void Awake()
    {
		var navHelpMgr = Singleton<NavigationHelpManager>.Instance;
	    // Deactivating in Awake keeps Start from running, so no listeners are registered when the
	    // helper is unavailable.
	    if (navHelpMgr == null || !navHelpMgr.HasNavHelper(NavHelpType.AUTO_BEST_VMG))
		    gameObject.SetActive(false);
	}
    
    private void Start()
    {
        m_buttonDisabled.gameObject.SetActive(true);
        m_buttonEnabled.gameObject.SetActive(false);

        m_buttonDisabled.Button.onClick.AddListener(TryToggle);
        m_buttonEnabled.Button.onClick.AddListener(TryToggle);

		var inputMgr = Singleton<InputManager>.Instance;
		if (inputMgr != null)
		{
			// Applies the current value before subscribing, so the right button shows from the
			// start instead of only after the first toggle.
			_OnAutoBestVMGToggled(inputMgr.AutoBestVMGEnabled);

          inputMgr.OnAutoBestVMGToggled
              += _OnAutoBestVMGToggled;
        }
    }

    private void OnDestroy()
    {
		var inputMgr = Singleton<InputManager>.Instance;
		if (inputMgr != null)
          inputMgr.OnAutoBestVMGToggled
              -= _OnAutoBestVMGToggled;

        // RemoveAllListeners clears only the listeners added in code, such as TryToggle, and
        // leaves persistent ones set in the inspector.
        m_buttonDisabled.Button.onClick.RemoveAllListeners();
        m_buttonEnabled.Button.onClick.RemoveAllListeners();
    }

    public void TryToggle()
    {
        var inputMgr = Singleton<InputManager>.Instance;
        if (inputMgr == null)
            return;

	    var navHelpMgr = Singleton<NavigationHelpManager>.Instance;
	    // The helper is checked again at click time. The visible button changes only when
	    // InputManager raises OnAutoBestVMGToggled, never directly on the click.
	    if (navHelpMgr != null && navHelpMgr.HasNavHelper(NavHelpType.AUTO_BEST_VMG))
			inputMgr.TryToToggleAutoBestVMG();
    }

    private void _OnAutoBestVMGToggled(bool isAutoBestVMGEnabled)
    {
        m_buttonDisabled.gameObject.SetActive(!isAutoBestVMGEnabled);
        m_buttonEnabled.gameObject.SetActive(isAutoBestVMGEnabled);
    }
}
