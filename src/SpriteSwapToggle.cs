/*
 * Shows exactly one of two SpriteSwapButtons as the on or off state of a toggle, activating the on
 * button and deactivating the off button (or the reverse). Start wires both buttons' clicks to
 * Toggle, which flips the state through Set. Set swaps which button is active and, when the value
 * really changes, notifies both the bool listeners and the listeners that take this toggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class SpriteSwapToggleEvent : UnityEvent<bool> { }

[System.Serializable]
public class SpriteSwapToggleThisEvent : UnityEvent<SpriteSwapToggle> { }

public class SpriteSwapToggle : MonoBehaviour {
	[SerializeField]
	private bool m_isOn = false;
	[SerializeField]
	private SpriteSwapButton m_buttonOn = null;
	[SerializeField]
	private SpriteSwapButton m_buttonOff = null;

	[SerializeField]
	protected SpriteSwapToggleEvent m_onToggleListener = new SpriteSwapToggleEvent();
	[SerializeField]
	protected SpriteSwapToggleThisEvent m_onToggleListenerThis = new SpriteSwapToggleThisEvent();
	[SerializeField]
	protected bool m_isAutoToggle = true;

	public bool IsOn
	{
		get { return m_isOn; }
		set { Set(value); }
	}

	private void Start()
	{
		// Removing before adding keeps Toggle registered at most once per button, even if it was
		// already added.
		m_buttonOn.Button.onClick.RemoveListener(Toggle);
		m_buttonOn.Button.onClick.AddListener(Toggle);
		m_buttonOff.Button.onClick.RemoveListener(Toggle);
		m_buttonOff.Button.onClick.AddListener(Toggle);

		// Applies the serialized state without notifying listeners.
		Set(m_isOn, false);
	}

	public void Set(bool value, bool canInvokeEvent = true)
	{
		// Listeners fire only on a real change; Set(true) while already on just re-applies the
		// active states.
		bool invokeEvent = canInvokeEvent && !(value == m_isOn);
		m_isOn = value;
		m_buttonOff.gameObject.SetActive(!value);
		m_buttonOn.gameObject.SetActive(value);

		if (invokeEvent)
		{
			_InvokeEvent();
		}
	}

	public void Toggle()
	{
		if (m_isAutoToggle)
		{
			IsOn = !m_isOn;
		}
		else
		{
			// Without auto toggle the state stays unchanged, and listeners receive the current
			// m_isOn.
			_InvokeEvent();
		}
	}

	public void AddListener(UnityAction<bool> listener)
	{
		if (listener != null)
		{
			m_onToggleListener.AddListener(listener);
		}
	}

	public void AddListener(UnityAction<SpriteSwapToggle> listener)
	{
		if (listener != null)
		{
			m_onToggleListenerThis.AddListener(listener);
		}
	}

	public void RemoveListener(UnityAction<bool> listener)
	{
		if (listener != null)
		{
			m_onToggleListener.RemoveListener(listener);
		}
	}

	public void RemoveListener(UnityAction<SpriteSwapToggle> listener)
	{
		if (listener != null)
		{
			m_onToggleListenerThis.RemoveListener(listener);
		}
	}

	public void RemoveAllListeners()
	{
		m_onToggleListener.RemoveAllListeners();
		m_onToggleListenerThis.RemoveAllListeners();
	}

	private void _InvokeEvent()
	{
		if (m_onToggleListener != null)
			m_onToggleListener.Invoke(m_isOn);

		if (m_onToggleListenerThis != null)
			m_onToggleListenerThis.Invoke(this);
	}
}
