using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A button variant that takes hits only where the sprite's pixel alpha is above m_raycastMinAlpha.
/// </summary>
public class SpriteSwapButtonPixelPerfect : SpriteSwapButton, ICanvasRaycastFilter
{
	[SerializeField]
	private RectTransform m_rectTransform;
	[SerializeField]
	private float m_raycastMinAlpha = 0.1f;

	private RectTransform _RectTransform
	{
		get
		{
			if (m_rectTransform == null)
			{
				m_rectTransform = GetComponent<RectTransform>();
			}

			return m_rectTransform;
		}
	}

	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
		// Got help from http://forum.unity3d.com/threads/image-component-minimum-alpha-hit-test-value.269768/
		// Your local point
		Vector2 localPoint;

		// Rect transform of gameobject you are gonna check to whether you clicked on transparent part or not
		var rect = _RectTransform;

		// Getting local point of clicked by world point
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, eventCamera, out localPoint);

		// Normalizing point
		Vector2 normalized = localPoint - rect.rect.min;
		normalized.x /= rect.rect.width;
		normalized.y /= rect.rect.height;

		// We need to cache the Texture2D, because for some reason we just get the same texture back repeatedly, even
		// on different sprite swap buttons.
		var texture = Button.image.sprite.texture;
		var textureRect = Button.image.sprite.textureRect;

		// Returning if alpha sufficiently height in texture pixel
		return texture.GetPixel(
			(int)(textureRect.x + normalized.x * textureRect.width),
			(int)(textureRect.y + normalized.y * textureRect.height)).a > m_raycastMinAlpha;
	}
}
