/*
 * Keeps m_container active exactly when the options menu's ReflectionEnabled is true, and treats a
 * missing menu as enabled.
 */
using UnityEngine;

public class ReflectionEnability : MonoBehaviour
{
	private bool IsEnabled
	{
		set
		{
			this.m_isEnabled = value;
			this.m_container.SetActive(value);
		}
	}

	private void OnEnable()
	{
		this.IsEnabled = (this.m_optionsMenu == null || this.m_optionsMenu.ReflectionEnabled);
	}

	private void Update()
	{
		bool flag = this.m_optionsMenu == null || this.m_optionsMenu.ReflectionEnabled;
		// The setting is applied again when something else has toggled the container, which shows
		// up as activeSelf differing from m_isEnabled.
		if (this.m_isEnabled != flag || this.m_isEnabled != this.m_container.activeSelf)
		{
			this.IsEnabled = flag;
		}
	}

	[SerializeField]
	private OptionsMenu m_optionsMenu;

	[SerializeField]
	private GameObject m_container;

	[SerializeField]
	private bool m_isEnabled = true;
}
