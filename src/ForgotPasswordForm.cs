/*
 * Forgot-password form: the confirm button sends the trimmed email and the current language code
 * to the auth service, then shows an OK object on success or an error message on failure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ForgotPasswordForm : BasicForm
{
    [Serializable]
    public struct ForgotPassForm
    {
        public TMP_InputField emailField;

        public Button confirmButton;

        public GameObject OkGameObject;
    }

    [SerializeField]
    private ForgotPassForm form;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetErrorText(string.Empty);

        form.OkGameObject.SetActive(false);

        if (form.confirmButton != null)
        {
            // Listeners are removed before one is added, so repeated enables do not stack several
            // handlers on the button.
            form.confirmButton.onClick.RemoveAllListeners();
            form.confirmButton.onClick.AddListener(() =>
            {
                _onForgotConfirm();
            });
        }
    }

    /// <summary>
    /// Callback when the Forgot Password has been confirmed
    /// </summary>
    private void _onForgotConfirm()
    {
        SetErrorText(string.Empty);
        form.OkGameObject.SetActive(false);

        // Nothing is sent when the field is missing or holds only whitespace.
        if (form.emailField != null && form.emailField.text.Trim().Length > 0)
        {
            Service.CallAuthForgotPassword(_OnForgotReturn, form.emailField.text.Trim(), Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode());
        }
    }

    private void _OnForgotReturn(ServiceResponseBase response)
    {
        if (!Service.CheckResponse(response))
        {
            // Falls back to the translated generic error when the response is null or carries no
            // error text.
            SetErrorText(response != null && !string.IsNullOrEmpty(response.Error) ? response.Error : Singleton<TranslationManager>.Instance.Get("error_generic", "", "An error occurred"));
        }
        else
        {
            form.OkGameObject.SetActive(true);
            // Disabling the button after success stops the same request from being sent again.
            form.confirmButton.interactable = false;
        }
    }

}
