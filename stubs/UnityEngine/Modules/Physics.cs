// Stand-in for UnityEngine (engine, not rebuilt): colliders and physics queries. Nothing is simulated (no
// bodies move, no contact messages are sent but OnTriggerEnter); the queries (Physics.Raycast, Physics2D.Raycast and
// OverlapPoint) are answered with real geometry against the enabled colliders of active objects. Each frame, two
// box colliders (one a trigger) that start to overlap get OnTriggerEnter(the other collider) on their objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Answers 3D raycasts with a slab test against box colliders, and 2D raycasts and point tests
	/// with outline segments against box and edge colliders. Each frame it also runs a
	/// separating-axis overlap pass over box pairs to send OnTriggerEnter once per new contact. The
	/// static constructor wires that pass to the engine loop and clears the touching set on reset.
	/// Every non-box 3D collider returns false from Intersect, so Physics.Raycast never hits it,
	/// unlike Unity, which tests each collider's own shape.
	/// </summary>
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }

		static Collider() { EngineLoop.OnFrame += Physics.SendTriggers; EngineLoop.OnReset += Physics.s_touching.Clear; }
	}

	public sealed class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		// the box's centre and its three half-extent vectors in world space
		internal Vector3[] HalfAxes(out Vector3 centre)
		{
			centre = transform.TransformPoint(m_Center);
			return new[] { transform.TransformVector(new Vector3(m_Size.x * 0.5f, 0f, 0f)), transform.TransformVector(new Vector3(0f, m_Size.y * 0.5f, 0f)), transform.TransformVector(new Vector3(0f, 0f, m_Size.z * 0.5f)) };
		}

		// separating axis test between two oriented boxes
		internal bool Overlaps(BoxCollider other)
		{
			Vector3 ca, cb;
			Vector3[] a = HalfAxes(out ca), b = other.HalfAxes(out cb);
			var axes = a.Concat(b).Concat(a.SelectMany(u => b.Select(v => Vector3.Cross(u, v))));
			foreach (Vector3 n in axes)
			{
				if (n.sqrMagnitude < 1e-8f) continue;
				float r = a.Concat(b).Sum(h => Math.Abs(Vector3.Dot(h, n)));
				if (Math.Abs(Vector3.Dot(cb - ca, n)) > r) return false;
			}
			return true;
		}

		// slab test in the box's own space; the ray parameter is the same in world space
		internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformVector(ray.direction);
			Vector3 min = m_Center - m_Size * 0.5f, max = m_Center + m_Size * 0.5f;
			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tNear) { tNear = t1; axis = i; }
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar || tFar < 0f) return false;
			}
			if (tNear < 0f) return false; // the ray starts inside: Unity's Raycast doesn't report that collider
			distance = tNear;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			normal = transform.TransformDirection(n).normalized;
			return true;
		}
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static readonly HashSet<(BoxCollider, BoxCollider)> s_touching = new HashSet<(BoxCollider, BoxCollider)>();

		// sends OnTriggerEnter to both objects of each pair (one a trigger) that overlaps now and did not last frame
		internal static void SendTriggers()
		{
			// Trigger pairs here need no Rigidbody, unlike Unity, where one of the two must have
			// one. OnTriggerStay and OnTriggerExit are never sent, unlike Unity, which sends both.
			BoxCollider[] boxes = Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled).OrderBy(c => c.GetInstanceID()).ToArray();
			var now = new HashSet<(BoxCollider, BoxCollider)>();
			for (int i = 0; i < boxes.Length; i++)
				for (int j = i + 1; j < boxes.Length; j++)
				{
					BoxCollider a = boxes[i], b = boxes[j];
					if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject || !a.Overlaps(b)) continue;
					now.Add((a, b));
					if (s_touching.Contains((a, b))) continue;
					a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
					if (a && b) b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
				}
			s_touching.Clear();
			s_touching.UnionWith(now);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (!c.Intersect(ray, out float d, out Vector3 n) || d > maxDistance || found && d >= hitInfo.distance) continue;
				hitInfo = new RaycastHit { m_Collider = c, point = ray.GetPoint(d), normal = n, distance = d };
				found = true;
			}
			return found;
		}
	}

	public class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;

		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

		/// <summary>True when the world point lies inside the collider's area.</summary>
		public virtual bool OverlapPoint(Vector2 point) { return false; }

		// the collider's outline in world space (x, y), as segments
		internal virtual Vector2[] Outline(out bool closed) { closed = false; return new Vector2[0]; }
		internal Vector2 World(Vector2 local) { Vector3 p = transform.TransformPoint(local + m_Offset); return new Vector2(p.x, p.y); }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		public override bool OverlapPoint(Vector2 point)
		{
			Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			Vector2 p = new Vector2(local.x, local.y) - offset;
			return Math.Abs(p.x) <= m_Size.x * 0.5f && Math.Abs(p.y) <= m_Size.y * 0.5f;
		}

		internal override Vector2[] Outline(out bool closed)
		{
			closed = true;
			Vector2 h = m_Size * 0.5f;
			return new[] { World(new Vector2(-h.x, -h.y)), World(new Vector2(h.x, -h.y)), World(new Vector2(h.x, h.y)), World(new Vector2(-h.x, h.y)) };
		}
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		[SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }

		internal override Vector2[] Outline(out bool closed)
		{
			closed = false;
			return m_Points.Select(World).ToArray();
		}
	}

	public class Effector2D : Behaviour { }

	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;

		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }

		public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		static Collider2D[] Colliders(int layerMask)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0).ToArray();
		}

		/// <summary>The nearest collider along the ray; a collider holding the origin is hit at the origin.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			var best = new RaycastHit2D();
			Vector2 dir = direction.normalized;
			if (dir == Vector2.zero) return best;
			float bestT = float.PositiveInfinity;
			foreach (var c in Colliders(layerMask))
			{
				if (c.OverlapPoint(origin))
				{
					if (bestT > 0f) { bestT = 0f; best = new RaycastHit2D { m_Collider = c, point = origin, normal = -dir }; }
					continue;
				}
				Vector2[] pts = c.Outline(out bool closed);
				int n = closed ? pts.Length : pts.Length - 1;
				for (int i = 0; i < n; i++)
				{
					Vector2 a = pts[i], b = pts[(i + 1) % pts.Length], e = b - a;
					float den = dir.x * e.y - dir.y * e.x;
					if (Math.Abs(den) < 1e-12f) continue;
					Vector2 ao = a - origin;
					float t = (ao.x * e.y - ao.y * e.x) / den, u = (ao.x * dir.y - ao.y * dir.x) / den;
					if (t < 0f || t > distance || u < 0f || u > 1f || t >= bestT) continue;
					bestT = t;
					Vector2 nrm = new Vector2(-e.y, e.x).normalized;
					if (Vector2.Dot(nrm, dir) > 0f) nrm = -nrm;
					best = new RaycastHit2D { m_Collider = c, point = origin + dir * t, normal = nrm };
				}
			}
			if (best)
			{
				best.distance = bestT;
				best.fraction = float.IsInfinity(distance) ? 0f : bestT / distance;
			}
			return best;
		}

		public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return Colliders(layerMask).FirstOrDefault(c => c.OverlapPoint(point)); }
	}
}
