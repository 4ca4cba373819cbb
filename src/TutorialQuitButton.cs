/*
 * Asks the tutorial manager, when present, to quit the tutorial on click.
 */
using UnityEngine;

public class TutorialQuitButton : MonoBehaviour
{
	public void Start()
	{

	}

	public void OnClick()
	{
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.Quit();
		}
	}
}
