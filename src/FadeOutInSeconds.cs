/*
 * Shows a CanvasGroup, keeps it up for m_delayBeforeFadeInSeconds counted from Show, then fades it
 * out and deactivates the GameObject once alpha reaches 0. Show and Hide only set the target and
 * the timer; Update moves alpha toward the target.
 */
using UnityEngine;

/// <summary>
/// Simple fader that fades in and out on command.
/// </summary>
public class FadeOutInSeconds : MonoBehaviour {
    private CanvasGroup m_canvasGroup;
	private float m_remainingDelayS;
	private float m_targetAlpha=1.0f;
	[SerializeField] private bool m_shouldStartHidden = true;
    [SerializeField] private float m_fadeSpeed = 5.0f;
	[SerializeField] private float m_delayBeforeFadeInSeconds=3.0f;
    private CanvasGroup _CanvasGroup
    {
        get
        {
            if (m_canvasGroup == null)
            {
				m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            }
            return m_canvasGroup;
        }
    }

	void Start () 
	{
		if (m_shouldStartHidden) 
		{
			Hide(true);
		} 
		else 
		{
			Show(true);
        }
	}

    private void Update()
    {
		if (m_targetAlpha == 1.0f) 
		{
			// The timer also runs during the fade-in. At speed 5 the fade-in takes 0.2 s, so with
			// a 3 s delay the group stays fully visible for about 2.8 s.
			if ((m_remainingDelayS -= Time.deltaTime) <= 0) 
			{
				Hide (false);
				return;
			}
        }
        if (Mathf.Approximately(_CanvasGroup.alpha, m_targetAlpha))
		{
			// When a fade-out reaches 0, the object is deactivated, which stops Update.
			if (m_targetAlpha == 0.0f) {
				gameObject.SetActive (false);
			}
            return;
        }
		_CanvasGroup.alpha = Mathf.Clamp01(_CanvasGroup.alpha + (m_targetAlpha==1.0f?1.0f:-1.0f) * Time.deltaTime * m_fadeSpeed);
    }

    public void Show(bool shouldForce=false)
    {
        // Activate the object if necessary.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
		m_remainingDelayS = m_delayBeforeFadeInSeconds;
		m_targetAlpha = 1.0f;
        if (shouldForce)
        {
            _CanvasGroup.alpha = 1.0f;
        }
    }

    public void Hide(bool shouldForce=false)
    {
		m_remainingDelayS = 0.0f;
		m_targetAlpha = 0.0f;
        if (shouldForce)
        {
            // A forced hide skips the fade entirely.
            gameObject.SetActive(false);
            _CanvasGroup.alpha = 0.0f;
        }
    }
}
