/*
 * Mute toggle shown in the chat panel, where IsOn means chat is not muted; its flag and labels
 * follow ButtonChat.IsMute, and a release over it flips the state and closes the panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class ButtonMuteChat : SpriteSwapButton
{
	[SerializeField]
	private TextMeshProUGUI m_labelOn;
	[SerializeField]
	private TextMeshProUGUI m_labelOff;
	[SerializeField]
	private ButtonChat m_buttonChat;
	private bool m_isOn = true;

	public bool IsOn
	{
		get { return m_isOn; }
		set
		{
			m_isOn = value;
			_UpdateLabels();

			// When IsMute equals the new value the mute goes through ToggleGlobalMute so log mute
			// is saved or restored; otherwise IsMute is set directly.
			if (m_buttonChat.IsMute == value)
			{
				m_buttonChat.ToggleGlobalMute();
			}
			else
			{
				m_buttonChat.IsMute = !value;
			}
		}
	}

	private void Start()
	{
		_UpdateLabels();
	}

	protected override void Update()
	{
		// Check on mute state change
		if (m_buttonChat.IsMute == m_isOn)
		{
			m_isOn = !m_isOn;
			_UpdateLabels();
		}

		base.Update();
	}

	public void Toggle()
	{
		IsOn = !m_isOn;
	}

	protected override void _OnUp(BaseEventData eventData)
	{
		base._OnUp(eventData);

		if (m_pointerStatus.Over)
		{
			Toggle();
			m_buttonChat.CloseChatContent();
		}
	}

	// ***********************************************************************************
	// LABELS
	// ***********************************************************************************

	private void _UpdateLabels()
	{
		m_labelOn.gameObject.SetActive(!m_isOn);
		m_labelOff.gameObject.SetActive(m_isOn);
	}
}
