/*
 * Places a tutorial highlight over a leg's buoy on a UI canvas and scales it by camera distance.
 * It registers itself as Instance on enable; enabling or setting LegId recomputes at once, and
 * Update runs every frame. The target is either the nearest or farthest of the leg's end positions
 * or the leg's averaged start or end position, and the object deactivates itself when no position
 * is available.
 */
using UnityEngine;
public class TutorialHightlightBuoy : TutorialHighlight
{
	[SerializeField] float m_offsetYWorldPos = 1.15f;
	[SerializeField] float m_minDistWorld = 15f;
	[SerializeField] bool m_Closerbuoy = true;

	private RectTransform m_rectTransform;
	int m_legId;

	/// <summary>
	/// When true, Update picks one of the leg end positions by camera distance instead of using an
	/// averaged point.
	/// </summary>
	private bool m_shouldAveragePosition;

	public static TutorialHightlightBuoy Instance { get; private set; }

	public bool ShouldAveragePosition
	{
		get { return m_shouldAveragePosition; }
		set
		{
			if (m_shouldAveragePosition == value)
			{
				return;
			}

			m_shouldAveragePosition = value;
		}
	}

	public float MinDistWorld
	{
		get { return m_minDistWorld; }
		set
		{
			m_minDistWorld = Mathf.Max(0.01f, value);
		}
	}

	public int LegId
	{
		get
		{
			return m_legId;
		}

		set
		{
			m_legId = value;
			Update();
		}
	}

	void Awake()
	{
		m_rectTransform = GetComponent<RectTransform>();
	}

	void OnEnable()
	{
		Instance = this;
		Update();
	}

	void OnDisable()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		if (TutorialHightlightBuoy.Instance == null)
		{
			gameObject.SetActive(false);
			return;
		}

		Vector3 position;
		float distanceToCamera;

		if (m_shouldAveragePosition)
		{
			var positions = Singleton<GameplayManager>.Instance.GetLegEndPositions(m_legId);
			if (positions == null || positions.Count == 0)
			{
				gameObject.SetActive(false);
				return;
			}

			position = positions[0];
			distanceToCamera = Vector3.Distance(Camera.main.transform.position, position);

			// Keeps the closest position when m_Closerbuoy is true and the farthest otherwise; on
			// equal distances the earlier one stays.
			for (int i = 1, count = positions.Count; i < count; ++i)
			{
				var candidate = positions[i];
				float candidateDistance = Vector3.Distance(Camera.main.transform.position, candidate);
				if (m_Closerbuoy && candidateDistance >= distanceToCamera
					|| !m_Closerbuoy && candidateDistance <= distanceToCamera)
				{
					continue;
				}

				position = candidate;
				distanceToCamera = candidateDistance;
			}
		}
		else
		{
			// Negative leg ids use the averaged start position, all others the averaged end
			// position.
			Vector3? temp = m_legId < 0
				? Singleton<GameplayManager>.Instance.GetLegAverageStartPosition(m_legId)
				: Singleton<GameplayManager>.Instance.GetLegAverageEndPosition(m_legId);

			if (null == temp)
			{
				gameObject.SetActive(false);
				return;
			}

			position = (Vector3)temp;
			distanceToCamera = Vector3.Distance(Camera.main.transform.position, position);
		}

		position.y += m_offsetYWorldPos;

		RectTransform canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

		Vector3 viewportPoint = Camera.main.WorldToViewportPoint(position);

		// A point behind the camera can't be projected, so the arrow is faded out instead.
		if (viewportPoint.z <= 0)
		{
			m_arrowAnim.OverrideAlpha = 0f;
			return;
		}

		// Viewport 0..1 becomes an offset from the canvas centre, e.g. x 0.75 on an 800-wide
		// canvas gives 600 - 400 = 200.
		Vector2 canvasSpacePos = new Vector2((viewportPoint.x * canvasRectTransform.sizeDelta.x) - canvasRectTransform.sizeDelta.x * 0.5f, (viewportPoint.y * canvasRectTransform.sizeDelta.y) - canvasRectTransform.sizeDelta.y * 0.5f);

		m_arrowAnim.OverrideAlpha = 1f;

		if (m_rectTransform != null)
		{
			m_rectTransform.anchoredPosition = canvasSpacePos;
		}

		// Scale is m_minDistWorld over distance: with 15 and a buoy 30 units away the highlight is
		// drawn at 0.5, growing as the camera approaches.
		m_rectTransform.localScale = Vector3.one * (m_minDistWorld / distanceToCamera);
	}
}
