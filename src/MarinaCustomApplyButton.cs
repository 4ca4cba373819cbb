/*
 * Sets up the apply button for a chosen color or logo decoration on one boat. It is disabled when
 * nothing is chosen, when the choice is already the boat's selected decoration, or when the
 * player's level is too low. It shows the sticker price for an affordable unowned item and hides
 * it for owned or free items. The return value tells whether the choice differs from the applied
 * one.
 */
using UnityEngine;
using Extensions;
using TMPro;

/// <summary>
/// Marina custom apply button.
/// </summary>
public class MarinaCustomApplyButton : SpriteSwapButton
{
    #region Public methods
    /// <summary>
    /// Returns false only for a null decoration or one already selected; a level-locked decoration
    /// returns true even though the button ends up disabled.
    /// </summary>
    public bool Set(int boatId, BoatsDecorationsManager.Decoration decoration, BoatsDecorationsManager.DecorationType type)
    {
        // whether there is no decoration
        if (decoration == null)
        {
            Reset();
            return false;
        }
        
        // get the current decoration
        BoatsDecorationsManager.Decoration current = null;
        BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
        if (decorationsManager != null)
        {
            if (type == BoatsDecorationsManager.DecorationType.Color)
                current = decorationsManager.GetSelectedColorDecoration(boatId);
            else if (type == BoatsDecorationsManager.DecorationType.Logo)
                current = decorationsManager.GetSelectedLogoDecoration(boatId);
        }

        // compare with the input decoration
        string currentid = current != null ? current._id : null;
        // Compared by _id; with no decorations manager, current stays null, so any decoration with
        // a non-null id counts as new.
        if (currentid == decoration._id)
        {
            Reset();
            return false;
        }

        // is owned
        if (decoration.stickerPrice <= 0 || (decorationsManager != null && decorationsManager.IsDecorationOwned(boatId, decoration._id)))
        {
            // Free or owned items apply without a price, as in the decoration row's Owned state.
            m_priceContainer.SetActive(false);
            IsEnabled = true;
            return true;
        }
        
        // get player xp level
        GameSparksManager gsManager = Singleton<GameSparksManager>.Instance;
        PlayerDetails playerDetails = gsManager != null ? gsManager.playerDetails : null;
        PlayerDetails.XPData xpData = playerDetails != null ? playerDetails.XP : null;
        
        // whether the level is too low
        if (xpData == null || xpData.level < decoration.xp)
        {
            // Level too low: the button is disabled, but true still reports a different choice.
            Reset();
            return true;
        }

        // stickers price
        m_labelPriceValue.text = StringUtils.FloatToString(decoration.stickerPrice);
        m_priceContainer.SetActive(true);
        IsEnabled = true;
        return true;
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset(bool shouldDisable = true)
    {
        // Reset(false) clears the price while keeping the current enabled state.
        m_labelPriceValue.text = null;
        m_priceContainer.SetActive(false);

        if (shouldDisable)
        {
            IsEnabled = false;
        }
    }
    #endregion

    #region Private members
    /// <summary>
    /// The label price value.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI m_labelPriceValue;

    /// <summary>
    /// The price container.
    /// </summary>
    [SerializeField]
    GameObject m_priceContainer;
    #endregion
}
