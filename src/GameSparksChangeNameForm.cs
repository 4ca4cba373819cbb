/*
 * Nickname change form. When enabled, it pre-fills an empty name field with the player's current
 * nickname. NameChangeRequest validates the trimmed text and sends it through
 * GameSparksManager.SetUserInfos. A successful response re-authenticates from PlayerPrefs, raises
 * OnChangeNameValidated and closes the screens.
 */
using Services.GameSparks;
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class GameSparksChangeNameForm : BasicForm
{
	[Header("User Input")]	
	[SerializeField]
	private TMP_InputField displayNameInput;

	[SerializeField]
	private UnityEvent OnChangeNameValidated = new UnityEvent();

	protected override void OnEnable()
	{
	if(displayNameInput == null) 	return;
		PlayerManager playerManager = Singleton<PlayerManager>.Instance;
		if (playerManager == null) return;

		if (string.IsNullOrEmpty(displayNameInput.text))
		{
			// Only an empty field is filled, so text the user already typed survives re-enabling.
			displayNameInput.text = playerManager.Nickname;
		}
	}

	/// <summary>
	/// Nickname change request
	/// </summary>
	public void NameChangeRequest()
	{
		if (displayNameInput != null)
		{
			// The request is built from default user infos with changeNameTo set to the trimmed
			// text.
			var playerDetails = new UserInfos().FromDefault();
			playerDetails.changeNameTo = displayNameInput.text.Trim();

			// Checks run in order and stop at the first failure: an email-shaped name, any dot,
			// then a length outside 2 to 20 characters. So "a" is too short, "ab" passes and a
			// 21-character name is too long.
			if (RegexUtils.IsValidEmail(playerDetails.changeNameTo))
			{
				SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PseudoIsMail"));
				return;
			}
			if (playerDetails.changeNameTo.Contains("."))
			{
				SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PseudoHaveDot"));
				return;
			}
			if (playerDetails.changeNameTo.Length < 2)
			{
				SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PseudoTooShort", playerDetails.changeNameTo));
				return;
			}
			if (playerDetails.changeNameTo.Length > 20)
			{
				SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_PseudoTooLong", playerDetails.changeNameTo));
				return;
			}

			GameSparksManager.Instance.SetUserInfos(OnNameChangedResponse, playerDetails, OnError, OnError);
		}
	}

    /// <summary>
    /// Callback on change nickname
    /// </summary>
    private void OnNameChangedResponse(ResponseSetUserInfos response)
    {
        if (response != null && !response.HasGSErrors && !response.HasRCError)
        {
            PlayerManager playerManager = Singleton<PlayerManager>.Instance;
            if (playerManager != null)
            {
                // On success nothing happens if PlayerManager is missing; otherwise the scene
                // fades in before re-authenticating.
                Singleton<GameManager>.Instance.SceneController.FadeIn(0);
                Singleton<GameSparksManager>.Instance.AuthenticateUserFromPlayerPrefs();

                if (OnChangeNameValidated != null)
                {
                    OnChangeNameValidated.Invoke();
                }
                screenManager.FullClose();
            }
        }
    }
    
    private void OnError(ResponseSetUserInfos response)
	{
		// Both error callbacks show the response's own error message.
		SetErrorText(response.ErrorMessage);
	}

}
