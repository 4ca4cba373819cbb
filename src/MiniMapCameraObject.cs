using System;
using UnityEngine;

/// <summary>
/// An icon on the minimap radar. Axes not marked in FixedScaleAxis grow with the radar camera's
/// zoom so the icon keeps its size on screen; marked axes keep DefaultScale, in world units. A
/// non-zero RotationDir spins the icon about its up axis, +1 one way and -1 the other.
/// </summary>
public class MiniMapCameraObject : MonoBehaviour
{
	[Serializable]
	public class ScaleAxis
	{
		public bool X;
		public bool Y;
		public bool Z;
	}

	[SerializeField] private ScaleAxis m_fixedScaleAxis = new ScaleAxis();
	/// <summary>
	/// Orthographic size at which the icon shows exactly at DefaultScale.
	/// </summary>
	[SerializeField] private float m_referenceOrthographicSize = 200f;
	[SerializeField] private float m_rotationSpeed = 90f;
	[SerializeField] private int m_rotationDir = 0;

	private Vector3 m_defaultScale;
	private bool m_isDefaultScaleSet;
	private Camera m_radarCamera;

	public ScaleAxis FixedScaleAxis
	{
		get { return m_fixedScaleAxis; }
	}

	public int RotationDir
	{
		set { m_rotationDir = value; }
	}

	/// <summary>
	/// The transform's scale when the component woke, unless set since.
	/// </summary>
	public Vector3 DefaultScale
	{
		get
		{
			if (!m_isDefaultScaleSet)
			{
				m_defaultScale = transform.localScale;
				m_isDefaultScaleSet = true;
			}
			return m_defaultScale;
		}
		set
		{
			m_defaultScale = value;
			m_isDefaultScaleSet = true;
		}
	}

	void Awake()
	{
		if (!m_isDefaultScaleSet)
		{
			DefaultScale = transform.localScale;
		}
	}

	void LateUpdate()
	{
		if (m_radarCamera == null)
		{
			MiniMapRadarCamera radar = FindObjectOfType<MiniMapRadarCamera>();
			m_radarCamera = radar != null ? radar.GetComponent<Camera>() : null;
		}

		Vector3 scale = DefaultScale;
		if (m_radarCamera != null && m_referenceOrthographicSize > 0f)
		{
			float zoom = m_radarCamera.orthographicSize / m_referenceOrthographicSize;
			if (!m_fixedScaleAxis.X) scale.x *= zoom;
			if (!m_fixedScaleAxis.Y) scale.y *= zoom;
			if (!m_fixedScaleAxis.Z) scale.z *= zoom;
		}
		transform.localScale = scale;

		if (m_rotationDir != 0)
		{
			transform.Rotate(0f, m_rotationDir * m_rotationSpeed * Time.deltaTime, 0f, Space.Self);
		}
	}
}
