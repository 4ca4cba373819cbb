/*
 * Shows one boat decoration (a color or a logo) as a toggle row in a customization list, with a
 * price, required-level or free badge and an icon. Set stores the click callback, then _SetData
 * works out the AvailableState from ownership, player level and sticker count, and _SetImage fills
 * the icon. Colors are drawn at once, while logos are fetched through the decorations manager's
 * logo loader and finished in _OnLogoLoaded. m_shouldEnable carries the enable decision from
 * _SetData to whichever image path finishes, and the toggle stays disabled until then. Clicks
 * reach the callback with CurrentDecoration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Extensions;
using TMPro;
using Newtonsoft.Json;

/// <summary>
/// Marina boat decoration panel row button.
/// </summary>
[RequireComponent(typeof(ToggleButton))]
public class MarinaBoatDecorationPanelRowButton : MonoBehaviour
{
    /// <summary>
    /// None is set at the start of every _SetData call and stays when the decoration is null or a
    /// manager or boat setup lookup fails; Owned covers free and bought items, Locked means the
    /// player's level is below the requirement, and Unlocked means the item can be bought.
    /// </summary>
    public enum State { None = 0, Unlocked, Locked, Owned }

    #region Public fields
    /// <summary>
    /// The current decoration.
    /// </summary>
    public BoatsDecorationsManager.Decoration CurrentDecoration { get; private set; }

    /// <summary>
    /// Gets the button component.
    /// </summary>
    /// <value>The button.</value>
    public ToggleButton Toggle
    {
        // The component is fetched once and the click listener is added only on that first access;
        // RequireComponent keeps a ToggleButton on the object, so later accesses reuse the cached
        // button.
        get 
        {
            if (m_button == null)
            {
                m_button = GetComponent<ToggleButton>();
                m_button.AddClickListener(_OnClick);
            }

            return m_button;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:MarinaBoatDecorationPanelRowButton"/> is loaded.
    /// </summary>
    /// <value><c>true</c> if is loaded; otherwise, <c>false</c>.</value>
    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Recomputed by every _SetData call; Refresh reads it again from CurrentDecoration.
    /// </summary>
    public State AvailableState { get; private set; }
    #endregion

    #region Private Members
    ToggleButton m_button;
    /// <summary>
    /// The icon plain container.
    /// </summary>
    [SerializeField]
    GameObject m_iconPlainContainer;

    /// <summary>
    /// The icon divided top and bot container.
    /// </summary>
    [SerializeField]
    GameObject m_iconDividedContainer;

    /// <summary>
    /// The loading container.
    /// </summary>
    [SerializeField]
    GameObject m_loadingContainer;

    /// <summary>
    /// The price stickers container.
    /// </summary>
    [SerializeField]
    GameObject m_priceStickersContainer;

    /// <summary>
    /// The level to unlock container.
    /// </summary>
    [SerializeField]
    GameObject m_XPContainer;

    /// <summary>
    /// The custom free container.
    /// </summary>
    [SerializeField]
    GameObject m_freeContainer;

    /// <summary>
    /// The label price stickers value.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI m_labelPriceStickersValue;

    /// <summary>
    /// The label XP value.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI m_labelXPValue;

    /// <summary>
    /// The image for color types and for logos without asset bundle.
    /// </summary>
    [SerializeField]
    RawImage m_imagePlain;

    /// <summary>
    /// The image top for divided colors.
    /// </summary>
    [SerializeField]
    Image m_imageDividedTop;

    /// <summary>
    /// The image bottom for divided colors.
    /// </summary>
    [SerializeField]
    Image m_imageDividedBot;

    /// <summary>
    /// Used for price and level labels when the player meets the requirement.
    /// </summary>
    [SerializeField]
    Color m_colorTextRegular;

    /// <summary>
    /// Applied to the level label when the player's level is too low, and to the price label when
    /// stickers don't cover the price.
    /// </summary>
    [SerializeField]
    Color m_colorTextWarning;

    /// <summary>
    /// URL of the logo texture currently shown in m_imagePlain; when _SetImage gets the same URL
    /// again it reuses that texture instead of reloading it.
    /// </summary>
    string m_loadedIconImageUrl;
    /// <summary>
    /// URL of the logo being fetched; a loader callback whose URL no longer matches this value is
    /// ignored, so a late result for an earlier decoration can't replace the icon of a newer one.
    /// </summary>
    string m_loadingIconImageUrl;
    RectTransform m_rectTransform;
    #endregion

    #region Private fields
    BoatsDecorationsManager.DecorationType m_type;
    Action<BoatsDecorationsManager.Decoration> m_callback;
    /// <summary>
    /// Enable decision made by _SetData; the image paths copy it into Toggle.IsEnabled only once
    /// the icon is ready, and some paths overwrite it.
    /// </summary>
    bool m_shouldEnable;
    #endregion

    #region Public methods
    /// <summary>
    /// The toggle is disabled and IsLoaded cleared before any data is set, so the row can't be
    /// clicked during an asynchronous logo load; _SetImage or _OnLogoLoaded re-enables it.
    /// </summary>
    public void Set(BoatsDecorationsManager.Decoration decoration, Action<BoatsDecorationsManager.Decoration> callback, BoatsDecorationsManager.DecorationType decorationType)
    {
        IsLoaded = false;
        m_callback = callback;

        Toggle.IsAutoToggle = false;
        Toggle.IsEnabled = false;

        _SetData(decoration, decorationType);
        _SetImage(decoration);
    }

    /// <summary>
    /// Refresh this row, optionally reloading the image.
    /// </summary>
    public void Refresh(bool shouldRefreshImage = false)
    {
        // Same reset as Set, but reuses the stored decoration, type and callback.
        IsLoaded = false;
        Toggle.IsAutoToggle = false;
        Toggle.IsEnabled = false;

        _SetData(CurrentDecoration, m_type);

        if (shouldRefreshImage)
        {
            _SetImage(CurrentDecoration);
        }
        else
        {
            // Without an image reload the icon is already correct, so the row is re-enabled right
            // away with the fresh m_shouldEnable.
            Toggle.IsEnabled = m_shouldEnable;
            IsLoaded = true;
        }
    }

    public RectTransform RectTransform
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
    #endregion

    #region Private methods
    /// <summary>
    /// All badges, label colors and the enable flag are cleared first, so every early return leaves
    /// the row hidden and disabled in state None. A null decoration keeps the previous
    /// CurrentDecoration, since it is replaced only after the null check.
    /// </summary>
    void _SetData(BoatsDecorationsManager.Decoration decoration, BoatsDecorationsManager.DecorationType decorationType)
    {
        AvailableState = State.None;
        m_priceStickersContainer.SetActive(false);
        m_XPContainer.SetActive(false);
        m_freeContainer.SetActive(false);

        m_labelPriceStickersValue.color = m_colorTextRegular;
        m_labelXPValue.color = m_colorTextRegular;
        m_shouldEnable = false;
        m_type = decorationType;

        if (decoration == null) return;
        CurrentDecoration = decoration;

        // Labels are filled before the manager checks, so they hold the new values even when a
        // lookup fails below.
        m_labelPriceStickersValue.text = StringUtils.FloatToString(decoration.stickerPrice);
        m_labelXPValue.text = StringUtils.FloatToString(decoration.xp);

        MarinaManager marina = Singleton<MarinaManager>.Instance;
        if (marina == null)
        {
            Debug.LogError("[MarinaBoatDecorationPanelRowButton][_SetData] Could not find the marina manager".ColorTo("cc0000"), this);
            return;
        }

        // The boat being customized comes from the marina manager; ownership is checked per boat
        // id.
        MarinaBoatListManager.Data? data = marina.GetCurrentBoatData();
        BoatSetupData setupData = data != null ? data.Value.BoatSetup : null;
        if (setupData == null)
        {
            Debug.LogError("[MarinaBoatDecorationPanelRowButton][_SetData] Could not find the current boat setup".ColorTo("cc0000"), this);
            return;
        }

        BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
        if (decorationsManager == null)
        {
            Debug.LogError("[MarinaBoatDecorationPanelRowButton][_SetData] Could not find the boats decorations manager".ColorTo("cc0000"), this);
            return;
        }

        // A price of zero or less counts as owned without asking the manager, e.g. stickerPrice 0
        // makes the row Owned on any boat.
        bool isOwned = decoration.stickerPrice <= 0 || decorationsManager.IsDecorationOwned(setupData.BoatId, decoration._id);

        if (isOwned)
        {
            AvailableState = State.Owned;
            m_priceStickersContainer.SetActive(false);
            m_XPContainer.SetActive(false);
            m_freeContainer.SetActive(true);
            m_shouldEnable = true;
        }
        else
        {
            GameSparksManager gsManager = Singleton<GameSparksManager>.Instance;
            PlayerDetails playerDetails = gsManager != null ? gsManager.playerDetails : null;
            PlayerDetails.XPData xpData = playerDetails != null ? playerDetails.XP : null;
            
            // whether the level is too low
            if (xpData == null || xpData.level < decoration.xp)
            {
                // The decoration's xp value is compared with the player's level, so missing player
                // data also locks it; e.g. level 4 against xp 5 gives Locked and shows the level
                // badge in the warning color.
                m_labelXPValue.color = m_colorTextWarning;
                AvailableState = State.Locked;
                m_priceStickersContainer.SetActive(false);
                m_XPContainer.SetActive(true);
                m_freeContainer.SetActive(false);
                // Locked rows are still enabled, so the item can be selected while locked.
                m_shouldEnable = true;
            }
            else 
            {
                // whether the price is too high
                CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
                // Too few stickers only turns the price red; the state stays Unlocked. Without a
                // currencies manager no warning is shown.
                if (currenciesManager != null && currenciesManager.NumStickers < decoration.stickerPrice)
                    m_labelPriceStickersValue.color = m_colorTextWarning;

                AvailableState = State.Unlocked;
                m_priceStickersContainer.SetActive(true);
                m_XPContainer.SetActive(false);
                m_freeContainer.SetActive(false);
                m_shouldEnable = true;
            }
        }
    }

    /// <summary>
    /// Chooses among three paths: a color drawn directly, a logo loaded by URL, or neither, which
    /// leaves the row loaded but disabled.
    /// </summary>
    void _SetImage(BoatsDecorationsManager.Decoration decoration)
    {
        if (decoration == null)
        {
            if (m_loadingContainer != null)
                m_loadingContainer.SetActive(false);

            return;
        }

        // Both kinds also require the row's type to match, so a color decoration shown in a logo
        // row falls through to the final branch.
        bool isColor = decoration.IsColor && m_type == BoatsDecorationsManager.DecorationType.Color;
        string logoURL = decoration.LogoURLSD;
        bool isLogo = !string.IsNullOrEmpty(logoURL) && m_type == BoatsDecorationsManager.DecorationType.Logo;
        bool doUseDividedImages = false;

        if (m_iconDividedContainer != null)
        {
            // Two halves are drawn only when a second color exists and differs from the first;
            // equal colors fall back to the plain image.
            doUseDividedImages = isColor && decoration.Color2.HasValue && decoration.Color2.Value != decoration.Color1.Value;
            m_iconDividedContainer.SetActive(doUseDividedImages);
        }

        // load the color or the logo texture into the icon images
        if (isColor)
        {
            // hide loading spinner
            if (m_loadingContainer != null)
                m_loadingContainer.SetActive(false);
            
            // divided or plain
            if (doUseDividedImages)
            {
                // divided
                m_iconPlainContainer.SetActive(false);

                if (m_imageDividedTop != null)
                    m_imageDividedTop.color = decoration.Color1.Value;

                if (m_imageDividedBot != null)
                    m_imageDividedBot.color = decoration.Color2.Value;

                // The plain image is reset to white so a tint from an earlier plain color does not
                // linger.
                m_imagePlain.color = Color.white;
            }
            else
            {
                // plain
                m_iconPlainContainer.SetActive(true);

                if (m_imageDividedTop != null)
                    m_imageDividedTop.color = Color.white;

                if (m_imageDividedBot != null)
                    m_imageDividedBot.color = Color.white;
                
                // The texture is cleared so a logo loaded earlier into this row isn't tinted by
                // the color.
                m_imagePlain.texture = null;
                m_imagePlain.color = decoration.Color1.Value;
            }

            // finish
            Toggle.IsEnabled = m_shouldEnable = IsLoaded = true;
            // Colors finish synchronously and always enable the row; both URLs are cleared so a
            // later logo on this row is fetched again rather than taken as already shown.
            m_loadedIconImageUrl = m_loadingIconImageUrl = null;
        }
        else if (isLogo)
        {
            // reset color
            m_imagePlain.color = Color.white;

            // get the boats logo loader
            BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
            BoatsLogoLoader logosLoader = decorationsManager != null ? decorationsManager.LogosLoader : null;
            
            if (logosLoader == null)
            {
                // Without a loader the logo can't be shown, so the row is marked loaded but stays
                // disabled.
                Toggle.IsEnabled = m_shouldEnable = false;
                IsLoaded = true;
                m_loadedIconImageUrl = null;
                m_iconPlainContainer.SetActive(false);

                if (m_loadingContainer != null)
                    m_loadingContainer.SetActive(false);
            }
            else
            {
                // Set before the URL check so both the cached and the loading path enable the row
                // when done.
                m_shouldEnable = true;

                // show loading spinner
                if (m_loadedIconImageUrl != logoURL)
                {
                    // hide the current image
                    m_iconPlainContainer.SetActive(false);

                    // show loading spinner
                    if (m_loadingContainer != null)
                        m_loadingContainer.SetActive(true);
                    
                    // load texture
                    if (!isActiveAndEnabled) return;

                    // Reached only when the component is active and enabled; otherwise the method
                    // has returned with the spinner shown, IsLoaded false and the toggle disabled
                    // until a later Set or Refresh(true).
                    m_loadedIconImageUrl = null;
                    m_loadingIconImageUrl = logoURL;
                    // The lambda captures this call's logoURL and compares it with the pending URL
                    // at completion, dropping results for a logo that was since replaced.
                    logosLoader.Load(logoURL, texture => { if (m_loadingIconImageUrl == logoURL) _OnLogoLoaded(texture); });
                }
                // just show the image
                else
                {
                    // hide loading spinner
                    if (m_loadingContainer != null)
                        m_loadingContainer.SetActive(false);
                        
                    // Same URL as the shown logo, so the existing texture is reused and the row
                    // finishes at once.
                    m_iconPlainContainer.SetActive(true);
                    Toggle.IsEnabled = m_shouldEnable = IsLoaded = true;
                }
            }
        }
        else
        {
            // Neither a matching color nor a logo URL: nothing can be drawn, so the row is loaded
            // but disabled.
            Toggle.IsEnabled = m_shouldEnable = false;
            IsLoaded = true;
            m_loadedIconImageUrl = m_loadingIconImageUrl = null;
            m_iconPlainContainer.SetActive(false);

            // reset loading spinner
            if (m_loadingContainer != null)
                m_loadingContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Completes a logo load. `this == null` uses Unity's overloaded equality, which reports true
    /// once the component has been destroyed, so the callback does nothing for a removed row.
    /// </summary>
    void _OnLogoLoaded(Texture2D texture)
    {
        // whether the decoration was destroyed
        if (this == null) return;

        // enable toggle
        Toggle.IsEnabled = m_shouldEnable;

        // set current to loaded
        IsLoaded = true;
        // The URL is recorded as loaded even when the texture is null, so a later _SetImage with
        // the same URL takes the no-reload branch.
        m_loadedIconImageUrl = m_loadingIconImageUrl;
        m_loadingIconImageUrl = null;

        // hide loading spinner
        if (m_loadingContainer != null)
            m_loadingContainer.SetActive(false);

        // whether there is no image
        if (texture == null) return;

        // set image
        m_imagePlain.texture = texture;
        // The icon is shown only after a texture has been assigned.
        m_iconPlainContainer.SetActive(true);
    }

    /// <summary>
    /// Raises the click event.
    /// </summary>
    void _OnClick()
    {
        // A row that was never given a decoration ignores clicks.
        if (m_callback != null && CurrentDecoration != null)
            m_callback(CurrentDecoration);
    }
    #endregion
}
