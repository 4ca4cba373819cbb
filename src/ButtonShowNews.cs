/*
 * Finds the news overlay by its PopupNews tag on first click, caches it, and shows it, logging an
 * error when no tagged object exists.
 */
using UnityEngine;

public class ButtonShowNews : MonoBehaviour
{
	private OverlayPopupNews _screenNews;

	private OverlayPopupNews GetScreenNews
	{
		get
		{
			// A failed lookup is not cached, so later clicks search again.
			if (_screenNews != null) return _screenNews;

			if (GameObject.FindGameObjectWithTag("PopupNews"))
				return _screenNews =
					GameObject.FindGameObjectWithTag("PopupNews").GetComponentInChildren<OverlayPopupNews>();

			return null;
		}
	}

	public void OnClick()
	{
		if (GetScreenNews)
			GetScreenNews.Show();
		else
			Debug.LogError("There is no PopupNews tag in the scene");
	}
}
