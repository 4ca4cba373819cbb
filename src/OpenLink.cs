/*
 * Button handler that passes the inspector-set url to Constants.OpenURLSimple.
 */
using UnityEngine;

public class OpenLink : MonoBehaviour {

    public string url;

    public void OnOpenLink()
    {
        Constants.OpenURLSimple(url);
    }
}
