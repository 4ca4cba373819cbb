// Stand-in for UnityEngine.UI (UI package, not rebuilt): Graphic, MaskableGraphic, Image, RawImage and Text.
// Nothing is drawn: every visual setting is a plain value. Cross-fades set the CanvasRenderer tint at
// once (Graphic.color itself is left unchanged, as in Unity).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		/// <summary>
		/// Gives null when none is set, unlike Unity, which then returns the default UI material.
		/// </summary>
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
		}
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			var r = canvasRenderer;
			if (r == null || !useRGB && !useAlpha) return;
			Color c = r.GetColor();
			if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
			if (useAlpha) c.a = targetColor.a;
			r.SetColor(c);
		}
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[System.NonSerialized] Sprite m_OverrideSprite;
		[SerializeField] bool m_PreserveAspect;
		[Range(0, 1)] [SerializeField] float m_FillAmount = 1f;

		protected Image() { }

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		/// <summary>
		/// With no sprite this gives null, unlike Unity, which falls back to the material's main
		/// texture or a white texture.
		/// </summary>
		public Texture mainTexture { get { Sprite s = overrideSprite; return s != null ? s.texture : null; } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		protected RawImage() { }

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}

	public class Text : MaskableGraphic
	{
		[TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;

		protected Text() { }

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
	}
}
