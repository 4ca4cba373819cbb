using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//================================
//Checking alpha value to receive rayCast
public class ButtonScaleOnMousePixelPerfect : ButtonScaleOnMouse, ICanvasRaycastFilter
{
    /// <summary>
    /// Image whose sprite texture is sampled; falls back to the Image on the target rect.
    /// </summary>
    [SerializeField] private Image m_image;
    /// <summary>
    /// Pixels with alpha at or below this are treated as empty and let the touch pass through.
    /// </summary>
    [SerializeField] private float m_minAlpha = 0.1f;

    private Image _Image { get { return (m_image == null) ? (m_image = m_targetRectTransform.GetComponent<Image>()) : m_image; } }
    /// <summary>
    /// Maps the screen point to a 0..1 spot in the rect, then to a texel of the sprite's
    /// region in its texture.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        Vector2 localPoint;
        var rectTransform = this.m_targetRectTransform;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out localPoint);

        // Example: rect min (-50,-50), size 100x100, local point (0,25) gives (0.5, 0.75).
        Vector2 normalizedPoint = localPoint - rectTransform.rect.min;
        normalizedPoint.x = normalizedPoint.x / rectTransform.rect.width;
        normalizedPoint.y = normalizedPoint.y / rectTransform.rect.height;

        var texture = _Image.sprite.texture;
        var texRect = _Image.sprite.textureRect;
        // Reading pixels requires the sprite texture to be readable.
        return texture.GetPixel((int)(texRect.x + normalizedPoint.x * texRect.width), (int)(texRect.y + normalizedPoint.y * texRect.height)).a > m_minAlpha;
    }
}
