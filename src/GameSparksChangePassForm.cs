/*
 * Password change form. PassChangeRequest checks that both trimmed fields are filled and equal,
 * sends the new password through GameSparksManager.UpdateUserPassword, then clears both fields.
 * The response either shows a confirmation text that empties itself after a delay and raises
 * eventOnConfirm, or shows a translated error.
 */
using Services.GameSparks;
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class GameSparksChangePassForm : BasicForm
{
	[Header("User Input")]
	[SerializeField]
	private TMP_InputField newPassInput;
	[SerializeField]
	private TMP_InputField newPassConfirmInput;

	[Header("Misc UI")]
	[SerializeField]
	private EmptyTextAfterDelay confirmText;
	[SerializeField]
	private GameObject closeOnConfirm;

	private string newPass;
	private string newPassConfirm;

	[SerializeField]
	private UnityEvent eventOnConfirm = new UnityEvent();

	protected override void OnEnable()
	{
		base.OnEnable();
	}
    
    private bool IsValid()
	{	
		newPass = newPassInput.text.Trim();
		newPassConfirm = newPassConfirmInput.text.Trim();

		// Emptiness is checked first, so two blank fields report the missing-password message
		// rather than a mismatch.
		if (string.IsNullOrEmpty(newPass) || string.IsNullOrEmpty(newPassConfirm))
		{
			SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PasswordNullError"));
			return false;
		}

		if (newPass != newPassConfirm)
		{
			SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PasswordMatchError"));
			return false;
		}

		return true;
	}

	/// <summary>
	/// Attemp to change user's password
	/// </summary>
	public void PassChangeRequest()
	{
		if (newPassInput != null)
		{
			newPass = newPassInput.text.Trim();
			newPassConfirm = newPassConfirmInput.text.Trim();

			if (IsValid())
			{
				// After validation both strings are equal, so sending the confirmation value sends
				// the new password.
				GameSparksManager.Instance.UpdateUserPassword(OnPasswordChangedResponse, newPassConfirm);
				
				// The fields are cleared as soon as the request is sent, before any response
				// arrives, so a failed change must be typed again.
				newPassInput.text = string.Empty;
				newPassConfirmInput.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Callback for password change response
	/// </summary>
    private void OnPasswordChangedResponse(ResponseChangeUserDetails response)
	{
		// A null response also takes the error branch; otherwise only GameSparks errors count as
		// failure here.
		if (response != null && !response.HasGSErrors)
		{
			if (confirmText != null)
			 	confirmText.SetText(Singleton<TranslationManager>.Instance.Get("user_inscription_PasswordChanged"));
			
			if (eventOnConfirm != null)
			{
				eventOnConfirm.Invoke();

			}
		}
		else
		{
			SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PasswordChangeError"));
		}
	}

}
