// Stand-in for UnityEngine (engine, not rebuilt): renderers, TextMesh and LODGroup. Nothing is drawn; the
// values set are kept. renderer.material gives this renderer's own copy of the shared material, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>
	/// Renderers keep their settings and material slots. Reading material or materials first swaps
	/// a shared slot for the renderer's own copy, while the shared setters mark slots as not owned.
	/// bounds comes from the mesh filter or sprite and feeds isVisible's frustum test.
	/// </summary>
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] string m_SortingLayerName = "Default";
		[SerializeField] int m_SortingOrder;
		[SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
		[SerializeField] bool m_ReceiveShadows = true;
		[SerializeField] bool m_AllowOcclusionWhenDynamic = true;
		// which slots hold this renderer's own copy (not carried by Instantiate: a clone copies again)
		[NonSerialized] bool[] m_Owned = new bool[0];

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
		public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
		public bool allowOcclusionWhenDynamic { get { return m_AllowOcclusionWhenDynamic; } set { m_AllowOcclusionWhenDynamic = value; } }

		Material Own(int i)
		{
			if (m_Owned == null || m_Owned.Length != m_Materials.Length) Array.Resize(ref m_Owned, m_Materials.Length);
			if (!m_Owned[i] && m_Materials[i] != null)
				m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
			m_Owned[i] = true;
			return m_Materials[i];
		}

		public Material material
		{
			get { return m_Materials.Length == 0 ? null : Own(0); }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
				Array.Resize(ref m_Owned, m_Materials.Length);
				m_Owned[0] = true;
			}
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++) Own(i);
				return (Material[])m_Materials.Clone();
			}
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				m_Owned = Enumerable.Repeat(true, m_Materials.Length).ToArray();
			}
		}
		public Material sharedMaterial
		{
			get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
				Array.Resize(ref m_Owned, m_Materials.Length);
				m_Owned[0] = false;
			}
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				m_Owned = new bool[m_Materials.Length];
			}
		}

		/// <summary>The world-space box around what this renderer shows.</summary>
		public Bounds bounds { get { return WorldBounds(); } }
		/// <summary>
		/// LineRenderer and TrailRenderer fall back to this zero-size box at the transform
		/// position, unlike Unity, whose bounds enclose the drawn line or trail.
		/// </summary>
		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

		/// <summary>True when an enabled camera's view holds the bounds.</summary>
		public bool isVisible
		{
			// Visibility is tested against each camera's frustum at the moment of the call, unlike
			// Unity, which reports whether the renderer was drawn in a recent frame.
			get
			{
				if (!m_Enabled || !gameObject.activeInHierarchy) return false;
				Bounds b = bounds;
				foreach (var cam in Camera.allCameras)
					if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), b)) return true;
				return false;
			}
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		internal override Bounds WorldBounds()
		{
			var filter = GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			return mesh == null ? base.WorldBounds() : Mesh.ToWorld(mesh.bounds, transform.localToWorldMatrix);
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Color color { get { return m_Color; } set { m_Color = value; } }

		internal override Bounds WorldBounds() { return m_Sprite == null ? base.WorldBounds() : Mesh.ToWorld(m_Sprite.bounds, transform.localToWorldMatrix); }
	}

	public sealed class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		[SerializeField] float m_WidthMultiplier = 1f;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
		}
		public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }

		public Vector3 GetPosition(int index) { return m_Positions[index]; }
		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
		}
	}

	public sealed class TrailRenderer : Renderer { }

	public sealed class TextMesh : Component
	{
		[SerializeField] string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value; } }
	}

	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public float fadeTransitionWidth;
		public Renderer[] renderers;

		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.fadeTransitionWidth = 0f;
			this.renderers = renderers;
		}
	}

	public sealed class LODGroup : Component
	{
		// kept as classes so that Instantiate maps the renderers onto the clone's own
		[Serializable]
		class Level
		{
			public float height;
			public float fadeWidth;
			public Renderer[] renderers = new Renderer[0];
		}

		[SerializeField] bool m_Enabled = true;
		[SerializeField] List<Level> m_LODs = new List<Level>();

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public LOD[] GetLODs()
		{
			return m_LODs.Select(l => new LOD(l.height, (Renderer[])l.renderers.Clone()) { fadeTransitionWidth = l.fadeWidth }).ToArray();
		}
	}
}
