/*
 * Confirmation popup for buying a boat decoration with stickers. Show first resets every preview
 * element. It then displays either one or two color swatches or a logo loaded by URL, and finally
 * sets up the sticker price and callback. The logo image is applied later by _OnLogoLoaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarinaPopupPurchaseDecorationConfirmation : PopupPurchaseConfirmation
{
	[SerializeField] private GameObject m_colorContainer;
	[SerializeField] private GameObject m_iconContainer;

	[SerializeField] private GameObject m_colorDoubleContainer;
	[SerializeField] private GameObject m_colorSingleContainer;
	[SerializeField] private Image m_colorImagePlain;
	[SerializeField] private Image m_colorImageTop;
	[SerializeField] private Image m_colorImageBot;

	[SerializeField] private Image m_iconImage;

	////////////////////////////////////////////////////////////////////////////////
	public void Show(System.Action callback, BoatsDecorationsManager.Decoration decoration)
	{
		_Reset();

		if (decoration.IsColor)
		{
			m_colorContainer.SetActive(true);

			var color1 = decoration.Color1;
			var color2 = decoration.Color2;

			// Without a first color, the method returns before setup and Visible. The popup then
			// stays hidden with only the color container active.
			if (!color1.HasValue)
				return;

			// Two equal colors fall back to the single swatch.
			if (color2.HasValue && color1.Value != color2.Value)
			{
				// Double color
				m_colorDoubleContainer.SetActive(true);
				m_colorImageTop.color = color1.Value;
				m_colorImageBot.color = color2.Value;
			}
			else
			{
				// Single color
				m_colorSingleContainer.SetActive(true);
				m_colorImagePlain.color = color1.Value;
			}
		}
		else
		{
			// Logo
			string logoURL = decoration.LogoURL;
			// A missing URL or loader likewise returns early without showing the popup.
			if (string.IsNullOrEmpty(logoURL))
				return;

			var decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
			var logosLoader = (decorationsManager != null) ? decorationsManager.LogosLoader : null;
			if (logosLoader == null)
				return;

			// The popup is shown right away, and the logo appears when this callback arrives.
			logosLoader.Load(logoURL, _OnLogoLoaded);
		}

		_Setup(
			0,
			decoration.stickerPrice,
			VirtualGoodType.none,
			VirtualGoodType.stickers
		);
		m_callbackEmpty = callback;

		Visible = true;
	}

	////////////////////////////////////////////////////////////////////////////////
	protected override void _Reset()
	{
		base._Reset();

		m_iconContainer.SetActive(false);
		m_colorContainer.SetActive(false);

		m_colorSingleContainer.SetActive(false);
		m_colorDoubleContainer.SetActive(false);

		m_iconImage.sprite = null;
		// Tints go back to white so a previous decoration's colors don't carry over.
		m_iconImage.color = Color.white;
		m_colorImageTop.color = Color.white;
		m_colorImageBot.color = Color.white;
		m_colorImagePlain.color = Color.white;
	}

	////////////////////////////////////////////////////////////////////////////////
	private void _OnLogoLoaded(Texture2D texture)
	{
		// Ignores a late load after the popup has been closed, and a failed one.
		if (!isActiveAndEnabled || texture == null)
			return;

		// The sprite covers the whole texture with a centered pivot.
		m_iconImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		m_iconContainer.SetActive(true);
	}
}
