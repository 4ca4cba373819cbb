/*
 * Becomes the shared instance while enabled and moves onto the camera button's position each time
 * it is enabled.
 */
using UnityEngine;

public class TutorialHighlightCameraButton : TutorialHighlight
{
    public static TutorialHighlightCameraButton Instance { get; private set; }

	[SerializeField]
	private RectTransform m_cameraButtonTransform;

	protected void OnEnable()
	{
		Instance = this;
		GetComponent<RectTransform>().position = m_cameraButtonTransform.position;
	}

	protected void OnDisable()
	{
		// Cleared only if still this object, so a newer enabled instance is not unregistered.
		if (Instance == this)
			Instance = null;
	}
}
