using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Like WakeTrail, but each point sits where the line from referenceBot to referenceTop crosses
/// forcedHeight. It uses no heel correction.
/// </summary>
public class WakeTrail2 : MonoBehaviour
{
	private void Start()
	{
		this.mesh = base.GetComponent<MeshFilter>().mesh;
		this.meshRenderer = base.GetComponent<MeshRenderer>();
		this.meshMaterial = this.meshRenderer.material;
		this.m_currentMatOffset = this.meshMaterial.mainTextureOffset;
		this.mesh.Clear();
		this.sections.Clear();
		if (this.startColor.r == this.endColor.r && this.startColor.g == this.endColor.g && this.startColor.b == this.endColor.b)
		{
			this.alphaInterpolation = true;
		}
		this.wakeTransform = base.transform;
		this.originalLocalPosition = this.wakeTransform.localPosition;
		this.m_minDistSqr = this.minDistance * this.minDistance;
	}

	private void LateUpdate()
	{
		if (!this.meshRenderer.isVisible)
		{
			if (this.sections.Count > 0)
			{
				this.HideMesh();
			}
			return;
		}
		this.wakeTransform.localPosition = this.originalLocalPosition;
		Vector3 position = this.wakeTransform.position;
		float y = this.referenceTop.position.y;
		float y2 = this.referenceBot.position.y;
		// The mesh is hidden unless the reference span straddles forcedHeight. Hiding also clears
		// the history.
		if (y2 > this.forcedHeight || y < this.forcedHeight)
		{
			this.HideMesh();
			return;
		}
		// The fraction along bot→top at forcedHeight. For example, bot -1, top 1 and height 0.02
		// give 0.51. When the span is flat it divides by zero.
		float num = (this.forcedHeight - y2) / (y - y2);
		num = Mathf.Min(1f, Mathf.Max(0f, num));
		position = Vector3.Lerp(this.referenceBot.position, this.referenceTop.position, num);
		float num2 = Time.time;
		int count = this.sections.Count;
		while (this.sections.Count > 0 && num2 > this.sections[this.sections.Count - 1].time + this.time)
		{
			this.sections.RemoveAt(this.sections.Count - 1);
		}
		if (this.minDistance == 0f || this.sections.Count == 0 || (this.sections[0].point - position).sqrMagnitude > this.m_minDistSqr)
		{
			if (this.emitting)
			{
				WakeTrail2.WakeTrailSection wakeTrailSection = new WakeTrail2.WakeTrailSection();
				wakeTrailSection.point = position;
				if (this.alwaysUp)
				{
					wakeTrailSection.upDir = Vector3.right;
				}
				else
				{
					wakeTrailSection.upDir = this.wakeTransform.TransformDirection(Vector3.right);
				}
				// The half-width direction is stored per section, so later changes to objectSize
				// do not affect existing points.
				wakeTrailSection.scaledUpDir = wakeTrailSection.upDir * this.objectSize * 0.5f;
				wakeTrailSection.time = num2;
				this.sections.Insert(0, wakeTrailSection);
			}
		}
		int count2 = this.sections.Count;
		if (count2 < 2)
		{
			this.mesh.Clear();
			return;
		}
		if (count != count2)
		{
			this.mesh.Clear();
			int num3 = count2 * 2;
			this.vertices = new Vector3[num3];
			this.colors = new Color[num3];
			this.uv = new Vector2[num3];
		}
		WakeTrail2.WakeTrailSection wakeTrailSection2 = this.sections[0];
		Matrix4x4 worldToLocalMatrix = this.wakeTransform.worldToLocalMatrix;
		count2 = this.sections.Count;
		float num4 = 0f;
		float num5 = 0f;
		float num6 = 1f / (float)count2;
		float num7 = num6 * this.m_tilingV;
		int num8 = 0;
		int num9 = 1;
		for (int i = 0; i < count2; i++)
		{
			wakeTrailSection2 = this.sections[i];
			float num10 = this.startTrailSize;
			if (num2 - wakeTrailSection2.time > 0f)
			{
				num10 = this.startTrailSize + num2 - wakeTrailSection2.time;
			}
			// Width is scaled by startTrailSize plus the section's age in seconds.
			Vector3 vector = wakeTrailSection2.scaledUpDir * num10;
			this.vertices[num8] = worldToLocalMatrix.MultiplyPoint3x4(wakeTrailSection2.point - vector);
			this.vertices[num9] = worldToLocalMatrix.MultiplyPoint3x4(wakeTrailSection2.point + vector);
			this.uv[num8].x = 0f;
			this.uv[num8].y = num4;
			this.uv[num9].x = 1f;
			this.uv[num9].y = num4 + num7;
			if (this.alphaInterpolation)
			{
				this.interpolatedColor = new Color(this.startColor.r, this.startColor.g, this.startColor.b, num5);
				this.interpolatedColor.a = Mathf.Lerp(this.startColor.a, this.endColor.a, num5);
			}
			else
			{
				this.interpolatedColor = Color.Lerp(this.startColor, this.endColor, num5);
			}
			this.colors[num8] = this.interpolatedColor;
			this.colors[num9] = this.interpolatedColor;
			num8 += 2;
			num9 += 2;
			num4 += num7;
			num5 += num6;
		}
		int num11 = count2 - 1;
		this.triangles = new int[num11 * 6];
		num8 = 0;
		num9 = 0;
		for (int j = 0; j < num11; j++)
		{
			this.triangles[num8] = num9;
			this.triangles[num8 + 1] = num9 + 1;
			this.triangles[num8 + 2] = num9 + 2;
			this.triangles[num8 + 3] = num9 + 2;
			this.triangles[num8 + 4] = num9 + 1;
			this.triangles[num8 + 5] = num9 + 3;
			num8 += 6;
			num9 += 2;
		}
		this.mesh.vertices = this.vertices;
		this.mesh.colors = this.colors;
		this.mesh.uv = this.uv;
		this.mesh.triangles = this.triangles;
		if (this.emitting)
		{
			this.m_currentMatOffset.y = this.m_currentMatOffset.y + this.offset * this.m_tilingV * Time.deltaTime;
			this.meshMaterial.mainTextureOffset = this.m_currentMatOffset;
		}
	}

