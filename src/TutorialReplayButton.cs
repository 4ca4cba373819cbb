/*
 * Restarts the tutorial on click; on wake, the button is disabled and drawn at half alpha when no
 * tutorial manager exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialReplayButton : MonoBehaviour
{
	[SerializeField] private Button m_button;
	[SerializeField] private CanvasGroup m_canvasGroup;

	private void Awake()
	{
		bool tuto = TutorialManager.Instance != null;

		m_button.interactable = tuto;
		m_canvasGroup.alpha = tuto ? 1f : 0.5f;
	}

	public void OnClick()
	{
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.Launch();
		}
	}
}
