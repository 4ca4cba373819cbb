/*
 * Shows tutorial text in an animated panel and publishes itself as the shared instance while
 * enabled. Show and Hide each cancel the running coroutine first, so the latest call wins. _Show
 * waits, plays the panel animation, sets the text and then runs the callback, while _Hide reverses
 * the animation and clears the text.
 */
using System.Collections;
using UnityEngine;

public class TutorialPanel : MonoBehaviour
{
	[SerializeField] private TypingEffectText		m_label			= null;
	[SerializeField] private MoveUIElementTo		m_panelAnim		= null;

	private System.Action							m_showCallback	= null;
	private string									m_currentContent;

	public static TutorialPanel						Instance		{ get; private set; }

	public bool										IsShowing		{ get; private set; }

	private void    Awake()
	{
		Hide(0f);
	}

	private void    OnEnable()
	{
		Instance = this;
	}

	private void    OnDisable()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void     Show(string textContent, System.Action callback = null, float delayS = 2f, float callbackDelayS = 0f)
	{
		m_showCallback = callback;

		StopAllCoroutines();

		m_currentContent = textContent;
		StartCoroutine(_Show(delayS, callbackDelayS));
	}

	public void     SwitchContent(string textContent)
	{
		m_currentContent = textContent;

		// Text is pushed to the label only while the panel is shown or typing; otherwise the next
		// _Show uses the stored content.
		if (IsShowing || m_label.IsTyping)
		{
			m_label.SwitchContent(textContent);
		}
	}

	public void     Hide(float delayS = 0f)
	{
		StopAllCoroutines();
		StartCoroutine(_Hide(delayS));
	}

	private IEnumerator _Show(float delayS, float callbackDelayS)
	{
		if (delayS > 0f)
		{
			yield return new WaitForSeconds(delayS);
		}

		// Old text is cleared only when the panel was hidden, so re-showing an open panel keeps
		// its text during the animation.
		if (!IsShowing)
		{
			m_label.Content = null;
		}

		m_panelAnim.Play();
		yield return new WaitForSeconds(m_panelAnim.TotalAnimTimeS);

		m_label.Content = m_currentContent;
		IsShowing = true;

		if (callbackDelayS > 0f)
		{
			yield return new WaitForSeconds(callbackDelayS);
		}

		if (m_showCallback != null)
		{
			m_showCallback();
		}
	}

	private IEnumerator _Hide(float delayS)
	{
		if (delayS > 0f)
		{
			yield return new WaitForSeconds(delayS);
		}

		m_panelAnim.PlayReverse();
		m_label.Content = null;
		IsShowing = false;
	}
}
