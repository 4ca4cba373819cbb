/*
 * Button handler that opens a link looked up by translation key, with one argument and a fallback
 * value.
 */
using UnityEngine;

public class OpenLocalisedLink : MonoBehaviour {

    public string tagLink;
    public string arg0 = string.Empty;
	public string defaultValue = string.Empty;

	public void OnOpenLink()
    {
		string link = Singleton<TranslationManager>.Instance.Get(tagLink, arg0, defaultValue);
        Constants.OpenURLSimple(link);
    }



}
