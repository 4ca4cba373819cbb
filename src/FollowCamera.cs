/*
 * Keeps Follow's target on a camera found by tag, looking the camera up again whenever the cached
 * one is missing or inactive.
 */
using UnityEngine;

public class FollowCamera : Follow
{
	protected override void Start()
	{
		base.Start();
		this._SetTarget();
	}

	protected override void Update()
	{
		// The target is set before base.Update so this frame follows the current camera; if no
		// camera is found, the previous target stays.
		this._SetTarget();
		base.Update();
	}

	private void _SetTarget()
	{
		if (this.m_camera == null || !this.m_camera.isActiveAndEnabled)
		{
			this.m_camera = CameraUtils.GetCamera(this.m_preferedCameraTag);
		}
		if (this.m_camera == null)
		{
			return;
		}
		if (this.m_targetTransform != this.m_camera.transform)
		{
			this.m_targetTransform = this.m_camera.transform;
		}
	}

	private Camera m_camera;

	[SerializeField]
	private string m_preferedCameraTag;
}
