/*
 * Toggles a help bubble. A click hides it if it is showing; otherwise it shows the translated
 * "trainingHelp" text with a button callback that loads the Marina scene.
 */
using UnityEngine;

public class TrainingBubble : MonoBehaviour
{
	[SerializeField]
	private Bubble m_bubble;

	public void OpenBubble()
	{
		if (m_bubble.IsShowing)
		{
			m_bubble.Hide(false, null, true);
		}
		else
		{
			_ShowHelpBubble();
		}
	}

	private void _ShowHelpBubble()
	{
		m_bubble.Show(string.Empty, Singleton<TranslationManager>.Instance.Get("trainingHelp", string.Empty, string.Empty), null, delegate(SpriteSwapButton button)
		{
			Singleton<GameManager>.Instance.SceneController.LoadMarinaScene(false);
		}, null);
	}
}
