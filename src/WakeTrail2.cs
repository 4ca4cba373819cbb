/*
 * Builds the same kind of age-widened, colour-faded ribbon as WakeTrail. Each new point is placed
 * where the line from referenceBot to referenceTop reaches height forcedHeight. LateUpdate hides
 * the trail when that height lies outside the two references and expires sections older than time
 * seconds from the list's end. It inserts a new section at index 0 once the point has moved beyond
 * minDistance, then rebuilds the mesh and scrolls the texture. HideMesh is public, so other code
 * can empty the trail; OnEnable does the same and turns emitting on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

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
			// While the renderer is off screen the sections are dropped, and nothing is added or
			// expired until it is visible again.
			if (this.sections.Count > 0)
			{
				this.HideMesh();
			}
			return;
		}
		this.wakeTransform.localPosition = this.originalLocalPosition;
		Vector3 position = this.wakeTransform.position;
		float topY = this.referenceTop.position.y;
		float botY = this.referenceBot.position.y;
		// The trail shows only while forcedHeight lies between the bottom and top reference
		// heights, inclusive.
		if (botY > this.forcedHeight || topY < this.forcedHeight)
		{
			this.HideMesh();
			return;
		}
		// Fraction along bottom to top at which the line reaches forcedHeight. Example: bottom y
		// -0.5, top y 0.5 and forcedHeight 0.02 give 0.52, so the point lands at y 0.02. The clamp
		// keeps the point on the segment.
		float heightFraction = (this.forcedHeight - botY) / (topY - botY);
		heightFraction = Mathf.Min(1f, Mathf.Max(0f, heightFraction));
		position = Vector3.Lerp(this.referenceBot.position, this.referenceTop.position, heightFraction);
		float now = Time.time;
		int oldSectionCount = this.sections.Count;
		// The oldest sections sit at the end, so expiry removes from there. With time 2, a section
		// stamped at 3.0 goes once now passes 5.0.
		while (this.sections.Count > 0 && now > this.sections[this.sections.Count - 1].time + this.time)
		{
			this.sections.RemoveAt(this.sections.Count - 1);
		}
		// A zero minDistance adds a section every frame. Otherwise the distance is measured from
		// the newest section against the square taken in Start.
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
				// The half-width vector is fixed at emission, so a later change to objectSize
				// affects only new sections.
				wakeTrailSection.scaledUpDir = wakeTrailSection.upDir * this.objectSize * 0.5f;
				wakeTrailSection.time = now;
				this.sections.Insert(0, wakeTrailSection);
			}
		}
		int sectionCount = this.sections.Count;
		if (sectionCount < 2)
		{
			this.mesh.Clear();
			return;
		}
		// Arrays are reallocated only on a count change. Clearing first keeps stale triangle
		// indices from exceeding the new vertex count.
		if (oldSectionCount != sectionCount)
		{
			this.mesh.Clear();
			int vertexCount = sectionCount * 2;
			this.vertices = new Vector3[vertexCount];
			this.colors = new Color[vertexCount];
			this.uv = new Vector2[vertexCount];
		}
		WakeTrail2.WakeTrailSection section = this.sections[0];
		Matrix4x4 worldToLocalMatrix = this.wakeTransform.worldToLocalMatrix;
		sectionCount = this.sections.Count;
		float uvV = 0f;
		float colorT = 0f;
		// Colour fractions run from 0 for the newest section to (n-1)/n for the oldest. UV v steps
		// by m_tilingV / n.
		float colorStep = 1f / sectionCount;
		float uvStep = colorStep * this.m_tilingV;
		int writeIndex = 0;
		int vertexIndex = 1;
		for (int i = 0; i < sectionCount; i++)
		{
			section = this.sections[i];
			float trailSize = this.startTrailSize;
			if (now - section.time > 0f)
			{
				// Width grows with age. With objectSize 1, startTrailSize 2 and age 1, the
				// half-width is 0.5 * 3 = 1.5.
				trailSize = this.startTrailSize + now - section.time;
			}
			Vector3 edgeOffset = section.scaledUpDir * trailSize;
			this.vertices[writeIndex] = worldToLocalMatrix.MultiplyPoint3x4(section.point - edgeOffset);
			this.vertices[vertexIndex] = worldToLocalMatrix.MultiplyPoint3x4(section.point + edgeOffset);
			this.uv[writeIndex].x = 0f;
			this.uv[writeIndex].y = uvV;
			this.uv[vertexIndex].x = 1f;
			this.uv[vertexIndex].y = uvV + uvStep;
			if (this.alphaInterpolation)
			{
				this.interpolatedColor = new Color(this.startColor.r, this.startColor.g, this.startColor.b, colorT);
				this.interpolatedColor.a = Mathf.Lerp(this.startColor.a, this.endColor.a, colorT);
			}
			else
			{
				this.interpolatedColor = Color.Lerp(this.startColor, this.endColor, colorT);
			}
			this.colors[writeIndex] = this.interpolatedColor;
			this.colors[vertexIndex] = this.interpolatedColor;
			writeIndex += 2;
			vertexIndex += 2;
			uvV += uvStep;
			colorT += colorStep;
		}
		int quadCount = sectionCount - 1;
		this.triangles = new int[quadCount * 6];
		writeIndex = 0;
		vertexIndex = 0;
		// Two triangles join each pair of edge vertices to the next pair.
		for (int j = 0; j < quadCount; j++)
		{
			this.triangles[writeIndex] = vertexIndex;
			this.triangles[writeIndex + 1] = vertexIndex + 1;
			this.triangles[writeIndex + 2] = vertexIndex + 2;
			this.triangles[writeIndex + 3] = vertexIndex + 2;
			this.triangles[writeIndex + 4] = vertexIndex + 1;
			this.triangles[writeIndex + 5] = vertexIndex + 3;
			writeIndex += 6;
			vertexIndex += 2;
		}
		this.mesh.vertices = this.vertices;
		this.mesh.colors = this.colors;
		this.mesh.uv = this.uv;
		this.mesh.triangles = this.triangles;
		if (this.emitting)
		{
			// Texture scrolling runs only while emitting, at offset * m_tilingV per second.
			this.m_currentMatOffset.y = this.m_currentMatOffset.y + this.offset * this.m_tilingV * Time.deltaTime;
			this.meshMaterial.mainTextureOffset = this.m_currentMatOffset;
		}
	}

	private void OnEnable()
	{
		this.HideMesh();
		this.emitting = true;
	}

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
