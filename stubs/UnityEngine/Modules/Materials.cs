// Stand-in for UnityEngine (engine, not rebuilt): shaders and materials. Nothing is drawn; a material keeps
// the values set on it, so Get returns what Set stored. Shaders are not compiled here: Shader.Find gives a
// shader of that name, and every shader declares the two properties Material's own members use
// (_Color and _MainTex); any other property exists once a value was set for it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		Shader() { }

		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (s_shaders)
			{
				if (!s_shaders.TryGetValue(name, out var shader) || !shader)
					s_shaders[name] = shader = new Shader { name = name };
				return shader;
			}
		}

		internal bool Declares(string property) { return property == "_Color" || property == "_MainTex" || property == "_MainTex_ST"; }
	}

	public class Material : Object
	{
		Shader m_Shader;
		int m_RenderQueue = -1;
		Dictionary<string, object> m_Props = new Dictionary<string, object>();
		Material m_PropsOwner;

		// blank placeholder (missing art)
		Material() : this(Shader.Find("Standard")) { }
		public Material(Shader shader)
		{
			m_Shader = shader;
			m_PropsOwner = this;
		}
		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			name = source.name;
			m_Shader = source.m_Shader;
			m_RenderQueue = source.m_RenderQueue;
			m_Props = new Dictionary<string, object>(source.m_Props);
			m_PropsOwner = this;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		/// <summary>-1 means the shader's queue (Geometry, 2000).</summary>
		public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; } set { m_RenderQueue = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		// copy-on-write, so a clone made by Instantiate doesn't share its values with the original
		void Set(string name, object value)
		{
			if (!ReferenceEquals(m_PropsOwner, this))
			{
				m_Props = new Dictionary<string, object>(m_Props);
				m_PropsOwner = this;
			}
			m_Props[name] = value;
		}
		T Get<T>(string name, T fallback) { return m_Props.TryGetValue(name, out var v) && v is T t ? t : fallback; }

		public bool HasProperty(string name) { return m_Props.ContainsKey(name) || m_Shader != null && m_Shader.Declares(name); }

		public void SetColor(string name, Color value) { Set(name, value); }
		public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f)); }
		public void SetFloat(string name, float value) { Set(name, value); }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetInt(string name, int value) { Set(name, (float)value); }
		public void SetTexture(string name, Texture value) { Set(name, value); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }

		// scale in xy and offset in zw of "<name>_ST", as the shaders read them
		Vector4 ST(string name) { return Get(name + "_ST", new Vector4(1f, 1f, 0f, 0f)); }
		public void SetTextureOffset(string name, Vector2 value) { Vector4 st = ST(name); Set(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }
		public Vector2 GetTextureOffset(string name) { Vector4 st = ST(name); return new Vector2(st.z, st.w); }
		public void SetTextureScale(string name, Vector2 value) { Vector4 st = ST(name); Set(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
		public Vector2 GetTextureScale(string name) { Vector4 st = ST(name); return new Vector2(st.x, st.y); }

		public bool SetPass(int pass) { return true; }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
	public enum CullMode { Off, Front, Back }
}
