/*
 * Shows a titled popup with a text field. When both a button and a callback are given, the button
 * passes the entered text to the callback, hides the popup and clears the field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasswordArenaPopupDialog : SimplePopupDialog<PasswordArenaPopupDialog>
{
	[SerializeField] protected TextMeshProUGUI titleText;
    [SerializeField] protected TextMeshProUGUI mainText;
    [SerializeField] protected TMP_InputField textField;
    [SerializeField] protected TextMeshProUGUI errorText;

	[SerializeField] protected Button validationButton;

	public void Show(string title, string main, string error = "", System.Action<string> validationAction = null)
	{
		if (!Visible)
		{
			SetText(titleText, title);
			SetText(mainText, main);
			SetText(errorText, error);

			if (validationButton != null && validationAction != null)
			{
				// Clears handlers from earlier calls so only this callback runs.
				validationButton.onClick.RemoveAllListeners();
				validationButton.onClick.AddListener(() => {
					validationAction(textField.text);
					Hide();
					// Cleared after the callback, which receives the text first.
					textField.text = string.Empty;
				});
			}

			base.Show();
		}
	}
}
