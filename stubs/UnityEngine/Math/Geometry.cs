// Stand-in for UnityEngine (engine, not rebuilt): Ray, Plane, GeometryUtility and LineUtility.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction); }
	}

	/// <summary>
	/// Unity's Plane also has GetSide, SameSide, ClosestPointOnPlane, Flip and Set3Points, which
	/// this stub lacks.
	/// </summary>
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}
		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			m_Distance = -Vector3.Dot(m_Normal, a);
		}

		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }

		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
		public override string ToString() { return string.Format("(normal:{0}, distance:{1})", m_Normal, m_Distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)); }
	}

	/// <summary>
	/// Unity's GeometryUtility also has CalculateBounds and a CalculateFrustumPlanes overload that
	/// fills an array the caller supplies. This stub has neither.
	/// </summary>
	public static class GeometryUtility
	{
		// Planes in the order left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
		}
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Vector4 r0 = worldToProjectionMatrix.GetRow(0), r1 = worldToProjectionMatrix.GetRow(1);
			Vector4 r2 = worldToProjectionMatrix.GetRow(2), r3 = worldToProjectionMatrix.GetRow(3);
			Vector4[] eq = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				Vector3 n = eq[i];
				float len = n.magnitude;
				Plane p = new Plane();
				p.normal = n / len;
				p.distance = eq[i].w / len;
				planes[i] = p;
			}
			return planes;
		}
		// True when the box is inside or crosses every plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			for (int i = 0; i < planes.Length; i++)
			{
				Vector3 n = planes[i].normal;
				Vector3 far = new Vector3(c.x + (n.x >= 0f ? e.x : -e.x), c.y + (n.y >= 0f ? e.y : -e.y), c.z + (n.z >= 0f ? e.z : -e.z));
				if (planes[i].GetDistanceToPoint(far) < 0f) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Unity's LineUtility also has Vector3 overloads, and overloads that output the kept points
	/// rather than their indices. Only the Vector2 index form exists in this stub.
	/// </summary>
	public static class LineUtility
	{
		// Ramer-Douglas-Peucker: keeps the indices (ascending) of the points needed to stay within tolerance.
		public static void Simplify(List<Vector2> points, float tolerance, List<int> pointsToKeep)
		{
			pointsToKeep.Clear();
			int n = points.Count;
			if (n == 0) return;
			if (n < 3)
			{
				for (int i = 0; i < n; i++) pointsToKeep.Add(i);
				return;
			}
			bool[] keep = new bool[n];
			keep[0] = keep[n - 1] = true;
			Stack<KeyValuePair<int, int>> spans = new Stack<KeyValuePair<int, int>>();
			spans.Push(new KeyValuePair<int, int>(0, n - 1));
			while (spans.Count > 0)
			{
				KeyValuePair<int, int> s = spans.Pop();
				float maxDist = -1f;
				int maxIndex = -1;
				for (int i = s.Key + 1; i < s.Value; i++)
				{
					float d = DistanceToSegment(points[i], points[s.Key], points[s.Value]);
					if (d > maxDist) { maxDist = d; maxIndex = i; }
				}
				if (maxIndex >= 0 && maxDist > tolerance)
				{
					keep[maxIndex] = true;
					spans.Push(new KeyValuePair<int, int>(s.Key, maxIndex));
					spans.Push(new KeyValuePair<int, int>(maxIndex, s.Value));
				}
			}
			for (int i = 0; i < n; i++) if (keep[i]) pointsToKeep.Add(i);
		}

		static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float len2 = ab.sqrMagnitude;
			if (len2 == 0f) return (p - a).magnitude;
			float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
			return (p - (a + ab * t)).magnitude;
		}
	}
}
