/*
 * Fills a title and body text, plays the popup sound and opens this singleton popup; calls made
 * while it is already visible do nothing.
 */
using TMPro;
using UnityEngine;

public class BigPopupDialog : SimplePopupDialog<BigPopupDialog>
{
    [SerializeField]
    protected TextMeshProUGUI title;

    [SerializeField]
    protected TextMeshProUGUI main;

    public void Show(string titleText, string mainText)
    {
        if (!Visible)
        {
            SetText(main, mainText);

            SetText(title, titleText);

            Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Popup);

            base.Show();
        }
    }
}
