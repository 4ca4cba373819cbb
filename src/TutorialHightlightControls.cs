/*
 * Highlight for the on-screen controls that shows only while on-screen inputs exist and are
 * active; otherwise Hide stops its arrow animation at once and runs the stopped handler.
 */
using UnityEngine;
public class TutorialHightlightControls : TutorialHighlight
{
	public static TutorialHightlightControls Instance { get; private set; }

	public override void Show()
	{
		if (OnScreenInput.Instance == null || !OnScreenInput.Instance.InputsActive)
		{
			return;
		}

		base.Show();
	}

	public override void Hide()
	{
		if (OnScreenInput.Instance == null || !OnScreenInput.Instance.InputsActive)
		{
			m_arrowAnim.ForceStop();
			_OnStopped();
			return;
		}

		base.Hide();
	}

	void OnEnable()
	{
		Instance = this;
	}

	void OnDisable()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
