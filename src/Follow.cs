/*
 * Each Update copies chosen axes of a target's world position and Euler angles onto this object
 * and adds a per-axis offset. An axis whose Setup has ShouldFollow set to false keeps this
 * object's own value. FollowCamera derives from this class and supplies the target at runtime.
 */
using System;
using UnityEngine;

public class Follow : MonoBehaviour
{
	protected virtual void Start()
	{
		this.m_transform = base.transform;
	}

	protected virtual void Update()
	{
		// m_targetTransform must be assigned before the first Update, because it is read here
		// without a null check.
		Vector3 position = this.m_targetTransform.position;
		Vector3 vector = this.m_transform.position;
		if (this.m_positionX.ShouldFollow)
		{
			vector.x = position.x + this.m_positionX.Offset;
		}
		if (this.m_positionY.ShouldFollow)
		{
			vector.y = position.y + this.m_positionY.Offset;
		}
		if (this.m_positionZ.ShouldFollow)
		{
			vector.z = position.z + this.m_positionZ.Offset;
		}
		this.m_transform.position = vector;
		// Unity Euler angles are in degrees, so the offsets are in degrees too; a target yaw of 90
		// with an offset of 180 gives 270.
		Vector3 euler = this.m_targetTransform.eulerAngles;
		Vector3 eulerAngles = this.m_transform.eulerAngles;
		if (this.m_rotationX.ShouldFollow)
		{
			eulerAngles.x = euler.x + this.m_rotationX.Offset;
		}
		if (this.m_rotationY.ShouldFollow)
		{
			eulerAngles.y = euler.y + this.m_rotationY.Offset;
		}
		if (this.m_rotationZ.ShouldFollow)
		{
			eulerAngles.z = euler.z + this.m_rotationZ.Offset;
		}
		this.m_transform.eulerAngles = eulerAngles;
	}

	[Header("Position")]
	[SerializeField]
	private Follow.Setup m_positionX;

	[SerializeField]
	private Follow.Setup m_positionY;

	[SerializeField]
	private Follow.Setup m_positionZ;

	[Header("Rotation")]
	[SerializeField]
	private Follow.Setup m_rotationX;

	[SerializeField]
	private Follow.Setup m_rotationY;

	[SerializeField]
	private Follow.Setup m_rotationZ;

	[SerializeField]
	protected Transform m_targetTransform;

	private Transform m_transform;

	[Serializable]
	public class Setup
	{
		public bool ShouldFollow;

		public float Offset;
	}
}
