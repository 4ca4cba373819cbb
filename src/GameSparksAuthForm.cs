/*
 * Login form backed by GameSparksManager. On submit, a user holding temporary credentials with the
 * same email is sent to the registration screen; anyone else signs in with the typed email and
 * password. A successful sign-in saves both values to PlayerPrefs. It then either authenticates
 * and closes the screens, or opens the nickname popup when the server asks for one. Guest login
 * and resending the subscription mail are separate public entry points, and failures are reported
 * through SetErrorText.
 */
using GameSparks.Api.Responses;
using Services.GameSparks;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class GameSparksAuthForm : BasicForm
{
	[Header("User Input")]	
	[SerializeField]
	private TMP_InputField userNameInput;
	[SerializeField]
	private TMP_InputField passwordInput;

	[Header("Buttons")]
	[SerializeField]
	private Button authButton;
	[SerializeField]
	private GameObject resendPassButton;
	[SerializeField]
	private GameObject CGUButton;

	[Header("Linked popups")]
	[SerializeField]
	private GameObject namePopup;

	/// <summary>
	/// Holds the credentials of the last sign-in attempt. The success handler reads it to save
	/// PlayerPrefs and to authenticate, so it must be set before that handler runs.
	/// </summary>
	private GameSparksManager.AuthenticateUserData authUserData;

	[SerializeField]
	private UnityEvent OnChangeUserValidated = new UnityEvent();

	private void Start()
	{
		SetErrorText(string.Empty);

		if (authButton != null)
		{
			authButton.onClick.RemoveAllListeners();
			authButton.onClick.AddListener(OnAuthFormSubmit);
		}
	}

	/// <summary>
	/// Callback on authentification button pressed
	/// </summary>
	private void OnAuthFormSubmit()
	{
		var mail = userNameInput.text.Trim();
		var pass = passwordInput.text.Trim();
		
		if (ScreenRegister.Instance != null && GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null )
		{
			UserInfos userInfos = GameSparksManager.Instance.playerDetails.userInfos;
			// Only a player with temporary credentials whose stored email equals the typed one
			// takes this path. The new password is written onto userInfos and assigned back to
			// playerDetails before registration opens.
			if (userInfos.HasTempCredentials && userInfos.email == mail)
			{
				userInfos.password = pass;
				GameSparksManager.Instance.playerDetails.userInfos = userInfos;
				ScreenRegister.Instance.Open(ScreenRegister.Mode.Registration, screenManager.OnRegistration);
				screenManager.Close();
				// The password field is emptied once the password has been handed to the
				// registration flow.
				passwordInput.text = null;
				return;
			}
		}


		authUserData = new GameSparksManager.AuthenticateUserData(mail, pass);
        // The same handler is passed for both error callbacks of SignIn.
        GameSparksManager.Instance.SignIn(OnAuthenticateUserSuccess, authUserData.mail, authUserData.password, OnAuthenticateUserError, OnAuthenticateUserError);
	}


    /// <summary>
    /// Callback on authentification request success
    /// </summary>
    public void OnAuthenticateUserSuccess(ResponseAuthenticateUser response, string email, string password, bool shouldSetNickname)
    {
		// Update components
		if (userNameInput != null) userNameInput.text = email;
		if (passwordInput != null) passwordInput.text = password;

		// update authUserData
		authUserData = new GameSparksManager.AuthenticateUserData(email, password);

		OnAuthenticateUserSuccess(response, shouldSetNickname);
    }

	public  void OnAuthenticateUserSuccess(ResponseAuthenticateUser response)
	{
		// Passing false means this overload always takes the authenticate-and-close branch,
		// whatever the response result.
		OnAuthenticateUserSuccess(response, false);
	}

	public  void OnAuthenticateUserSuccess(ResponseAuthenticateUser response, bool shouldSetNickname)
    {
        PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, authUserData.mail);
        PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, authUserData.password);
        PlayerPrefs.Save();

		if (passwordInput != null)
		{
			passwordInput.text = string.Empty;
		}

		// Proceeds when the server result is Authenticate or the caller did not ask for a
		// nickname. Only with shouldSetNickname true can SwitchToNickname open the popup; any
		// other result is shown as an error.
		if (response.result == ResponseAuthenticateUser.ResultStatus.Authenticate || !shouldSetNickname)
        {
            Singleton<PlayerManager>.Instance.ForceStartLoading();

            Singleton<GameSparksManager>.Instance.AuthenticateUser(authUserData, OnGamesparksAuthUserResponse);

            if (OnChangeUserValidated != null 	)
            {
                OnChangeUserValidated.Invoke();
            }
            if (screenManager != null)
            {
                if (Singleton<GameManager>.Instance != null
                    && Singleton<GameManager>.Instance.SceneController != null
                    && Singleton<GameManager>.Instance.SceneController.IsFading)
                {
                    // While a scene fade is running, FullClose is delayed through Invoke by the
                    // maximum fade time instead of closing immediately.
                    screenManager.Invoke("FullClose", Singleton<GameManager>.Instance.SceneController.MaxFadeTimeS);
                }
                else
                {
                    screenManager.FullClose();
                }

            }
        }
        else if (response.result == ResponseAuthenticateUser.ResultStatus.SwitchToNickname)
        {
            screenManager.ShowScreen(namePopup);
            return;
        }
        else
        {
            SetErrorText("Unrecognised response: " + response.ToString());
        }
    }

    /// <summary>
    /// Callback on authentification request error
    /// </summary>
    private void OnAuthenticateUserError(ResponseAuthenticateUser response)
    {
        if (response.HasRCError)
        {
            SetErrorText(response.RCError.Message);
            // For the ERR999 error type, the resend-password button is hidden and the CGU button
            // is shown.
            if (response.RCError.Type == GameSparksResponseError.TypeSub.ERR999)
            {
                resendPassButton.SetActive(false);
                CGUButton.SetActive(true);
            }
        }
        else if (response.HasGSErrors)
        {
            SetErrorText(response.GSErrors.JSON);
        }
        else
        {
            Debug.LogWarning("Unknown error");
        }
    }
		
    public void OnAuthGuestSubmit()
    {
        Singleton<PlayerManager>.Instance.ForceStartLoading();
        Singleton<GameSparksManager>.Instance.AuthenticateGuest(OnGamesparksAuthUserResponse);

        if (Singleton<GameManager>.Instance != null
            && Singleton<GameManager>.Instance.SceneController != null
            && Singleton<GameManager>.Instance.SceneController.IsFading)
        {
            screenManager.Invoke("FullClose", Singleton<GameManager>.Instance.SceneController.MaxFadeTimeS);
        }
        else
        {
            screenManager.FullClose();
        }
    }

    private void OnGamesparksAuthUserResponse(GameSparks.Api.Responses.AuthenticationResponse response)
    {
        if (response == null)
        {
            // A null response only clears the error text.
            SetErrorText(string.Empty);

            return;
        }

        if (response.HasErrors)
        {
            SetErrorText(response.Errors.JSON.ToString());
        }
        else
        {
		Debug.LogWarning("I am authentified");
            // logged in at this point.
            PlayerManager playerManager = Singleton<PlayerManager>.Instance;
            if (playerManager != null)
            {
                // A successful authentication triggers the player data download.
                playerManager.DownloadData();
            }
        }
    }

    public void OnResendPassSubmit()
    {
        // Uses the trimmed text of the user name field as the address to resend to.
        Singleton<GameSparksManager>.Instance.SignUpWithMail(OnResendPassSubmitSuccess, userNameInput.text.Trim(), OnResendPassSubmitError, null, true);
    }

    private void OnResendPassSubmitSuccess(ResponseSignUpWithMail response)
    {
        SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_SubscriptionMailReposted"), false);
    }

    private void OnResendPassSubmitError(ResponseSignUpWithMail response)
    {
        if (response.HasRCError)
        {
            SetErrorText(response.RCError.Message);
        }
        else if (response.HasGSErrors)
        {
            SetErrorText(response.GSErrors.JSON);
        }
    }

}
