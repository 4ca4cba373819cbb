/*
 * Email and password login form whose confirm button is bound by Setup to a caller-supplied
 * callback that receives both trimmed field values. Setup can prefill the fields from LoginData,
 * and the error label is cleared on enable and on each Setup.
 */
using System;
using UnityEngine;
using TMPro;

using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine.UI;

public class LoginForm : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField emailField;

    [SerializeField]
    private TMP_InputField passField;

    [SerializeField]
    private TextMeshProUGUI errorText;
    
    [SerializeField]
    private Button confirmButton;
    
    void Awake()
    {
    }

    void OnEnable()
    {
        SetErrorText(string.Empty);
    }

    public void Setup(Action<string, string> callback, LoginData ld = null)
    {
        if (confirmButton != null)
        {
            // Removing listeners first means repeated Setup calls leave only the latest callback.
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(
                () =>
                {
                    callback.Invoke(emailField.text.Trim(), passField.text.Trim());
                }
             );
        }

        if (ld != null)
        {
            emailField.text = ld.email;
            passField.text = ld.password;
        }

        SetErrorText(string.Empty);
    }

    public void SetErrorText(string message)
    {
        // With no error label assigned, messages are dropped.
        if (errorText != null)
        {
            errorText.text = message;
        }
    }
}
