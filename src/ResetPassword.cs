/*
 * Sends a password-reset request for the typed email and reports the outcome through the sign-in
 * form. Update keeps the button enabled only while the trimmed, lowercased email passes validation
 * and no request is running. A click restarts the request coroutine, which sends the web request,
 * reads the "result" field of the JSON reply and picks a translated message. _OnDone shows that
 * message and clears the running flag after a delay, which lets Update re-enable the button.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ResetPassword : MonoBehaviour
{
	[SerializeField] private Button m_button = null;
	[SerializeField] private TMP_InputField m_emailInput = null;

	[SerializeField] private GameSparksAuthForm m_signInForm = null;

	private bool m_isRunning;

	private void Awake()
	{
		if (m_button == null)
		{
			m_button = GetComponent<Button>();
		}

		m_button.onClick.AddListener(_OnClick);
	}

	private void OnDestroy()
	{
		if (m_button != null)
		{
			m_button.onClick.RemoveListener(_OnClick);
		}
	}

	private void Update()
	{
		// While a request is in flight the button stays disabled, because Update would otherwise
		// re-enable it for a valid email.
		if (this.m_isRunning)
		{
			return;
		}

		string email = this.m_emailInput.text.Trim().ToLower();
		m_button.interactable = RegexUtils.IsValidEmail(email);
	}

	private void _OnClick()
	{
		StopAllCoroutines();
		StartCoroutine(_ResetPasswordCallback());
	}

	private IEnumerator _ResetPasswordCallback()
	{
		this.m_isRunning = true;
		m_button.interactable = false;

		TranslationManager	tmInstance = TranslationManager.Instance;

		string email = this.m_emailInput.text.Trim().ToLower();
		if (!RegexUtils.IsValidEmail(email))
		{
			yield return _OnDone(Singleton<TranslationManager>.Instance.Get("password_reset_error_email_invalid", string.Empty, "Invalid email"));
			yield break;
		}

		using (UnityWebRequest request = GameSparksManager.CallbackResetPassword(email))
		{
			// No request could be built, so an empty error text is shown before the flag is
			// cleared.
			if (request == null)
			{
				yield return _OnDone();
				yield break;
			}

			yield return request.SendWebRequest();

			string bodyJson = (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) ? request.downloadHandler.text : null;
			Dictionary<string, object> dict = bodyJson != null ? Json.Deserialize(bodyJson) as Dictionary<string, object> : null;
			// This fallback stays when the reply is empty, is not a JSON object or has no result,
			// so those cases count as failures.
			string resultStr = "SendGrid Error";
			if (dict != null && dict.TryGetValue("result", out var result) && result != null)
			{
				resultStr = result.ToString();
			}

			// Parse result
			if (request.isNetworkError || resultStr != "MailSent")
			{
				if (resultStr == "Unknown")
				{
					// {0} becomes the typed email in italics followed by a space, or nothing if
					// the field is empty.
					yield return _OnDone((tmInstance != null ? tmInstance.Get("password_reset_error_email_unknown", null, "Email {0}unknown, your password could not be reset") : "Email {0}unknown, your password could not be reset").Replace("{0}", !string.IsNullOrEmpty(this.m_emailInput.text) ? $"<i>{this.m_emailInput.text}</i> " : string.Empty));
				}
				else
				{
					yield return _OnDone(tmInstance != null ? tmInstance.Get("password_reset_error_generic", null, "Error reseting your password") : "Error reseting your password");
				}
				yield break;
			}
		}

		yield return _OnDone(tmInstance != null ? tmInstance.Get("password_reset_success", null, "Password successfully reset, please check your emails") : "Password successfully reset, please check your emails", false);
	}

	private IEnumerator _OnDone(string logText = "", bool isError = true, float delayS = 1f)
	{
		if (this.m_signInForm != null)
		{
			this.m_signInForm.SetErrorText(logText, isError);
		}

		yield return new WaitForSeconds(delayS);

		this.m_isRunning = false;
	}

}
