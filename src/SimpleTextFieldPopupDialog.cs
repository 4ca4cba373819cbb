/*
 * Popup with title, message and a text field whose content is passed to a validation callback when
 * the button is pressed, after which the popup hides and the field is emptied.
 */
using System;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SimpleTextFieldPopupDialog : SimplePopupDialog<SimpleTextFieldPopupDialog>
{
    [SerializeField] protected TextMeshProUGUI titleText = null;
    [SerializeField] protected TextMeshProUGUI mainText = null;
    [SerializeField] protected TMP_InputField textField = null;
    [SerializeField] protected Button validationButton = null;

    public void Show(string title, string main, Action<string> validationAction = null)
    {
        if (!Visible)
        {
            SetText(titleText, title);
            SetText(mainText, main);
            // When the button or the action is null, the button's existing listeners are left as
            // they are.
            if (validationButton != null && validationAction != null)
            {
                validationButton.onClick.RemoveAllListeners();
                validationButton.onClick.AddListener(() => {
                    // The callback reads the text before the field is cleared.
                    validationAction(textField.text);
                    Hide();
                    textField.text = string.Empty;
                });
            }

            base.Show();
        }
    }
}
