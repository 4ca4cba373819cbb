/*
 * Hooks a sprite-swap button to skip the current tutorial state, or hides itself when there is no
 * tutorial manager or the tutorial runs in sandbox mode.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteSwapButton))]
public class TutoSkipButton : MonoBehaviour
{
	private SpriteSwapButton m_button;

	private void Start()
	{
		if (TutorialManager.Instance == null || TutorialManager.Instance.SandboxMode)
		{
			gameObject.SetActive(false);
			return;
		}

		m_button = GetComponent<SpriteSwapButton>();
		m_button.ClickListener += _OnClick;
	}

	private void OnDestroy()
	{
		// Unsubscribes only if Start got far enough to subscribe.
		if (m_button != null)
		{
			m_button.ClickListener -= _OnClick;
		}
	}

	private void _OnClick(SpriteSwapButton button)
	{
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.SkipCurrentState();
		}
	}
}
