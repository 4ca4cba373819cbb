/*
 * Button handler that opens urlAndroid through Constants.OpenURLSimple.
 */
using UnityEngine;

public class OpenLinkPerPlatform : MonoBehaviour {
    
    public string urlWeb;
    public string urlAndroid;
    public string urlIOS;

    public void OnOpenLink()
    {
        Constants.OpenURLSimple(urlAndroid);
    }
}
