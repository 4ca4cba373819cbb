/*
 * Reusable popup with a title, a description and a confirm button. Callers pass the confirm action
 * or get a default one that just closes the popup, and they can hide the cancel button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericPopupDialog : SimplePopupDialog<GenericPopupDialog>
{
    [SerializeField]
    protected TextMeshProUGUI mainText;

    [SerializeField]
    protected TextMeshProUGUI descText;

    [SerializeField]
    protected Button confirmButton;

    [SerializeField]
    protected GameObject cancelButton;

    public void Show(string main, string desc, Action confirmAction = null, bool hideCancelButton = false)
    {
        // Calls made while the popup is already visible are ignored, so a second message does not
        // replace the first one.
        if (!Visible)
        {
            SetText(mainText, main);

            SetText(descText, desc);

            if (confirmAction == null)
            {
                confirmAction = () =>
                {
                    Hide();
                };
            }

            SetButton(confirmButton, confirmAction);

            cancelButton.SetActive(!hideCancelButton);

            Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Popup);

            base.Show();
        }
    }
}