	private void OnEnable()
	{
		this.HideMesh();
		this.emitting = true;
	}

	/// <summary>
	/// Public, so other code can clear the trail, for example while teleporting.
	/// </summary>
	public void HideMesh()
	{
		if (this.mesh != null)
		{
			this.mesh.Clear();
			this.sections.Clear();
		}
	}

	public bool alwaysUp;

	private Mesh mesh;

	private MeshRenderer meshRenderer;

	private Material meshMaterial;

	private List<WakeTrail2.WakeTrailSection> sections = new List<WakeTrail2.WakeTrailSection>();

	private bool emitting;

	private Color interpolatedColor;

	public float objectSize = 1f;

	[Range(0f, 2f)]
	public float startTrailSize = 2f;

	public float time = 2f;

	public float minDistance = 0.1f;

	[Range(0f, -50f)]
	public float offset = -0.25f;

	public Color startColor = Color.white;

	public Color endColor = new Color(1f, 1f, 1f, 0f);

	private bool alphaInterpolation;

	private Transform wakeTransform;

	private Vector3 originalLocalPosition;

	public Transform referenceTop;

	public Transform referenceBot;

	private Vector2 m_currentMatOffset;

	private Vector3[] vertices;

	private Color[] colors;

	private Vector2[] uv;

	private int[] triangles;

	private float m_minDistSqr;

	public float forcedHeight = 0.02f;

	[Range(0f, 3f)]
	public float m_tilingV = 2f;

	private class WakeTrailSection
	{
		public WakeTrailSection()
		{
		}

		public Vector3 point;

		public Vector3 upDir;

		public Vector3 scaledUpDir;

		public float time;
	}
}
