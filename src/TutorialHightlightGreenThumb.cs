/*
 * Shows a feedback popup that slides up, fades in and bounces in scale, then fades out after a
 * delay and hides itself. Show builds four tweens on the root; Update advances them only while the
 * root is active and calls Hide once the fade-out has finished. OnEnable and OnDisable keep a
 * static Instance.
 */
using System;
using UnityEngine;

public class TutorialHightlightGreenThumb : MonoBehaviour
{
	[SerializeField] GameObject rootDisplay;
	[SerializeField] GameObject textUnderPos;

	private Tween m_alphaTween;
	private Tween m_alphaTweenBack;
	private Tween m_bumpTween;
	private Tween m_posTween;

	public static TutorialHightlightGreenThumb Instance { get; private set; }
	public bool IsVisible { get { return rootDisplay.activeSelf; } }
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

	public void Show()
	{
		rootDisplay.SetActive(true);
		m_posTween = new Tween(rootDisplay);
		// The popup starts 60 units below its resting position and eases up to zero over 0.5 s.
		rootDisplay.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -60, 0);
		m_posTween.TweenPos(new Vector3(0, 0, 0), Transitions.Type.easeIn, 0.5f, 0f, true);

		m_alphaTween = new Tween(rootDisplay);
		rootDisplay.GetComponent<CanvasGroup>().alpha = 0;
		m_alphaTween.TweenFunctionFloat(_setAlpha, 0, 1, Transitions.Type.easeIn, 0.75f, 0f);

		m_alphaTweenBack = new Tween(rootDisplay);
		// The fade-out is queued now with a 3 s delay, so the popup stays fully visible for about
		// 2.25 s after its 0.75 s fade-in.
		m_alphaTweenBack.TweenFunctionFloat(_setAlpha, 1, 0, Transitions.Type.easeIn, 0.75f, 3f);

		m_bumpTween = new Tween(rootDisplay);
		rootDisplay.GetComponent<RectTransform>().localScale = Vector3.one * .5f;
		m_bumpTween.TweenScale(Vector3.one, Transitions.Type.easeOutElastic, 1.5f, 0.25f, true);
	}

	private void _setAlpha(float value)
	{
		rootDisplay.GetComponent<CanvasGroup>().alpha = value;
	}

	public void Hide()
	{
		_OnStopped();
	}

	private void _OnStopped()
	{
		rootDisplay.SetActive(false);
	}

	void Update()
	{
		if (IsVisible)
		{
			if (m_alphaTween != null)
			{
				m_alphaTween.Update();
			}

			if (m_alphaTweenBack != null)
			{
				m_alphaTweenBack.Update();

				// Hiding deactivates the root, which also stops these updates until Show runs
				// again.
				if (m_alphaTweenBack.IsFinished)
				{
					Hide();
				}
			}

			if (m_posTween != null)
			{
				m_posTween.Update();
			}

			if (m_bumpTween != null)
			{
				m_bumpTween.Update();
			}
		}
	}
}
