/*
 * Opens the terms document for the current language: its code fills the documentName pattern and
 * version is appended as a query value.
 */
using UnityEngine;

public class OpenTermsAndUse : MonoBehaviour {

    [SerializeField]
    private int version = 0;

    [SerializeField]
    private string documentName = "CGU_{0}.pdf";

    public void Open()
	{
		string code = Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode(); ;

		string urlDoc = "https://www.sailing-game.example/" + string.Format(documentName, code) + "?v=" + version;

        Constants.OpenURLSimple(urlDoc);
    }
}
