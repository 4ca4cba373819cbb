/*
 * Pins a tutorial highlight on screen beside the windsock: each frame it shifts the windsock
 * position by a fixed offset along its yaw, converts it to canvas-centred coordinates and scales
 * it by camera distance. Nothing updates while no windsock exists.
 */
using UnityEngine;
public class TutorialHightlightWindSockSchool : TutorialHighlight
{
	private RectTransform m_rectTransform;
	/// <summary>
	/// Not serialized, so the offset stays at -1.2 along the yaw whatever the scene data holds.
	/// </summary>
	Vector2 m_offsetPos = new Vector2(-1.2f, 0);
	[SerializeField] float m_minDistWorld = 15f;

	public static TutorialHightlightWindSockSchool Instance { get; private set; }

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
		if (Singleton<Windsock>.Instance == null)
		{
			return;
		}

		// With yaw 0 the point moves 1.2 toward -X; with yaw 90 it moves 1.2 toward -Z.
		float rad = Singleton<Windsock>.Instance.Transform.eulerAngles.y * Mathf.Deg2Rad;
		Vector3 posWorld = Singleton<Windsock>.Instance.Transform.position;
		posWorld.y += m_offsetPos.y;
		posWorld.x += Mathf.Cos(rad) * m_offsetPos.x;
		posWorld.z += Mathf.Sin(rad) * m_offsetPos.x;

		RectTransform canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

		Vector2 canvasSpacePos = Camera.main.WorldToViewportPoint(posWorld);

		// Viewport 0..1 becomes an offset from the canvas centre, e.g. y 0.25 on a 600-high canvas
		// gives 150 - 300 = -150.
		Vector2 pos = new Vector2((canvasSpacePos.x * canvasRectTransform.sizeDelta.x) - canvasRectTransform.sizeDelta.x * 0.5f, (canvasSpacePos.y * canvasRectTransform.sizeDelta.y) - canvasRectTransform.sizeDelta.y * 0.5f);

		if (m_rectTransform != null)
		{
			m_rectTransform.anchoredPosition = pos;
		}

		float distWorld = Vector3.Distance(Camera.main.transform.position, posWorld);
		// With the default 15, the highlight is at scale 1 when 15 units away and 0.5 at 30.
		m_rectTransform.localScale = Vector3.one * (m_minDistWorld / distWorld);
	}
}
