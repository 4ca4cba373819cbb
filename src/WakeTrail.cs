/*
 * Builds a ribbon mesh behind this object from a list of timed sections, newest at index 0 and
 * oldest at the end. Each LateUpdate moves the object's position onto height forcedHeight, shifted
 * sideways by the heel from OnHeelUpdate. It then drops sections older than time seconds and adds
 * a section once the object has moved farther than minDistance. Finally it rewrites vertices,
 * colours, UVs and triangles and scrolls the texture. Sections widen with age and fade from
 * startColor toward endColor along the list. OnEnable and HideMesh empty both the mesh and the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WakeTrail : MonoBehaviour
{
	private void Start()
	{
		if (Singleton<GameplayManager>.Instance != null && Singleton<GameplayManager>.Instance.LevelConfig != null && Singleton<GameplayManager>.Instance.LevelConfig.Boat != null)
		{
			// Only the starting width is scaled by the boat's VisualScaling; the age term added in
			// LateUpdate is not.
			this.startTrailSize *= Singleton<GameplayManager>.Instance.LevelConfig.Boat.General.VisualScaling;
		}
		this.mesh = base.GetComponent<MeshFilter>().mesh;
		this.meshRenderer = base.GetComponent<MeshRenderer>();
		this.meshMaterial = this.meshRenderer.material;
		this.m_currentMatOffset = this.meshMaterial.mainTextureOffset;
		this.mesh.Clear();
		this.sections.Clear();
		// With equal RGB, only alpha is interpolated per section, and the colour comes from
		// startColor.
		if (this.startColor.r == this.endColor.r && this.startColor.g == this.endColor.g && this.startColor.b == this.endColor.b)
		{
			this.alphaInterpolation = true;
		}
		this.wakeTransform = base.transform;
		this.originalLocalPosition = this.wakeTransform.localPosition;
		// Squared once here, so a later change to minDistance affects only the zero test in
		// LateUpdate.
		this.m_minDistSqr = this.minDistance * this.minDistance;
	}

	private void LateUpdate()
	{
		if (!this.meshRenderer.isVisible)
		{
			// While off screen the sections are dropped, so the trail starts fresh when seen
			// again.
			if (this.sections.Count > 0)
			{
				this.HideMesh();
			}
			return;
		}
		this.wakeTransform.localPosition = this.originalLocalPosition;
		this.wakeTransformPosition = this.wakeTransform.position;
		if (this.wakeTransformPosition.y < this.visibilityBoundsOnY.x || this.wakeTransformPosition.y > this.visibilityBoundsOnY.y)
		{
			this.HideMesh();
			return;
		}
		if (this.wakeTransformPosition.y != this.forcedHeight)
		{
			// Shifts x by the tangent of the heel times the height above forcedHeight. Example:
			// heel 10 degrees, y 1.1 and forcedHeight 0.1 move x by about -0.176.
			float heelShiftX = Mathf.Tan(this.lastUpdatedHeel * 3.1415927f / 180f) * Mathf.Abs(this.wakeTransformPosition.y - this.forcedHeight);
			this.wakeTransformPosition.x = this.wakeTransformPosition.x - heelShiftX;
			this.wakeTransformPosition.y = this.forcedHeight;
		}
		this.now = Time.time;
		int oldSectionCount = this.sections.Count;
		// Sections are in time order, so expiry works from the oldest end. With time 2, a section
		// stamped at 5.0 is removed once now passes 7.0.
		while (this.sections.Count > 0 && this.now > this.sections[this.sections.Count - 1].time + this.time)
		{
			this.sections.RemoveAt(this.sections.Count - 1);
		}
		// A zero minDistance adds a section every frame. Otherwise the distance is measured from
		// the newest section.
		if (this.minDistance == 0f || this.sections.Count == 0 || (this.sections[0].point - this.wakeTransformPosition).sqrMagnitude > this.m_minDistSqr)
		{
			if (this.emitting)
			{
				WakeTrail.WakeTrailSection wakeTrailSection = new WakeTrail.WakeTrailSection();
				wakeTrailSection.point = this.wakeTransformPosition;
				// alwaysUp uses world right as the width direction. Otherwise it uses the object's
				// own right axis at the moment of emission.
				if (this.alwaysUp)
				{
					wakeTrailSection.upDir = Vector3.right;
				}
				else
				{
					wakeTrailSection.upDir = this.wakeTransform.TransformDirection(Vector3.right);
				}
				wakeTrailSection.time = this.now;
				this.sections.Insert(0, wakeTrailSection);
			}
		}
		int sectionCount = this.sections.Count;
		if (sectionCount < 2)
		{
			this.mesh.Clear();
			return;
		}
		// Arrays are reallocated only when the count changes. Clearing the mesh first keeps old
		// triangle indices from pointing past a shorter vertex array.
		if (oldSectionCount != sectionCount)
		{
			this.mesh.Clear();
			int vertexCount = sectionCount * 2;
			this.vertices = new Vector3[vertexCount];
			this.colors = new Color[vertexCount];
			this.uv = new Vector2[vertexCount];
		}
		WakeTrail.WakeTrailSection section = this.sections[0];
		Matrix4x4 worldToLocalMatrix = this.wakeTransform.worldToLocalMatrix;
		sectionCount = this.sections.Count;
		float uvV = 0f;
		float colorT = 0f;
		// The newest section gets colour fraction 0 and the oldest gets (n-1)/n. With 4 sections
		// the fractions are 0, 0.25, 0.5 and 0.75. UV v advances by m_tilingV / n per section.
		float colorStep = 1f / sectionCount;
		float uvStep = colorStep * this.m_tilingV;
		int writeIndex = 0;
		int vertexIndex = 1;
		float halfObjectSize = this.objectSize * 0.5f;
		for (int i = 0; i < sectionCount; i++)
		{
			section = this.sections[i];
			Vector3 upDir = section.upDir;
			float trailSize = this.startTrailSize;
			if (this.now - section.time > 0f)
			{
				// Width grows by one unit of trailSize per second of age. Example: objectSize 1,
				// startTrailSize 2 and age 0.5 give a half-width of 0.5 * 2.5 = 1.25.
				trailSize = this.startTrailSize + this.now - section.time;
			}
			Vector3 edgeOffset = upDir * halfObjectSize * trailSize;
			// Points are stored in world space and converted to local space each frame, so the
			// ribbon stays fixed in the world as the object moves.
			this.vertices[writeIndex] = worldToLocalMatrix.MultiplyPoint3x4(section.point - edgeOffset);
			this.vertices[vertexIndex] = worldToLocalMatrix.MultiplyPoint3x4(section.point + edgeOffset);
			this.uv[writeIndex].x = 0f;
			this.uv[writeIndex].y = uvV;
			this.uv[vertexIndex].x = 1f;
			// The second vertex of each pair is one UV step further along v than the first.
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
		// Each quad joins pair k to pair k+1 with triangles (v, v+1, v+2) and (v+2, v+1, v+3).
		// Three sections give two quads and twelve indices over vertices 0 to 5.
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
			// With the defaults of -0.25 and tiling 2, the offset moves by -0.5 per second.
			this.m_currentMatOffset.y = this.m_currentMatOffset.y + this.offset * this.m_tilingV * Time.deltaTime;
			this.meshMaterial.mainTextureOffset = this.m_currentMatOffset;
		}
	}

	public void OnHeelUpdate(float heel, bool flying = false)
	{
		this.lastUpdatedHeel = heel;
	}

	private void OnEnable()
	{
		this.HideMesh();
		this.emitting = true;
	}

	private void HideMesh()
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

	private List<WakeTrail.WakeTrailSection> sections = new List<WakeTrail.WakeTrailSection>();

	private bool emitting;

	private Color interpolatedColor;

	public float objectSize = 1f;

	[Range(0f, 2f)]
	public float startTrailSize = 2f;

	public float time = 2f;

	[Range(0f, 10f)]
	public float minDistance = 0.1f;

	public float forcedHeight = 0.1f;

	[Range(0f, -50f)]
	public float offset = -0.25f;

	public Color startColor = Color.white;

	public Color endColor = new Color(1f, 1f, 1f, 0f);

	public Vector2 visibilityBoundsOnY = new Vector2(-10f, 10f);

	private bool alphaInterpolation;

	private Transform wakeTransform;

	private Vector3 originalLocalPosition;

	private float lastUpdatedHeel;

	private Vector3 wakeTransformPosition;

	private float now;

	private Vector3[] vertices;

	private Color[] colors;

	private Vector2[] uv;

	private int[] triangles;

	private Vector2 m_currentMatOffset;

	private float m_minDistSqr;

	[Range(0f, 3f)]
	public float m_tilingV = 2f;

	private class WakeTrailSection
	{
		public WakeTrailSection()
		{
		}

		public Vector3 point;

		public Vector3 upDir;

		public float time;
	}
}
