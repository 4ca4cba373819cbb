/*
 * Log mute toggle in the chat panel, where IsOn means ChatLogsManager logs are shown; Update flips
 * the flag whenever the manager's mute no longer matches it, and a release over the button toggles
 * and closes the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonMuteChatLog : SpriteSwapButton
{
	[SerializeField]
	private ButtonChat m_buttonChat;
	private bool m_isOn;

	private bool IsOn
	{
		get { return m_isOn; }
		set
		{
			m_isOn = value;

			if (ChatLogsManager.Instance.IsMute == value)
			{
				m_buttonChat.ToggleLogMute();
			}
			else
			{
				ChatLogsManager.Instance.IsMute = !value;
			}
		}
	}

	protected override void Update()
	{
		// Check on mute state change
		if (ChatLogsManager.Instance.IsMute == m_isOn)
		{
			m_isOn = !m_isOn;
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
}
