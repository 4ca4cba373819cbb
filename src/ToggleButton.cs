/*
 * Presents an on/off switch as two Buttons, one shown for each state. While auto toggle is on,
 * clicking either button flips the state, swaps which button is active, and reports the new value
 * through m_toggleListener. In group mode, switching one on switches off the other ToggleButtons
 * under the group parent through IsOn, which fires no toggle events. Disabling dims the object and
 * blocks toggling unless the toggle is forced.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//========================================
[Serializable] public class ToggleButtonEvent : UnityEvent<bool> { }

//========================================
public class ToggleButton : MonoBehaviour
{
    //===========================================
    [SerializeField] private Button m_buttonOn;
    [SerializeField] private Button m_buttonOff;
    [SerializeField] private bool m_isGroup;
    /// <summary>
    /// The group parent defaults to this object's parent the first time a grouped toggle is
    /// switched on.
    /// </summary>
    [SerializeField] private Transform m_groupParent;

    private CanvasGroup m_canvasGroup;
    private bool m_isOn;
    private bool m_isEnabled = true;
    private bool m_isAutoToggle = true;

    [SerializeField] protected ToggleButtonEvent m_toggleListener = new ToggleButtonEvent();

    //===========================================
    private CanvasGroup _CanvasGroup { get { return (m_canvasGroup == null) ? (m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>()) : m_canvasGroup; } }
    public bool IsEnabled
    {
        get { return m_isEnabled; }
        set
        {
            m_isEnabled = value;
            // Re-setting IsOn refreshes which button is shown. A button that has a
            // SpriteSwapButton takes the enabled flag on that component instead of on the Button
            // itself.
            _CanvasGroup.alpha = (value)? 1 : 0.5f;
            IsOn = m_isOn;

            var spriteSwap = m_buttonOn.GetComponent<SpriteSwapButton>();
            if (spriteSwap != null)
            {
                spriteSwap.IsEnabled = value;
            }
            else
            {
                m_buttonOn.enabled = value;
            }

            spriteSwap = m_buttonOff.GetComponent<SpriteSwapButton>();
            if (spriteSwap != null)
            {
                spriteSwap.IsEnabled = value;
            }
            else
            {
                m_buttonOff.enabled = value;
            }
        }
    }

    public bool IsAutoToggle
    {
        get { return m_isAutoToggle; }
        set
        {
            if (m_isAutoToggle == value) return;
            m_isAutoToggle = value;
            // Both are removed first, so Toggle is never registered twice when auto toggle is
            // turned back on.
            m_buttonOn.onClick.RemoveListener(Toggle);
            m_buttonOff.onClick.RemoveListener(Toggle);

            if (value)
            {
                m_buttonOn.onClick.AddListener(Toggle);
                m_buttonOff.onClick.AddListener(Toggle);
            }
        }
    }

    //===========================================
    void Awake()
    {
        // Default is already true, so the setter returns at once; the Toggle hooks are added here.
        if (m_isAutoToggle)
        {
            m_buttonOn.onClick.AddListener(Toggle);
            m_buttonOff.onClick.AddListener(Toggle);
        }
        IsAutoToggle = m_isAutoToggle;
    }

    //===========================================
    void OnEnable()
    {
        IsOn = m_isOn;
        // Re-running both setters restores the visible button and the dimming after OnDisable
        // changed them.
        IsEnabled = IsEnabled;
    }

    //===========================================
    void OnDisable()
    {
        // Only the visuals change here; m_isOn is kept, and OnEnable puts the visuals back.
        m_buttonOn.gameObject.SetActive(false);
        m_buttonOff.gameObject.SetActive(true);
    }

    //===========================================
    public bool IsOn
    {
        // Reads false while disabled, even if the stored state is on.
        get { return m_isOn && m_isEnabled; }
        set
        {
            m_isOn = value;

            m_buttonOn.gameObject.SetActive(value);
            m_buttonOff.gameObject.SetActive(!value);

            // Only switching on affects the group. The other buttons get false, which returns
            // here, so no chain of updates follows.
            if (!m_isGroup || !value) return;

            if (m_groupParent == null)
            {
                m_groupParent = transform.parent;
            }

            var toggleButtonAry = m_groupParent.GetComponentsInChildren<ToggleButton>();
            for (int i = 0, imax = toggleButtonAry == null ? 0 : toggleButtonAry.Length; i < imax; ++i)
            {
                var toggleButton = toggleButtonAry[i];
                // GetComponentsInChildren includes this button when it sits under the group
                // parent, hence the skip.
                if (toggleButton == null || toggleButton == this) continue;
                toggleButton.IsOn = false;
            }
        }
    }

    //===========================================
    public void AddToggleListener(UnityAction<bool> listener)
    {
        if (listener != null)
        {
            m_toggleListener.AddListener(listener);
        }
    }

    public void AddClickListener(UnityAction listener)
    {
        if (listener == null) return;

        m_buttonOn.onClick.AddListener(listener);
        m_buttonOff.onClick.AddListener(listener);
    }

    //===========================================
    public void RemoveToggleListener(UnityAction<bool> listener)
    {
        if (listener != null)
        {
            m_toggleListener.RemoveListener(listener);
        }
    }

    public void RemoveClickListener(UnityAction listener)
    {
        if (listener == null) return;

        m_buttonOn.onClick.RemoveListener(listener);
        m_buttonOff.onClick.RemoveListener(listener);
    }

    public void RemoveAllToggleListeners()
    {
        m_toggleListener.RemoveAllListeners();
    }

    public void RemoveAllClickListener()
    {
        m_buttonOn.onClick.RemoveAllListeners();
        m_buttonOff.onClick.RemoveAllListeners();

        // Clearing all click listeners also drops Toggle, so it is added back while auto toggle is
        // on.
        if (m_isAutoToggle)
        {
            m_buttonOn.onClick.AddListener(Toggle);
            m_buttonOff.onClick.AddListener(Toggle);
        }
    }

    //===========================================
    public void Toggle()
    {
        Toggle(false);
    }

    /// <summary>
    /// When disabled, only a forced toggle proceeds, and it enables the button first so that the
    /// reported IsOn matches the new state.
    /// </summary>
    public void Toggle(bool shouldForce)
    {
        if (!m_isEnabled)
        {
            if (!shouldForce) return;

            IsEnabled = true;
        }

        IsOn = !m_isOn;
        
        if (m_toggleListener != null)
        {
            m_toggleListener.Invoke(IsOn);
        }
    }

    //===========================================
    public void ForceToggle(bool value, bool shouldDispatchEvent = false)
    {
        // Sets the state directly rather than flipping it, and fires the toggle event only when
        // asked to.
        IsEnabled = true;
        IsOn = value;

        if (shouldDispatchEvent && m_toggleListener != null)
        {
            m_toggleListener.Invoke(IsOn);
        }
    }
}
