/*
 * Runs in LateUpdate, after the Update methods have run, and zeroes the chosen x, y or z
 * components of this object's world rotation quaternion.
 */
using UnityEngine;

public class ZeroRotation : MonoBehaviour
{
	private void Awake()
	{
		this.currentTransform = base.transform;
	}

	private void LateUpdate()
	{
		// These are quaternion components, not Euler angles, so zeroing one is not the same as
		// zeroing the angle around that axis.
		Quaternion rotation = this.currentTransform.rotation;
		if (this.zeroRotationX)
		{
			rotation.x = 0f;
		}
		if (this.zeroRotationY)
		{
			rotation.y = 0f;
		}
		if (this.zeroRotationZ)
		{
			rotation.z = 0f;
		}
		this.currentTransform.rotation = rotation;
	}

	private Transform currentTransform;

	[SerializeField]
	private bool zeroRotationX = true;

	[SerializeField]
	private bool zeroRotationY = true;

	[SerializeField]
	private bool zeroRotationZ = true;
}
