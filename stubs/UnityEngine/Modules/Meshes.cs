// Stand-in for UnityEngine (engine, not rebuilt): meshes and MeshFilter. The arrays set are kept and read
// back (as copies, like Unity's getters); nothing is drawn.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_UV = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;

		public Mesh() { }

		internal Mesh Copy()
		{
			var m = new Mesh();
			m.name = name;
			m.m_Vertices = m_Vertices; m.m_Normals = m_Normals; m.m_UV = m_UV; m.m_Colors = m_Colors; m.m_Triangles = m_Triangles;
			m.m_Bounds = m_Bounds;
			return m;
		}

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public int vertexCount { get { return m_Vertices.Length; } }
		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
		public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
		public Color32[] colors32
		{
			get { return Array.ConvertAll(m_Colors, c => (Color32)c); }
			set { m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
		}
		/// <summary>Setting the triangles recalculates the bounds, as in Unity.</summary>
		public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); RecalculateBounds(); } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_Colors = new Color[0]; m_Triangles = new int[0];
			m_Bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}

		/// <summary>The world-space box around local bounds under a transform matrix.</summary>
		internal static Bounds ToWorld(Bounds local, Matrix4x4 m)
		{
			Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
			Vector3 ext = new Vector3(
				Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
				Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
				Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		[NonSerialized] bool m_Owned;

		/// <summary>The mesh of this filter only: the shared mesh is copied on first use, as in Unity.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) { m_Mesh = new Mesh(); m_Owned = true; }
				else if (!m_Owned) { var copy = m_Mesh.Copy(); copy.name = m_Mesh.name + " Instance"; m_Mesh = copy; m_Owned = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; m_Owned = true; }
		}
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Owned = false; } }
	}
}
