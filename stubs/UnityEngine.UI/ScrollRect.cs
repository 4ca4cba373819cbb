// Stand-in for UnityEngine.UI (UI package, not rebuilt): ScrollRect. The normalized positions are computed
// from the content's and the viewport's rectangles, as in Unity; setting one moves the content. There is
// no dragging or inertia: velocity is a plain value. onValueChanged fires in LateUpdate when the content moved.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_Velocity;
		Vector2 m_PrevPosition;

		protected ScrollRect() { }

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		// content rectangle in the view's local space (min, size), and the view's own rectangle
		void GetBounds(out Vector2 contentMin, out Vector2 contentSize, out Vector2 viewMin, out Vector2 viewSize)
		{
			Rect view = viewRect.rect;
			viewMin = view.min; viewSize = view.size;
			contentMin = Vector2.zero; contentSize = Vector2.zero;
			if (m_Content == null) return;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			foreach (var c in corners)
			{
				Vector3 p = viewRect.InverseTransformPoint(c);
				min = Vector2.Min(min, p); max = Vector2.Max(max, p);
			}
			contentMin = min; contentSize = max - min;
		}

		float GetNormalizedPosition(int axis)
		{
			Vector2 cMin, cSize, vMin, vSize;
			GetBounds(out cMin, out cSize, out vMin, out vSize);
			if (cSize[axis] <= vSize[axis] || Mathf.Approximately(cSize[axis], vSize[axis]))
				return vMin[axis] > cMin[axis] ? 1f : 0f;
			return (vMin[axis] - cMin[axis]) / (cSize[axis] - vSize[axis]);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null) return;
			Vector2 cMin, cSize, vMin, vSize;
			GetBounds(out cMin, out cSize, out vMin, out vSize);
			float hiddenLength = cSize[axis] - vSize[axis];
			float contentMinPosition = vMin[axis] - value * hiddenLength;
			Vector3 local = m_Content.localPosition;
			float newPosition = local[axis] + contentMinPosition - cMin[axis];
			if (Mathf.Abs(local[axis] - newPosition) > 0.01f)
			{
				local[axis] = newPosition;
				m_Content.localPosition = local;
				m_Velocity[axis] = 0f;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Content != null) m_PrevPosition = m_Content.anchoredPosition;
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			// Only a change of the content's anchored position raises onValueChanged here. Unity's
			// ScrollRect also raises it when the view's or the content's bounds change, as on a
			// resize, and updates its scrollbars at the same time.
			if (m_Content.anchoredPosition != m_PrevPosition)
			{
				m_PrevPosition = m_Content.anchoredPosition;
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}
	}
}
