/*
 * Tints and mirrors a buoy arrow model: Awake finds a mesh renderer under the model container and
 * applies the default color, and callers then set the side color and a signed scale.
 */
using UnityEngine;

public class TutorialBuoysArrows : MonoBehaviour
{
	[SerializeField] Transform m_modelContainerTransform;
	private MeshRenderer m_meshRenderer;

	[SerializeField] Color m_defaultColor = Color.white;
	[SerializeField] Color m_portColor = Color.red;
	[SerializeField] Color m_starColor = Color.green;


	private void Awake()
	{
		if (m_modelContainerTransform)
		{
			m_meshRenderer = m_modelContainerTransform.GetComponentInChildren<MeshRenderer>();
		}

		SetColor(null);
	}

	public float Scale
	{
		get
		{
			return m_modelContainerTransform.localScale.x;
		}

		set
		{
			// The sign of value flips only X, while Y and Z take its magnitude: value 2 gives (-2,
			// 2, 2) and value -2 gives (2, 2, 2).
			m_modelContainerTransform.localScale = new Vector3(
				1f * -value,
				1f * Mathf.Abs(value),
				1f * Mathf.Abs(value));
		}
	}

	public void SetColor(bool? isPortSide)
	{
		Color c = m_defaultColor;
		if (isPortSide != null)
		{
			// Null keeps the default color; true picks the port color, false the starboard one.
			c = isPortSide == true ? m_portColor : m_starColor;
		}

		if (m_meshRenderer)
		{
			Material mat = m_meshRenderer.material;

			if (mat)
			{
				mat.SetColor("_Color", c);
			}
		}
	}
}
