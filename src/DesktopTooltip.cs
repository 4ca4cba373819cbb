/*
 * Fades a CanvasGroup by m_fadeSpeed per second. While not showing, it fades out and deactivates
 * its GameObject once alpha reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class DesktopTooltip : MonoBehaviour
{
	private CanvasGroup m_canvasGroup;
	private bool m_isShowing;
	private bool m_isActive = true;
	
	[SerializeField] private float m_fadeSpeed = 5;

	public bool IsActive
	{
		get => m_isActive;
		private set => m_isActive = value;
	}

	public void Awake()
	{
		// The object starts inactive, so IsActive reads false despite the field initializer.
		m_isActive = false;
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if (m_canvasGroup == null)
		{
			m_canvasGroup = GetComponent<CanvasGroup>();
		}

		if (!m_isShowing)
		{
			if (m_canvasGroup.alpha <= 0f)
			{
				gameObject.SetActive(false);
			}
			else
			{
				m_canvasGroup.alpha -= Time.deltaTime * m_fadeSpeed;
			}
		}
		else // When set to show.
		{
			// Once alpha is full, it is no longer changed.
			if (m_canvasGroup.alpha >= 1f)
			{
				return;
			}

			m_canvasGroup.alpha += Time.deltaTime * m_fadeSpeed;
		}
	}

	public void Show()
	{
	}

	public void Hide()
	{
		// This deactivates the object at once, skipping the fade.
		gameObject.SetActive(false);
	}
}
