/*
 * Keeps a tutorial highlight pinned on screen beside the windsock. Each frame it shifts the
 * windsock's world position along its yaw, projects that point onto the parent canvas, and scales
 * the highlight inversely with camera distance; nothing updates while no windsock exists.
 */
using UnityEngine;
public class TutorialHightlightWindSock : TutorialHighlight
{
	private RectTransform m_rectTransform;
	[SerializeField] Vector2 m_offsetPos = new Vector2(-0.6f, 0);
	[SerializeField] float m_minDistWorld = 15f;

	public static TutorialHightlightWindSock Instance { get; private set; }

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

		// The x offset is applied along the yaw: with yaw 0 and -0.6 the point moves 0.6 toward
		// -X, with yaw 90 it moves 0.6 toward -Z.
		float rad = Singleton<Windsock>.Instance.Transform.eulerAngles.y * Mathf.Deg2Rad;
		Vector3 posWorld = Singleton<Windsock>.Instance.Transform.position;
		posWorld.y += m_offsetPos.y;
		posWorld.x += Mathf.Cos(rad) * m_offsetPos.x;
		posWorld.z += Mathf.Sin(rad) * m_offsetPos.x;

		RectTransform canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

		Vector2 canvasSpacePos = Camera.main.WorldToViewportPoint(posWorld);

		// Viewport 0..1 becomes an offset from the canvas centre, e.g. x 0.25 on an 800-wide
		// canvas gives 200 - 400 = -200.
		Vector2 pos = new Vector2((canvasSpacePos.x * canvasRectTransform.sizeDelta.x) - canvasRectTransform.sizeDelta.x * 0.5f, (canvasSpacePos.y * canvasRectTransform.sizeDelta.y) - canvasRectTransform.sizeDelta.y * 0.5f);

		if (m_rectTransform != null)
		{
			m_rectTransform.anchoredPosition = pos;
		}

		float distWorld = Vector3.Distance(Camera.main.transform.position, posWorld);
		// Scale is m_minDistWorld over distance, so with 15 the highlight is at 1 when 15 units
		// away.
		m_rectTransform.localScale = Vector3.one * (m_minDistWorld / distWorld);
	}
}
