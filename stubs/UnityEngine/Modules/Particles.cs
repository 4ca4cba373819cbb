// Stand-in for UnityEngine (engine, not rebuilt): ParticleSystem and WindZone. No particles are simulated.
// The modules are handles onto their system, as in Unity, so values set through them are kept on the
// system and read back; a system plays from Play (or awake, with playOnAwake) until Stop, or until its
// duration has passed when it doesn't loop.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the module settings on the system itself through struct handles, and tracks only a
	/// play flag and start time. Nothing is simulated, so isPlaying is worked out from that flag,
	/// the object's activity, loop and duration.
	/// </summary>
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, Rectangle = 18 }

	public sealed class ParticleSystem : Component
	{
		/// <summary>
		/// MinMaxCurve here holds only a constant, unlike Unity's, which also has curve and
		/// two-constant modes.
		/// </summary>
		[Serializable]
		public struct MinMaxCurve
		{
			[SerializeField] float m_Constant;

			public MinMaxCurve(float constant) { m_Constant = constant; }
			public float constant { get { return m_Constant; } set { m_Constant = value; } }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		[Serializable]
		class MainState
		{
			public float duration = 5f;
			public bool loop = true;
			public bool playOnAwake = true;
			public MinMaxCurve startSpeed = 5f;
			public MinMaxCurve startRotationZ;
		}

		[Serializable]
		class EmissionState
		{
			public bool enabled = true;
			public MinMaxCurve rateOverTime = 10f;
		}

		[Serializable]
		class ShapeState
		{
			public bool enabled = true;
			public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
			public Vector3 position;
			public Vector3 scale = Vector3.one;
		}

		[SerializeField] MainState m_Main = new MainState();
		[SerializeField] EmissionState m_Emission = new EmissionState();
		[SerializeField] ShapeState m_Shape = new ShapeState();
		bool m_Playing;
		float m_StartTime;

		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem system) { m_System = system; }
			MainState S { get { return m_System.m_Main; } }

			public MinMaxCurve startSpeed { get { return S.startSpeed; } set { S.startSpeed = value; } }
			public float startSpeedMultiplier { get { return S.startSpeed.constant; } set { S.startSpeed.constant = value; } }
			public MinMaxCurve startRotationZ { get { return S.startRotationZ; } set { S.startRotationZ = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;
			internal EmissionModule(ParticleSystem system) { m_System = system; }
			EmissionState S { get { return m_System.m_Emission; } }

			public bool enabled { get { return S.enabled; } set { S.enabled = value; } }
			public MinMaxCurve rateOverTime { get { return S.rateOverTime; } set { S.rateOverTime = value; } }
			public float rateOverTimeMultiplier { get { return S.rateOverTime.constant; } set { S.rateOverTime.constant = value; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_System;
			internal ShapeModule(ParticleSystem system) { m_System = system; }
			ShapeState S { get { return m_System.m_Shape; } }

			public bool enabled { get { return S.enabled; } set { S.enabled = value; } }
			public ParticleSystemShapeType shapeType { get { return S.shapeType; } set { S.shapeType = value; } }
			public Vector3 position { get { return S.position; } set { S.position = value; } }
			public Vector3 scale { get { return S.scale; } set { S.scale = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		public bool isPlaying
		{
			get { return m_Playing && gameObject.activeInHierarchy && (m_Main.loop || Time.time - m_StartTime < m_Main.duration); }
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (var ps in Systems(withChildren)) { ps.m_Playing = true; ps.m_StartTime = Time.time; }
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (var ps in Systems(withChildren)) ps.m_Playing = false;
		}

		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		void Awake() { if (m_Main.playOnAwake) Play(false); }
	}

	public sealed class WindZone : Component
	{
		[SerializeField] float m_WindMain = 1f;

		public float windMain { get { return m_WindMain; } set { m_WindMain = value; } }
	}
}
