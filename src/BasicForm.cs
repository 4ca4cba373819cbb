using UnityEngine;
using TMPro;

/// <summary>
/// Base of the login popup forms: one message label, shown in the error or the info colour, and
/// the login menu that shows and hides the popups.
/// </summary>
public abstract class BasicForm : MonoBehaviour
{
	[Header("Form")]
	[SerializeField]
	private GSLoginMenuSingleton m_screenManager = null;
	[SerializeField]
	private TextMeshProUGUI m_errorText = null;
	[SerializeField]
	private Color m_errorColor = Color.red;
	[SerializeField]
	private Color m_infoColor = Color.white;

	/// <summary>
	/// The menu set in the inspector, else the one above this form, else the singleton.
	/// </summary>
	protected GSLoginMenuSingleton screenManager
	{
		get
		{
			if (m_screenManager == null)
			{
				m_screenManager = GetComponentInParent<GSLoginMenuSingleton>();
			}
			if (m_screenManager == null)
			{
				m_screenManager = Singleton<GSLoginMenuSingleton>.Instance;
			}
			return m_screenManager;
		}
	}

	protected virtual void OnEnable()
	{
	}

	/// <summary>
	/// An empty message clears the label. Without a label the message goes to the log.
	/// </summary>
	public void SetErrorText(string message, bool isError = true)
	{
		if (m_errorText == null)
		{
			if (!string.IsNullOrEmpty(message))
			{
				if (isError)
				{
					Debug.LogWarning("[" + GetType().Name + "] " + message, this);
				}
				else
				{
					Debug.Log("[" + GetType().Name + "] " + message, this);
				}
			}
			return;
		}

		m_errorText.text = message;
		m_errorText.color = isError ? m_errorColor : m_infoColor;
	}
}
