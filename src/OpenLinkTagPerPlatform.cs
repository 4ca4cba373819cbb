/*
 * Button handler that looks up the URL as a translation entry keyed by tagLinkAndroid, passing
 * arg0 and defaultValue along, and opens the result through Constants.OpenURLSimple.
 */
using UnityEngine;

public class OpenLinkTagPerPlatform : MonoBehaviour {
    
    public string tagLinkWeb;
    public string tagLinkAndroid;
    public string tagLinkIOS;
    public string arg0 = string.Empty;
    public string defaultValue = string.Empty;

    public void OnOpenLink()
    {
        string strLink = string.Empty;
        strLink = Singleton<TranslationManager>.Instance.Get(tagLinkAndroid, arg0, defaultValue);

        // Nothing opens when the lookup returns null or an empty string.
        if (!string.IsNullOrEmpty(strLink))
        {
            Constants.OpenURLSimple(strLink);
        }
    }
}
