/*
 * Shows a button that opens an external page for the boat. The URL is a translated string looked
 * up by suffix, and the button hides itself when that lookup comes back null or empty.
 */
using UnityEngine;

public class MoreBoatInfosOnline : MonoBehaviour
{
    [SerializeField] private GameObject m_ButtonMoarInfos;
    private string urlValue;

    private void Awake()
    {
        Hide();
    }

    public void OpenMoreInfoLink()
    {
        // The page opens in a new window target, with a translated title.
        if (urlValue != string.Empty)
            Constants.OpenURL(urlValue, string.Empty, Singleton<TranslationManager>.Instance.Get("externalPage"), "_blank");
    }

    public void Show(string locaSuffix)
    {
        m_ButtonMoarInfos.SetActive(true);
        urlValue = Singleton<TranslationManager>.Instance.Get("marina_real_boat_localized_" + locaSuffix);

        // if url seem to be empty, hide 
        if (string.IsNullOrEmpty(urlValue))
        {
            Hide();
        }
    }

    public void Hide()
    {
        m_ButtonMoarInfos.SetActive(false);
    }
}
