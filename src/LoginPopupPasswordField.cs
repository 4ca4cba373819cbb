/*
 * Resets a text input field to masked password content when this object is disabled, using the
 * first input field among the children if none is assigned.
 */
using TMPro;
using UnityEngine;

public class LoginPopupPasswordField : MonoBehaviour
{
	[SerializeField] private TMP_InputField m_inputField = null;

	

	private TMP_InputField  _InputField
	{
		get
		{
			if (m_inputField == null)
			{
				m_inputField = GetComponentInChildren<TMP_InputField>();
			}
			return m_inputField;
		}
	}

	private void    OnDisable()
	{
		ForceContentType();
	}

	/// <summary>
	/// Callers can pass another content type, for example to reveal the text; a missing field is
	/// skipped.
	/// </summary>
	public void     ForceContentType(TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Password)
	{
		var inputField = _InputField;
		if (inputField != null)
		{
			inputField.contentType = contentType;
		}
	}
}
