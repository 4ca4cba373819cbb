/*
 * Registration form that signs a player up by email through the GameSparksManager singleton. Start
 * wires the register and change-name buttons, and the terms toggle and mail field keep the
 * register button interactable only while the mail has at least 4 characters and the toggle is on.
 * Submitting stores the trimmed mail in registerUserData, checks it with RegexUtils.IsValidEmail
 * and calls SignUpWithMail. On success the mail is saved in PlayerPrefs, the login popup opens
 * with its password field set to standard content type, autofill fields are refreshed and the
 * password-sent popup replaces this one; failures are shown through SetErrorText from BasicForm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Services.GameSparks;

public class GameSparksRegisterForm : BasicForm
{
    [Header("User Input")]
    [SerializeField]
    private TMP_InputField displayNameInput;

    [SerializeField]
    private TMP_InputField userNameInput;

    [SerializeField]
    private Toggle cguToggle;

    [SerializeField]
    private TMP_InputField mailInput;

    [Header("Buttons")]
    [SerializeField]
    private Button registerButton;

    [SerializeField]
    private Button changeNameButton;

    [Header("Linked popups")]
    [SerializeField]
    private GameObject loginPopup = null;

    [SerializeField]
    private GameObject m_passwordSentPopup = null;

    [SerializeField]
    private TextMeshProUGUI m_passwordSentPopupLabel = null;

    [SerializeField]
    private GameObject m_registerPopup = null;

    /// <summary>
    /// Rebuilt by SetData on each submit; its mail is read by the validation, the request and the
    /// success handler.
    /// </summary>
    private GameSparksManager.RegisterUserData registerUserData;

    void Start()
    {
        // Starts with an empty error label.
        SetErrorText(string.Empty, true);

        if (registerButton != null)
        {
            registerButton.onClick.RemoveAllListeners();
            registerButton.onClick.AddListener(OnRegisterFormSubmit);
        }

        if (changeNameButton != null)
        {
            changeNameButton.onClick.RemoveAllListeners();
            changeNameButton.onClick.AddListener(OnNameChangeRequest);
        }

        // Removing listeners first leaves only this form's handler on the toggle and mail field.
        cguToggle.onValueChanged.RemoveAllListeners();
        cguToggle.onValueChanged.AddListener(OnCGUToggled);

        mailInput.onValueChanged.RemoveAllListeners();
        mailInput.onValueChanged.AddListener(OnMailUpdated);
    }

    /// <summary>
    /// A mail such as "a@b" (3 characters) keeps the button disabled; the format itself is checked
    /// only on submit.
    /// </summary>
    private void SetConfirmationInteractable(string mailValue, bool cguOn)
    {
        if (registerButton != null)
        {
            bool isValide = true;
            if (mailValue.Length < 4)
            {
                isValide = false;
            }

            if (!cguOn)
            {
                isValide = false;
            }

            registerButton.interactable = isValide;
        }
    }

    private void OnMailUpdated(string mailValue)
    {
        SetConfirmationInteractable(mailValue, cguToggle.isOn);
    }

    private void OnCGUToggled(bool cguOn)
    {
        SetConfirmationInteractable(mailInput.text, cguOn);
    }

    private void SetData()
    {
        string userName = userNameInput != null ? userNameInput.text.Trim() : null;
        string displayName = displayNameInput != null ? displayNameInput.text.Trim() : null;
        // An empty display-name or user-name field falls back to the current playerDetails
        // DisplayName, when there is one.
        if (string.IsNullOrEmpty(displayName) && Singleton<GameSparksManager>.Instance.playerDetails != null)
        {
            displayName = Singleton<GameSparksManager>.Instance.playerDetails.DisplayName;
        }

        if (string.IsNullOrEmpty(userName) && Singleton<GameSparksManager>.Instance.playerDetails != null)
        {
            userName = Singleton<GameSparksManager>.Instance.playerDetails.DisplayName;
        }

        this.registerUserData = new GameSparksManager.RegisterUserData(mailInput.text.Trim());
    }

    private bool IsValid()
    {
        bool result = true;

        // Mails shorter than 3 characters are rejected before the regex check.
        if (registerUserData.mail.Length < 3 || !RegexUtils.IsValidEmail(registerUserData.mail))
        {
            result = false;
        }

        return result;
    }

    public void OnRegisterFormSubmit()
    {
        SetErrorText(string.Empty, true);

        // Without the manager the submit stops after clearing the error and logging a warning.
        if (Singleton<GameSparksManager>.Instance == null)
        {
            Debug.LogWarning("GameSparksManager not init correctly");
            return;
        }

        SetData();

        if (!IsValid())
        {
            SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_MailInvalid"), true);
            return;
        }

        // The request reports back through the success and error callbacks below.
        Singleton<GameSparksManager>.Instance.SignUpWithMail(OnSignUpWithMailSuccess, this.registerUserData.mail, OnSignUpWithMailError);
    }

    private void OnSignUpWithMailSuccess(ResponseSignUpWithMail response)
    {
        SetErrorText(Singleton<TranslationManager>.Instance.Get("user_inscription_SubscriptionMailReposted", string.Empty, string.Empty), false);

        // Stored under GameSparksEmailKey so RefeshAll below can fill the login form with this
        // mail.
        PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, this.registerUserData.mail);

        screenManager.ShowScreen(loginPopup);

        // Looked up after the login popup is shown, among its child objects.
        LoginPopupPasswordField passwordInput = loginPopup.GetComponentInChildren<LoginPopupPasswordField>();
        if (passwordInput != null)
        {
            passwordInput.ForceContentType(TMP_InputField.ContentType.Standard);
        }

        AutoFillInputField.RefeshAll(true, GSPlayerPrefKeys.GameSparksEmailKey);

        // The mail is wrapped in bold tags and inserted into the translated message.
        m_passwordSentPopupLabel.text = string.Format(Singleton<TranslationManager>.Instance.Get("user_connexion_emailConfirmSent", string.Format("<b>{0}</b>", this.registerUserData.mail)));
        screenManager.ShowScreen(m_passwordSentPopup);
        // The register popup is hidden only after the other two popups are shown.
        screenManager.HideScreen(m_registerPopup);
    }

    private void OnSignUpWithMailError(ResponseSignUpWithMail response)
    {
        // A null response falls back to the generic translated error.
        if (response != null)
        {
            SetErrorText(response.RCError.Message, true);
        }
        else
        {
            SetErrorText(Singleton<TranslationManager>.Instance.Get("error_generic"), true);
        }
    }
    
    private void OnNameChangeRequest()
    {
        // The trimmed display name is sent only when not empty; the result is only logged.
        if (this.displayNameInput != null)
        {
            string name = this.displayNameInput.text.Trim();
            if (!string.IsNullOrEmpty(name))
            {
                Singleton<GameSparksManager>.Instance.UpdateUserName(OnNameChangedResponse, name);
            }
        }
    }

    private void OnNameChangedResponse(ResponseChangeUserDetails response)
    {
        Debug.LogWarning("NAME CHANGED:" + (response != null && !response.HasGSErrors));
    }

    #region oldstuff


    void OnGamesparksAuthenticateUserResponse(AuthenticationResponse response)
    {
        // Errors show their JSON in the error label; success only logs the response.
        if (response.HasErrors)
        {
            SetErrorText(response.Errors.JSON.ToString());
        }
        else
        {
            Debug.LogWarning("I am authentified: " + response.JSONString);
        }
    }

    #endregion
}
