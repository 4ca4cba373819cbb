/*
 * Animates a press-hint image that slides into its resting spot from a diagonal offset whenever it
 * is enabled, then replays the slide while the key is not held. Visibility is the Image
 * component's enabled flag, and Update drives the tween.
 */
using System;
using UnityEngine;

public class TutorialHightlightPressTouchAuto : MonoBehaviour
{
	private Tween m_posTween;

	[SerializeField] bool m_comeFromRight;

	Vector3 initialPos;
	Vector3 moveStart;
	float delayCounter;

	public bool IsVisible { get { return GetComponent<UnityEngine.UI.Image>().enabled; } }

	void Awake()
	{
		initialPos = gameObject.GetComponent<RectTransform>().anchoredPosition;

		// The start point lies 30 units up and 30 units right or left of rest, chosen by
		// m_comeFromRight.
		moveStart = initialPos + new Vector3(m_comeFromRight ? 30 : -30, 30, 0);
	}

	void OnEnable()
	{
		Show();
	}

	void OnDisable()
	{
		Hide();
	}

	public void Show()
	{
		GetComponent<UnityEngine.UI.Image>().enabled = true;
		m_posTween = new Tween(gameObject);
		gameObject.GetComponent<RectTransform>().anchoredPosition = moveStart;
		m_posTween.TweenPos(initialPos, Transitions.Type.easeIn, 0.5f, 0f, true);
	}

	public void Hide()
	{
		_OnStopped();
	}

	private void _OnStopped()
	{
		GetComponent<UnityEngine.UI.Image>().enabled = false;
	}

	void Update()
	{
		if (IsVisible)
		{
			if (m_posTween != null)
			{
				m_posTween.Update();
			}

			// After a slide ends, time is counted only in frames where the key isn't held; at 1.5
			// s the image jumps back to moveStart and slides in again.
			if (m_posTween.IsFinished && !TutorialKeyDisplayManager.Instance.isHolding)
			{
				delayCounter += Time.deltaTime;

				if (delayCounter >= 1.5f)
				{
					delayCounter = 0;
					gameObject.GetComponent<RectTransform>().anchoredPosition = moveStart;
					m_posTween.TweenPos(initialPos, Transitions.Type.easeIn, 0.5f, 0f, true);
				}
			}
		}
	}
}
