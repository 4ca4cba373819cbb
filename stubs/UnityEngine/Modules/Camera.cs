// Stand-in for UnityEngine (engine, not rebuilt): Camera. Nothing is drawn, but the projection maths is
// real (from the camera's transform, field of view or orthographic size, and Screen or target texture
// size). Each frame every enabled camera "renders": OnPostRender is sent to the scripts on its object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_enabled = new List<Camera>();

		static Camera()
		{
			EngineLoop.OnReset += () => { s_enabled.Clear(); current = null; };
			EngineLoop.OnFrame += RenderAll;
		}

		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] int m_CullingMask = -1;
		[SerializeField] float m_Depth;
		[SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] RenderTexture m_TargetTexture;

		void OnEnable() { if (!s_enabled.Contains(this)) s_enabled.Add(this); }
		void OnDisable() { s_enabled.Remove(this); }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main { get { return s_enabled.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera")); } }
		public static Camera current { get; private set; }
		public static Camera[] allCameras { get { return s_enabled.Where(c => c && c.isActiveAndEnabled).ToArray(); } }
		public static void SetupCurrent(Camera cam) { current = cam; }

		static void RenderAll()
		{
			foreach (var cam in allCameras.OrderBy(c => c.m_Depth))
			{
				current = cam;
				foreach (var mb in cam.GetComponents<MonoBehaviour>())
					if (mb.isActiveAndEnabled) EngineLoop.Send(mb, "OnPostRender", null);
			}
			current = null;
		}

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

		public Rect pixelRect
		{
			get
			{
				float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
				float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
				return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
			}
		}
		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		/// <summary>World to camera space (OpenGL convention: the camera looks down -z).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float a = aspect;
				return m_Orthographic
					? Matrix4x4.Ortho(-m_OrthographicSize * a, m_OrthographicSize * a, -m_OrthographicSize, m_OrthographicSize, m_NearClipPlane, m_FarClipPlane)
					: Matrix4x4.Perspective(m_FieldOfView, a, m_NearClipPlane, m_FarClipPlane);
			}
		}

		// half extents of the view at one unit of depth (perspective) or absolute (orthographic)
		Vector2 HalfView()
		{
			float a = aspect;
			if (m_Orthographic) return new Vector2(m_OrthographicSize * a, m_OrthographicSize);
			float t = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
			return new Vector2(t * a, t);
		}

		/// <summary>x, y in 0..1 from the bottom-left of the view; z is the depth in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfView();
			float div = m_Orthographic ? 1f : local.z;
			return new Vector3((local.x / (div * half.x) + 1f) * 0.5f, (local.y / (div * half.y) + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfView();
			float mul = m_Orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x * mul, (position.y * 2f - 1f) * half.y * mul, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		/// <summary>A ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			return new Ray(origin, m_Orthographic ? transform.forward : origin - transform.position);
		}
	}
}
