/*
 * Shows frame rate and quality level in a TextMeshPro label, refreshed once per updateInterval
 * while shown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FPSDisplay : Singleton<FPSDisplay>
{
	[SerializeField]
	private TextMeshProUGUI FPSText;

	[SerializeField] private ContentSizeFitter m_contentSizeFitter;

	private float timeleft;
	private bool m_isShown;
	
	[SerializeField]
	private float updateInterval = 1f;
	
	public bool IsShown
	{
		get => m_isShown;
		set
		{
			m_isShown = value;

			// The flag is kept while the object is inactive, and OnEnable applies it to the
			// components later.
			if (!isActiveAndEnabled)
				return;
			
			FPSText.enabled = value;
			m_contentSizeFitter.enabled = value;
		}
	}

	void OnEnable()
	{
		if (FPSText == null)
		{
			FPSText = this.GetComponent<TextMeshProUGUI>();
		}
		if (m_contentSizeFitter == null)
		{
			m_contentSizeFitter = this.GetComponent<ContentSizeFitter>();
		}
			
		if (FPSText == null)
		{
			Debug.Log("TextMeshProUGUI component required");
			this.enabled = false;
			return;
		}
		timeleft = updateInterval;
		FPSText.text = "FPS : - | Quality Level : -";

		// Reapplies the stored flag now that the components are found and the object is active.
		IsShown = m_isShown;
	}

	void Update()
	{
		if (!m_isShown)
			return;

		timeleft -= Time.deltaTime;
		
		if (timeleft <= 0.0)
		{
			timeleft = updateInterval;
			// Only the text refresh waits for the interval; the display can still be toggled every
			// frame.
			FPSText.text = string.Format("FPS: {0} | Quality Level: {1}",
				Singleton<QualityManager>.Instance.Fps, Singleton<QualityManager>.Instance.Level);
		}
	}

	public void Toggle()
	{
		IsShown = !m_isShown;
	}
}
