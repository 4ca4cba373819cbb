/*
 * Popup with title, message, description and one confirm button whose label defaults to "OK". It
 * can be made blocking, so only the button closes it.
 */
using System;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SimpleTextPopupDialog : SimplePopupDialog<SimpleTextPopupDialog>
{
    [SerializeField] protected TextMeshProUGUI titleText = null;
    [SerializeField] protected TextMeshProUGUI mainText = null;
    [SerializeField] protected TextMeshProUGUI descText = null;
    [SerializeField] protected Button confirmButton = null;

    public void Show(string title, string main, string desc, Action confirmAction = null, bool isBlocking = false, string confirmButtonLabel = null)
    {
        if (!Visible)
        {
            blocking = isBlocking;

            SetText(titleText, title);
            SetText(mainText, main);
            SetText(descText, desc);
            // With no action given, the button just hides the popup.
            if (confirmAction == null)
                confirmAction = Hide;
            
            if(string.IsNullOrEmpty(confirmButtonLabel))
                confirmButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "OK";
            else
                confirmButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = confirmButtonLabel;


            // SetButton's wrapper clears blocking before hiding, so even a blocking popup closes
            // from this button.
            SetButton(confirmButton, confirmAction);
            SoundsManager.Instance.PlaySound(SoundAction.Popup);
            base.Show();
        }
    }
}
