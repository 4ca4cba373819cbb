/*
 * Loads a sprite by path through the sprite manager and shows it, optionally resizing the image to
 * the texture's aspect ratio. SetupPath asks SpritesManager for the sprite and passes SetupSprite
 * as the callback. SetupSprite records the image's first size, assigns the sprite, scales that
 * first size by the aspect ratio, and then fits any child BoxCollider2D to the new rect.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class NetworkImage : ImageHelper
{
    [SerializeField] private AspectFitType fitAspectOnSetup;
    [SerializeField] private bool dontShowDefaultSprite;

    [SerializeField] protected bool hideInitialSpriteOnSetup;

    /// <summary>
    /// Zero means the size has not been recorded yet; the first recorded size is the base for every
    /// later resize, so repeated setups do not compound.
    /// </summary>
    private Vector2 originalImageSize = Vector2.zero;

    public enum AspectFitType { DoNothing, FitWidth, FitHeight, }

    public void SetupPath(string imagePath)
    {
        if (hideInitialSpriteOnSetup)
            Image.enabled = false;

        if (SpritesManager.Instance != null)
        {
            SpritesManager.Instance.GetSprite(imagePath, SetupSprite, true);
        }
    }

    public void SetupSprite(Sprite sprite)
    {
		// The sprite can arrive when the component or its Image has already been destroyed, and
		// Unity's null comparison catches both cases.
		if (this == null || Image == null || Image.IsDestroyed())
			return;

        if (originalImageSize == Vector2.zero)
        {
            originalImageSize = Image.rectTransform.sizeDelta;
        }
        // The image stays hidden only when dontShowDefaultSprite is set and the manager's default
        // sprite came back.
        Image.enabled = !dontShowDefaultSprite || sprite != SpritesManager.Instance.DefaultSprite;
        Image.sprite = sprite;
        if (fitAspectOnSetup != AspectFitType.DoNothing && Image.sprite && Image.sprite.texture)
        {
            var aspectRatio = (float)Image.sprite.texture.width / Image.sprite.texture.height;
            Vector2 sizeAspectRatio = Vector2.one;
            switch(fitAspectOnSetup)
            {
                // FitWidth keeps the height and scales the width: a 100x100 rect with a 200x100
                // texture becomes 200x100.
                case AspectFitType.FitWidth:
                    {
                        sizeAspectRatio.x = aspectRatio;
                        sizeAspectRatio.y = 1;
                        break;
                    }
                // FitHeight keeps the width: the same texture turns a 100x100 rect into 100x50.
                case AspectFitType.FitHeight:
                    {
                        sizeAspectRatio.x = 1;
                        sizeAspectRatio.y = 1 / aspectRatio;
                        break;
                    }
                default:
                    {
                        Debug.LogError("Unexpected fit type!");
                        break;
                    }
            }
            Image.rectTransform.sizeDelta = new Vector2(originalImageSize.x * sizeAspectRatio.x, originalImageSize.y * sizeAspectRatio.y);
        }

        var boxCollider2D = GetComponentInChildren<BoxCollider2D>();
        if (boxCollider2D != null)
        {
			// The collider is 4 units larger than the rect in each direction, and its offset
			// equals size * (0.5 - pivot), which centers it on the rect: a pivot of 0 gives an
			// offset of half the size, and a pivot of 0.5 gives none.
			boxCollider2D.size = new Vector2(Image.rectTransform.sizeDelta.x + 4, Image.rectTransform.sizeDelta.y + 4);
			boxCollider2D.offset = new Vector2(
                (Image.rectTransform.sizeDelta.x) * (1 - Image.rectTransform.pivot.x - 0.5f),
				(Image.rectTransform.sizeDelta.y) * (1 - Image.rectTransform.pivot.y - 0.5f));
		}
    }
}
