// Stand-in for UnityEngine.UI (UI package, not rebuilt): layout components and CanvasScaler. Layout is not
// computed (its settings are plain values, rebuilds do nothing); CanvasScaler sets its Canvas's scaleFactor
// from the screen size as Unity does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
	}

	public class HorizontalLayoutGroup : LayoutGroup
	{
		protected HorizontalLayoutGroup() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;

		protected LayoutElement() { }

		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		protected ContentSizeFitter() { }
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing here. Unity's LayoutRebuilder lays out the given root and its children at
		/// once, so sizes and positions read right after this call are not updated by it.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		[SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] protected float m_ScaleFactor = 1f;
		[SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
		[SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[Range(0f, 1f)] [SerializeField] protected float m_MatchWidthOrHeight;

		protected CanvasScaler() { }

		public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

		protected override void OnEnable() { base.OnEnable(); Handle(); }
		protected virtual void Update() { Handle(); }

		/// <summary>
		/// This stub scales any Canvas it sits on, where Unity's CanvasScaler acts only on a root
		/// canvas. With ConstantPhysicalSize it divides Screen.dpi by 72 with no fallback DPI, so a
		/// dpi of 0 gives a scale of 0. There is no OnDisable, so the last scale stays on the
		/// canvas when the component is disabled, where Unity resets it to 1.
		/// </summary>
		protected virtual void Handle()
		{
			var canvas = GetComponent<Canvas>();
			if (canvas == null) return;
			float scale = m_ScaleFactor;
			if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
			{
				float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
				switch (m_ScreenMatchMode)
				{
					case ScreenMatchMode.Expand: scale = Mathf.Min(w, h); break;
					case ScreenMatchMode.Shrink: scale = Mathf.Max(w, h); break;
					default: scale = Mathf.Pow(2f, Mathf.Lerp((float)System.Math.Log(w, 2), (float)System.Math.Log(h, 2), m_MatchWidthOrHeight)); break;
				}
			}
			else if (m_UiScaleMode == ScaleMode.ConstantPhysicalSize)
				scale = Screen.dpi / 72f;
			canvas.scaleFactor = scale;
		}
	}
}
