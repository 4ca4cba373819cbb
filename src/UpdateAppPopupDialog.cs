/*
 * Popup pointing the player to the store page to update the app.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpdateAppPopupDialog : SimplePopupDialog<UpdateAppPopupDialog>
{
    [SerializeField] protected Button confirmButton = null;

    protected override void OnAwake() 
    {
        // Wired directly rather than through SetButton, so a click opens the store page and leaves
        // the popup shown.
        confirmButton.onClick.AddListener(ConfirmUpdate);
    }

    public void Show(bool force = false)
    {
        SoundsManager.Instance.PlaySound(SoundAction.Popup);
        base.Show();
    }

    private void ConfirmUpdate()
    {
        Application.OpenURL(Constants.MARKET_URL);
    }
}
