// Stand-in for Cinemachine (Unity package, not served here): virtual cameras keep their settings (targets,
// lens, axes, orbits, pipeline components); they don't move the Unity camera.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
	public static class CinemachineCore
	{
		public enum Stage { Body, Aim, Noise, Finalize }
	}

	[Serializable]
	public struct LensSettings
	{
		public float FieldOfView;
		public float OrthographicSize;
		public float NearClipPlane;
		public float FarClipPlane;
		public float Dutch;

		public LensSettings(float fov, float orthographicSize, float nearClip, float farClip, float dutch)
		{
			FieldOfView = fov; OrthographicSize = orthographicSize; NearClipPlane = nearClip; FarClipPlane = farClip; Dutch = dutch;
		}
	}

	[Serializable]
	public struct AxisState
	{
		public float Value;
		public string m_InputAxisName;
		public float m_InputAxisValue;

		[Serializable]
		public struct Recentering
		{
			public bool m_enabled;
			public float m_WaitTime;
			public float m_RecenteringTime;

			public Recentering(bool enabled, float waitTime, float recenteringTime) { m_enabled = enabled; m_WaitTime = waitTime; m_RecenteringTime = recenteringTime; }
		}
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour
	{
		public Transform m_LookAt;
		public Transform m_Follow;
		bool m_PreviousStateIsValid;

		public virtual Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
		public virtual Transform Follow { get { return m_Follow; } set { m_Follow = value; } }
		/// <summary>Set false to make the camera forget its previous state (no damping on the next frame).</summary>
		public virtual bool PreviousStateIsValid { get { return m_PreviousStateIsValid; } set { m_PreviousStateIsValid = value; } }
	}

	public abstract class CinemachineComponentBase : MonoBehaviour
	{
		public abstract CinemachineCore.Stage Stage { get; }
	}

	public class CinemachineComposer : CinemachineComponentBase
	{
		public Vector3 m_TrackedObjectOffset;

		public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Aim; } }
	}

	public class CinemachineOrbitalTransposer : CinemachineComponentBase
	{
		public AxisState m_XAxis = new AxisState { m_InputAxisName = "Mouse X" };

		public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public LensSettings m_Lens = new LensSettings(40f, 10f, 0.1f, 5000f, 0f);

		// the pipeline: the components on this camera's object and children, not those of a nested camera
		CinemachineComponentBase[] Pipeline()
		{
			return GetComponentsInChildren<CinemachineComponentBase>(true).Where(c => c.GetComponentInParent<CinemachineVirtualCameraBase>(true) == this).ToArray();
		}

		public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage) { return Pipeline().FirstOrDefault(c => c.Stage == stage); }
		public T GetCinemachineComponent<T>() where T : CinemachineComponentBase { return Pipeline().OfType<T>().FirstOrDefault(); }
	}

	public class CinemachineFreeLook : CinemachineVirtualCameraBase
	{
		[Serializable]
		public struct Orbit
		{
			public float m_Height;
			public float m_Radius;

			public Orbit(float h, float r) { m_Height = h; m_Radius = r; }
		}

		public AxisState m_YAxis = new AxisState { Value = 0.5f, m_InputAxisName = "Mouse Y" };
		public AxisState m_XAxis = new AxisState { m_InputAxisName = "Mouse X" };
		public AxisState.Recentering m_RecenterToTargetHeading = new AxisState.Recentering(false, 1f, 2f);
		public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
		[SerializeField] CinemachineVirtualCamera[] m_Rigs = new CinemachineVirtualCamera[0];

		static readonly string[] s_rigNames = { "TopRig", "MiddleRig", "BottomRig" };

		/// <summary>The top (0), middle (1) or bottom (2) rig: a child virtual camera aiming with a composer.</summary>
		public CinemachineVirtualCamera GetRig(int i)
		{
			if (i < 0 || i > 2) return null;
			if (m_Rigs.Length != 3 || m_Rigs.Any(r => r == null))
			{
				m_Rigs = new CinemachineVirtualCamera[3];
				for (int k = 0; k < 3; k++)
				{
					var go = new GameObject(s_rigNames[k]);
					go.transform.SetParent(transform, false);
					m_Rigs[k] = go.AddComponent<CinemachineVirtualCamera>();
					// Each rig gets only a composer here, so GetCinemachineComponent(Stage.Body)
					// on a rig gives null; in Cinemachine each free-look rig also carries an
					// orbital transposer as its body stage.
					go.AddComponent<CinemachineComposer>();
				}
			}
			return m_Rigs[i];
		}
	}

	public class CinemachineTargetGroup : MonoBehaviour
	{
		[Serializable]
		public struct Target
		{
			public Transform target;
			public float weight;
		}

		public Target[] m_Targets = new Target[0];
	}
}
