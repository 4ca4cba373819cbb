/*
 * On enable, fills the TextMeshPro text by formatting a translated pattern with a configured link,
 * provided both game and translation managers exist. On click, it opens the link under the mouse
 * together with a translated warning title and message. uiCamera falls back to Camera.main, and it
 * is assigned even when the managers are missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class OpenLinkInTextMeshPro : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI content;
    [SerializeField] private string locaString;
    [SerializeField] private string linkPC;
    [SerializeField] private string linkMobile;
    [SerializeField] private Camera uiCamera;

    private int m_selectedLink;

    public void OnClick()
    {
        // Returns a negative index when the mouse is over no link.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(content, Input.mousePosition, uiCamera);
        if (linkIndex >= 0)
        {
            TMP_LinkInfo linkInfo = content.textInfo.linkInfo[linkIndex];
            // The ID from the text's link tag is used as the URL and opened with the "_blank"
            // target.
            Constants.OpenURL(linkInfo.GetLinkID(), Singleton<TranslationManager>.Instance.Get("warning", string.Empty, "Warning"), Singleton<TranslationManager>.Instance.Get("externalPage", string.Empty, "You will be redirected to an external page"), "_blank");
        }
    }

    private void OnEnable()
    {
        string link = linkPC;
        link = linkMobile;

        if (uiCamera == null)
        {
            uiCamera = Camera.main;
        }

        // Without these managers, the text keeps its current content.
        if (Singleton<GameManager>.Instance == null || Singleton<TranslationManager>.Instance == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(link) && !string.IsNullOrEmpty(locaString))
        {
            // The translated string is a format pattern with {0} replaced by the link, so "See
            // {0}" with link "x" gives "See x"; the current text is passed along to the lookup.
            content.text = string.Format(Singleton<TranslationManager>.Instance.Get(locaString, content.text, string.Empty), link);
        }
    }
}
