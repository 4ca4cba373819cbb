/*
 * Each frame sets a material's texture offset from this object's world x and z rotated into its
 * yaw frame, scaled by m_factor and added to m_baseOffset.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class OffsetMatWithWorldSpace : MonoBehaviour
{
	private void Start()
	{
		// Unity's renderer.material returns this renderer's own material instance, so the offset
		// changes only this object.
		this.m_material = base.GetComponent<MeshRenderer>().material;
		this.m_transform = base.transform;
	}

	private void Update()
	{
		float yawRad = this.m_transform.eulerAngles.y * Mathf.Deg2Rad;
		float cosYaw = Mathf.Cos(yawRad);
		float sinYaw = Mathf.Sin(yawRad);
		// The offset starts again from m_baseOffset every frame, so it never accumulates across
		// frames.
		Vector2 baseOffset = this.m_baseOffset;
		Vector3 position = this.m_transform.position;
		if (this.m_X)
		{
			// Uses position x and z, rotated by yaw. For example, yaw 0, x 10, z 5 and factor 0.1
			// give an offset of (1.0, 0.5).
			baseOffset.x += (position.x * cosYaw + position.z * sinYaw) * this.m_factor;
		}
		if (this.m_Z)
		{
			// This is the second axis of the same rotation: yaw 90, x 10, z 5 and factor 0.1 give
			// −1.0.
			baseOffset.y += (-position.x * sinYaw + position.z * cosYaw) * this.m_factor;
		}
		this.m_material.SetTextureOffset(this.m_textureName, baseOffset);
	}

	[SerializeField]
	private bool m_X = true;

	[SerializeField]
	private bool m_Z = true;

	[SerializeField]
	private Vector2 m_baseOffset = Vector2.zero;

	[SerializeField]
	private string m_textureName = "_MainTex";

	[SerializeField]
	private float m_factor = 0.1f;

	private Material m_material;

	private Transform m_transform;
}
