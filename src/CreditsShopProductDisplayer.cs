/*
 * Shows one shop product, its amount and price, and reports clicks to whoever set ButtonCallback.
 * The Set methods fill it either as a credits pack priced in money or as a credit-priced good, and
 * only the latter stores a credit price. While enabled, it listens to balance updates to recolor
 * the price and to set IsAvailable when the balance falls short.
 */
using System;
using UnityEngine;

/// <summary>
/// Component that handles product display in the shop:
/// nb credits ; price in €
/// 
/// Listens for price update & updates display accordingly.
/// </summary>
public class CreditsShopProductDisplayer : MonoBehaviour
{
    // Params ------------------------------------

    public System.Action<CreditsShopProductDisplayer> ButtonCallback;

    // -------------------------------------------

    [SerializeField] private TMPro.TextMeshProUGUI m_labelAmount = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_labelPrice = null;

    [SerializeField] private SpriteSwapButton[] m_btns = null;
    [SerializeField] private AttractedObjectSpawner m_currencySpawner = null;

    [SerializeField] private Color m_colorRegular = Color.white;
    [SerializeField] private Color m_colorUnavailable = Color.white;

    // Datas.
    public string ProductId { get; private set; }
    public string ShortCode { get; private set; }

    // Properties.
    public AttractedObjectSpawner CurrencySpawner
    {
        get { return m_currencySpawner; }
    }

    // Members.
    private int m_priceCredits = -1;

    // Public accessors.
    public VirtualGoodType Type { get; private set; }
    /// <summary>
    /// IsAvailable stays true unless m_priceCredits is set, not the -1 that means no credit price,
    /// and the balance is below it.
    /// </summary>
    public bool IsAvailable { get; private set; }

    // -------------------------------------------

    private void OnEnable()
    {
        // Listen for currencies updates.
        CurrenciesManager.OnUpdate -= _OnCurrenciesUpdate;
        // Removing the handler first keeps a single subscription if OnEnable runs again.
        CurrenciesManager.OnUpdate += _OnCurrenciesUpdate;

        // Get button components.
        if (m_btns == null || m_btns.Length == 0)
            m_btns = GetComponentsInChildren<SpriteSwapButton>();
        // Buttons are gathered from children only when none are assigned; a button carrying a
        // LootboxHelpButton keeps its own click handling and is left unbound.
        int length = m_btns == null ? 0 : m_btns.Length;
        for (int i = 0; i < length; i++)
        {
            // Click bind.
            SpriteSwapButton btn = m_btns[i];
            if (btn != null && btn.GetComponent<LootboxHelpButton>() == null)
                btn.ClickListener = _OnClick;
        }
    }

    private void OnDisable()
    {
        // Stop listening for currencies updates.
        CurrenciesManager.OnUpdate -= _OnCurrenciesUpdate;

        int length = m_btns == null ? 0 : m_btns.Length;
        for (int i = 0; i < length; i++)
        {
            SpriteSwapButton btn = m_btns[i];
            if (btn != null)
                btn.ClickListener = null;
        }
    }

    // -------------------------------------------

    public void Reset()
    {
        // Returns to a neutral state: no codes, empty labels, available, and the regular price
        // color. Type is left unchanged.
        ProductId = null;
        ShortCode = null;

        m_labelAmount.text = string.Empty;
        m_labelPrice.text = string.Empty;

        IsAvailable = true;
        m_priceCredits = -1;

        m_labelPrice.color = m_colorRegular;
    }

    public void SetCreditsPackData(string shortCode, string productId, int amountCredits, string localizedPriceStr, string amountPrefix = "+")
    {
        Reset();

        ProductId = productId;
        ShortCode = shortCode;
        Type = VirtualGoodType.credits;

        // Texts.
        m_labelAmount.text = string.Format("{0}{1}", amountPrefix, StringUtils.FloatToString(amountCredits));
        m_labelPrice.text = localizedPriceStr;
        // Money-priced packs never block on balance, so the null update that follows just keeps
        // the regular color.
        m_priceCredits = -1;

        // Update display with actual balance.
        _OnCurrenciesUpdate(null);
    }

    public void SetCreditsPackData(string code, string productId, int amountCredits, float priceMoney, string currencySignStr = "€", bool isSignPrefix = false, string amountPrefix = "+")
    {
        Reset();

        ProductId = productId;
        ShortCode = code;
        Type = VirtualGoodType.credits;

        // Texts.
        m_labelAmount.text = string.Format("{0}{1}", amountPrefix, StringUtils.FloatToString(amountCredits));
        string priceStr = StringUtils.FloatToString(priceMoney, 2);
        // The sign goes before or after the number, e.g. sign "€" with isSignPrefix false shows
        // the number followed by €.
        m_labelPrice.text = isSignPrefix ? string.Format("{0}{1}", currencySignStr, priceStr) : string.Format("{0}{1}", priceStr, currencySignStr);
        m_priceCredits = -1;

        // Update display with actual balance.
        _OnCurrenciesUpdate(null);
    }

    public void SetNonCreditsData(string shortCode, VirtualGoodType type, int amount, int priceCredits, string amountPrefix = "+")
    {
        Reset();

        ProductId = null;
        ShortCode = shortCode;
        Type = type;

        // Texts.
        if (type == VirtualGoodType.magic)
            m_labelAmount.text = "?";
        else
            m_labelAmount.text = amount > 0 ? string.Format("{0}{1}", amountPrefix, StringUtils.FloatToString(amount)) : "?";
        // The assignment stores the credit price that _OnCurrenciesUpdate compares the balance
        // against.
        m_labelPrice.text = StringUtils.FloatToString(m_priceCredits = priceCredits);

        // Update display with actual balance.
        CurrenciesManager currenciesManager = CurrenciesManager.Instance;
        // Without a manager the price keeps the regular color set by Reset.
        if (currenciesManager != null)
            _OnCurrenciesUpdate(currenciesManager.PlayerBalance);
    }

    // --------------------------------------------------------

    private void _OnClick(SpriteSwapButton button)
    {
        if (ButtonCallback != null)
            ButtonCallback(this);
    }

    private void _OnCurrenciesUpdate(CurrenciesBalance balance)
    {
        // A null balance or no credit price makes the product available. E.g. price 50 with 40
        // credits gives IsAvailable false and the unavailable color, while 50 or more credits
        // gives available.
        if (balance == null || m_priceCredits < 0)
        {
            m_labelPrice.color = m_colorRegular;
            IsAvailable = true;
            return;
        }

        // Enough money.
        m_labelPrice.color = (IsAvailable = balance.NumCredits >= m_priceCredits) ?
            m_colorRegular : m_colorUnavailable;
    }
}
