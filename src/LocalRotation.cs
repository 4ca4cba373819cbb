/*
 * Spins this object's local Euler angles at constant per-axis speeds in degrees per second,
 * starting again from StartRotation on Start and whenever the component is disabled.
 */
using System;
using UnityEngine;

public class LocalRotation : MonoBehaviour
{
	private void Start()
	{
		base.transform.localEulerAngles = this.m_data.StartRotation;
		this.m_data.Reset();
	}

	private void OnDisable()
	{
		base.transform.localEulerAngles = this.m_data.StartRotation;
		this.m_data.Reset();
	}

	private void Update()
	{
		// Update is called on the struct field itself, so m_currentRotation persists between
		// frames; calling it on a local copy of m_data would lose each frame's progress.
		base.transform.localEulerAngles = this.m_data.Update(Time.deltaTime);
	}

	[SerializeField]
	private LocalRotation.Data m_data;

	[Serializable]
	public struct Data
	{
		public void Reset()
		{
			this.m_currentRotation = this.StartRotation;
		}

		public Vector3 Update(float deltaTime)
		{
			// Angles grow without wrapping: SpeedY 90 over 0.5 s adds 45 degrees.
			this.m_currentRotation.x = this.m_currentRotation.x + deltaTime * this.SpeedX;
			this.m_currentRotation.y = this.m_currentRotation.y + deltaTime * this.SpeedY;
			this.m_currentRotation.z = this.m_currentRotation.z + deltaTime * this.SpeedZ;
			return this.m_currentRotation;
		}

		public float SpeedX;

		public float SpeedY;

		public float SpeedZ;

		public Vector3 StartRotation;

		private Vector3 m_currentRotation;
	}
}
