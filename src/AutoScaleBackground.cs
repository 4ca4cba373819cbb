/*
 * Makes the attached Image cover the whole screen while keeping its texture's aspect ratio. On
 * enable, it sets the parent CanvasScaler to scale with screen size and match height, centers the
 * RectTransform, and caches the reference, texture and screen ratios. _Rescale then sets sizeDelta
 * from these cached values. The size is computed only when the component is enabled, so later
 * screen changes are not picked up.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script causes the background image in your SceneReceipe to scale itself set the entire screen always.
/// </summary>
[ExecuteInEditMode]
public class AutoScaleBackground : MonoBehaviour
{
	public const float PreferredMatchMode = 1;

	[SerializeField] private Vector2 m_margins = new Vector2(-4, -4); // This will increase the size by these margins.
	[SerializeField] private Vector2 m_referenceResolution = new Vector2(float.NaN, float.NaN);

	private Image m_image;
	private Vector2 m_referenceSize;
	
	private float m_currentRatio;
	private float m_referenceRatio;
	private float m_textureRatio;
	
	private RectTransform m_rectTransform;
	[SerializeField] private CanvasScaler m_parentCanvasScaler;
	private Vector2 m_sizeDelta;

	private void OnEnable()
	{
		if (m_parentCanvasScaler == null)
		{
			m_parentCanvasScaler = GetComponentInParent<CanvasScaler>();
		}

		// The reference resolution is written to the scaler only when this code switches its mode.
		// The fallback is 1920x1080 when the serialized value is still NaN. Otherwise the scaler's
		// existing resolution is adopted.
		if (m_parentCanvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
		{
			m_parentCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			if (float.IsNaN(m_referenceResolution.x) || float.IsNaN(m_referenceResolution.y))
			{
				m_referenceResolution.x = 1920f;
				m_referenceResolution.y = 1080f;
			}
			m_parentCanvasScaler.referenceResolution = m_referenceResolution;
		}
		else
		{
			m_referenceResolution = m_parentCanvasScaler.referenceResolution;
		}
		
		m_referenceRatio = m_referenceResolution.x / m_referenceResolution.y;
		// A match value of 1 makes canvas height equal to the reference height. Screen width in
		// canvas units is then currentRatio * refY, which equals currentRatio / refRatio * refX.
		m_parentCanvasScaler.matchWidthOrHeight = PreferredMatchMode;

		m_image = GetComponent<Image>();
		if (m_image != null)
		{
			m_image.preserveAspect = false;
		}

		var currentTexture = (m_image != null) ? m_image.mainTexture : null;
		// With no texture, the reference resolution stands in as the size, so the texture ratio
		// equals the reference ratio.
		m_referenceSize = (currentTexture != null) ? new Vector2(currentTexture.width, currentTexture.height) : m_referenceResolution;
		m_textureRatio = m_referenceSize.x / m_referenceSize.y;
		m_currentRatio = (float) Screen.width / Screen.height;

		m_rectTransform = GetComponent<RectTransform>();
		m_rectTransform.pivot = m_rectTransform.anchorMin = m_rectTransform.anchorMax = Vector2.one * 0.5f;
		m_rectTransform.anchoredPosition = Vector2.zero;
		
		m_sizeDelta = m_rectTransform.sizeDelta;

		_Rescale();
	}

	private void _Rescale()
	{
		if (m_currentRatio >= m_textureRatio) // If current screen aspect ratio is equal to or larger than texture aspect ratio.
		{
			// Example: reference 1920x1080, screen 2400x1080 (2.222), texture 2048x1024 (2.0).
			// Width is 2.222/1.778*1920 = 2400, plus 8 because the -4 margin is subtracted twice,
			// giving 2408. Height is 1024*2408/2048 = 1204.
			m_sizeDelta.x = m_currentRatio / m_referenceRatio * m_referenceResolution.x - (m_margins.x * 2f);
			m_sizeDelta.y = (m_referenceSize.y * m_sizeDelta.x) / m_referenceSize.x;
		}
		else
		{
			// On a narrower screen, height fills the reference height plus margins, and width
			// follows the texture ratio.
			m_sizeDelta.y = m_referenceResolution.y - (m_margins.y * 2f);
			m_sizeDelta.x = (m_referenceSize.x * m_sizeDelta.y) / m_referenceSize.y;
		}

		m_rectTransform.sizeDelta = m_sizeDelta;
	}
}
