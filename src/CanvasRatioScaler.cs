/*
 * Stretches its RectTransform over the parent. When the screen is wider than the model ratio, it
 * insets the left and right edges. It can also switch the CanvasScaler's width/height match, and
 * keeps an EdgeCollider2D tracing the rect. Update watches for ratio and orientation changes,
 * recomputes target offsets, and eases the rect toward them.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class CanvasRatioScaler : MonoBehaviour
{
	[SerializeField] private float m_modelRatio = float.NaN;
	[SerializeField] private bool m_shouldAutoAdjustScalerMatch = false;
	[SerializeField] private float m_animSpeed = 15f; // Animation Speed.
	[SerializeField] private float m_overRefRatioMatch = 1f;

	private float m_currentRatio;
	private ScreenOrientation m_currentScreenOrientation;

	private RectTransform m_rectTransform;

	[SerializeField] private EdgeCollider2D m_edgeCollider;
	[SerializeField] private CanvasScaler m_parentCanvasScaler;
	
	/// <summary>
	/// Five points form a closed loop, with the last point repeating the first. The starting values
	/// are overwritten by _UpdateEdgeCollider.
	/// </summary>
	private Vector2[] m_edgeColliderPoints = {
		new Vector2(-960f, +540f), new Vector2(+960f, +540f),
		new Vector2(+960f, -540f), new Vector2(-960f, -540f),
		new Vector2(-960f, +540f) 
	};

	private static Vector2 DefaultReferenceResolution = new Vector2(1920f, 1080f);
	
	private Vector2 m_offsetMinTarget = Vector2.zero;
	private Vector2 m_offsetMaxTarget = Vector2.zero;
	
	private Vector2 m_referenceResolution = new Vector2(float.NaN, float.NaN);
	private Vector2 m_centerOffset = Vector2.zero;

	public Vector2 CenterOffset
	{
		get
		{
			// Only x is computed; y stays zero. Symmetric offsets such as (30,0)/(-30,0) give 0.
			m_centerOffset.x = Mathf.Abs(m_rectTransform.offsetMax.x) - Mathf.Abs(m_rectTransform.offsetMin.x);
			m_centerOffset.x *= 0.5f;
			return m_centerOffset;
		}
	}

	private void Awake()
	{
		if (m_parentCanvasScaler == null)
		{
			m_parentCanvasScaler = GetComponentInParent<CanvasScaler>();
		}

		// In Expand mode the scaler ignores matchWidthOrHeight, so auto-adjusting it would have no
		// effect.
		if (m_parentCanvasScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.Expand)
		{
			m_shouldAutoAdjustScalerMatch = false;
		}

		if (m_parentCanvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
		{
			m_referenceResolution = m_parentCanvasScaler.referenceResolution;
		}
		else
		{
			m_referenceResolution = DefaultReferenceResolution;
		}

		if (float.IsNaN(m_modelRatio))
		{
			m_modelRatio = m_referenceResolution.x / m_referenceResolution.y;
		}

		m_rectTransform = GetComponent<RectTransform>();
		m_rectTransform.anchoredPosition = Vector2.zero;
		m_rectTransform.anchorMin = Vector2.zero;
		m_rectTransform.anchorMax = Vector2.one;
		m_rectTransform.pivot = Vector2.one * 0.5f;
		m_currentRatio = ((float) Screen.width) / Screen.height;
		m_currentScreenOrientation = Screen.orientation;

		_UpdateLayout();
		// On start the targets are applied directly, without animating.
		m_rectTransform.offsetMin = m_offsetMinTarget;
		m_rectTransform.offsetMax = m_offsetMaxTarget;
		if (m_edgeCollider == null)
		{
			m_edgeCollider = GetComponent<EdgeCollider2D>();
		}
		_UpdateEdgeCollider();
	}

	private void OnEnable()
	{
		// Calling Update here applies any change immediately on enable instead of waiting a frame.
		Update();
	}

	private void Update()
	{
		var currentScreenOrientation = Screen.orientation;
		var currentRatio = ((float) Screen.width) / Screen.height;
		bool hasScreenOrientationChanged = (m_currentScreenOrientation != currentScreenOrientation);

		if (hasScreenOrientationChanged || !Mathf.Approximately(currentRatio, m_currentRatio)) // Recalculate when ratio changed or orientation has hchanged.
		{
			if (m_shouldAutoAdjustScalerMatch)
			{
				// A screen wider than the model uses m_overRefRatioMatch; a narrower one uses its
				// complement. With the default 1, these are height and width matching.
				m_parentCanvasScaler.matchWidthOrHeight = currentRatio >= m_modelRatio ? m_overRefRatioMatch : (1f - m_overRefRatioMatch);
			}
			
			m_currentScreenOrientation = currentScreenOrientation;
			m_currentRatio = currentRatio;
			_UpdateLayout();

			// A change in ratio alone snaps to the targets, while an orientation change is left to
			// the lerp below.
			if (!hasScreenOrientationChanged) // If just ratio changed.
			{
				m_rectTransform.offsetMin = this.m_offsetMinTarget;
				m_rectTransform.offsetMax = this.m_offsetMaxTarget;
			}
		}
		
		// Else animate to the new state when ratio or orientation has changed.
		var currentAnimSpeed = Time.deltaTime * m_animSpeed;
		// The lerp amount is deltaTime*speed, for example 1/60*15 = 0.25 of the remaining distance
		// per frame. It runs every frame, even with no change.
		m_rectTransform.offsetMin = Vector2.Lerp(m_rectTransform.offsetMin, m_offsetMinTarget, currentAnimSpeed);
		m_rectTransform.offsetMax = Vector2.Lerp(m_rectTransform.offsetMax, m_offsetMaxTarget, currentAnimSpeed);
		_UpdateEdgeCollider();
	}

	private void _UpdateLayout()
	{
		if (m_currentRatio > m_modelRatio + 0.01f) // If current ratio requires horizontal extra space.
		{
			// Example: reference 1920x1080 at ratio 2.0. The extra width is 1080*2 - 1920 = 240,
			// so diff = -120*0.25 = -30. The offsets become (30,0) and (-30,0), pulling each side
			// in by 30 units.
			var diff = -(m_referenceResolution.y * m_currentRatio - m_referenceResolution.x) * 0.5f; // Ratio fix.
			diff *= 0.25f; // For visual creativity.

			m_offsetMinTarget = new Vector2(-diff, 0f);
			m_offsetMaxTarget = new Vector2(diff, 0f);
		}
		else
		{
			m_offsetMinTarget = Vector2.zero;
			m_offsetMaxTarget = Vector2.zero;
		}
	}

	private void _UpdateEdgeCollider()
	{
		if (m_edgeCollider == null)
		{
			return;
		}

		// Half extents are used because the points are placed around the rect's center.
		float width = m_rectTransform.rect.width * 0.5f;
		float height = m_rectTransform.rect.height * 0.5f;

		m_edgeColliderPoints[0].x = m_edgeColliderPoints[3].x = m_edgeColliderPoints[4].x = -width;
		m_edgeColliderPoints[1].x = m_edgeColliderPoints[2].x = width;
		m_edgeColliderPoints[0].y = m_edgeColliderPoints[1].y = m_edgeColliderPoints[4].y = height;
		m_edgeColliderPoints[2].y = m_edgeColliderPoints[3].y = -height;
		m_edgeCollider.points = m_edgeColliderPoints;
	}
}
