/*
 * Runs a shop popup that lists purchasable packs in sections by currency type and drives their
 * purchase. On enable it resets every displayer and raises a blocker. It then fills the sections
 * from the shop manager's packs, cloning displayers when a section has more packs than slots. A
 * product click either scrolls to the credits section, when a credit-priced pack can't be
 * afforded, or starts a coroutine. That coroutine buys credits with money, or buys other goods
 * with credits, optionally through a confirmation popup. Purchase outcomes land in OnPurchaseDone,
 * which shows the opening screen or updates balances and lowers the blocker.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Shop component.
/// </summary>
public class CreditsShopPopup : MonoBehaviour
{
    /// <summary>
    /// Section roots; _Fill shows a root only when its section got at least one filled displayer,
    /// and hides it otherwise.
    /// </summary>
    [SerializeField] private GameObject m_contentContainerCredits = null;
    [SerializeField] private GameObject m_contentContainerLootboxes = null;
    [SerializeField] private GameObject m_contentContainerGold = null;
    [SerializeField] private GameObject m_contentContainerTokens = null;
    [SerializeField] private GameObject m_contentContainerStickers = null;

    /// <summary>
    /// Raised while filling and while a purchase request is pending; OnPurchaseDone and _OnFillDone
    /// lower it again.
    /// </summary>
    [SerializeField] private GameObject m_blocker = null;

    /// <summary>
    /// Fade animations are switched off by _Reset and OnDisable, and back on by _OnFillDone once
    /// filling ends.
    /// </summary>
    [SerializeField] private FadeInOnEnable[] m_showAnims = null;

    [SerializeField] private ShopAutoScrollList m_autoScroll = null;

    /// <summary>
    /// Optional: when unset, credit-priced packs are bought at once without a confirmation step.
    /// </summary>
    [SerializeField] private PopupPurchaseConfirmation m_puchaseConfirmationPopup = null;

    /// <summary>
    /// Displayer slots per section. The last entry of a list is the template for clones, and clones
    /// are appended, so a list grows to the largest pack count it has had to show.
    /// </summary>
    [SerializeField] private List<CreditsShopProductDisplayer> m_productDisplayersCredits = new List<CreditsShopProductDisplayer>();
    [SerializeField] private List<CreditsShopProductDisplayer> m_productDisplayersLootboxes = new List<CreditsShopProductDisplayer>();
    [SerializeField] private List<CreditsShopProductDisplayer> m_productDisplayersGold = new List<CreditsShopProductDisplayer>();
    [SerializeField] private List<CreditsShopProductDisplayer> m_productDisplayersTokens = new List<CreditsShopProductDisplayer>();
    [SerializeField] private List<CreditsShopProductDisplayer> m_productDisplayersStickers = new List<CreditsShopProductDisplayer>();

    //----------------------------------------------------------------

    // Life time ---------------------------------

    private void OnEnable()
    {
        // Order matters: _Reset hides every displayer and lowers the blocker, then the blocker is
        // raised just for the synchronous fill, which lowers it again in _OnFillDone.
        _Reset();

        m_blocker.SetActive(true);

        _Fill();
    }

    private void OnDisable()
    {
        m_blocker.SetActive(false);
        SetAnimEnabled(false);
    }

    // -------------------------------------------

    private void _Reset()
    {
        // Every slot, including clones added by earlier fills, is hidden and rebound here, so only
        // the displayers _Fill fills this time become visible.
        _ResetDisplayers(m_productDisplayersCredits);
        _ResetDisplayers(m_productDisplayersGold);
        _ResetDisplayers(m_productDisplayersStickers);
        _ResetDisplayers(m_productDisplayersTokens);
        _ResetDisplayers(m_productDisplayersLootboxes);

        m_blocker.SetActive(false);
        SetAnimEnabled(false);
    }

    private void _ResetDisplayers(List<CreditsShopProductDisplayer> collection)
    {
        int length = collection == null ? 0 : collection.Count;
        for (int i = 0; i < length; i++)
        {
            CreditsShopProductDisplayer displayer = collection[i];
            if (displayer == null)
                continue;

            displayer.Reset();
            // Clicks on any displayer are routed back to OnProductClick on this popup.
            displayer.ButtonCallback = OnProductClick;
            displayer.gameObject.SetActive(false);
        }
    }

    public void OnProductClick(CreditsShopProductDisplayer productDisplayer)
    {
        if (productDisplayer == null)
            return;

        // Not enough credits for the transaction ?
        if(productDisplayer.Type != VirtualGoodType.credits && !productDisplayer.IsAvailable)
        {
            // IsAvailable is false only for credit-priced packs the balance can't cover, so the
            // player is sent to the credits section instead of buying. Credits packs are paid with
            // money and skip this check.
            m_autoScroll.ScrollTo(VirtualGoodType.credits);
            return;
        }

        CreditsShopManager creditsShopManager = CreditsShopManager.Instance;
        if (creditsShopManager == null)
            return;

        // Credits packs are bought by store product id; every other type is bought by its short
        // code.
        if (productDisplayer.Type == VirtualGoodType.credits)
            StartCoroutine(_BuyCredits(creditsShopManager, productDisplayer.ProductId));
        else
            StartCoroutine(_BuyOtherCurrency(creditsShopManager, productDisplayer.ShortCode));
    }

    public void SetAnimEnabled(bool value)
    {
        // A null animation array counts as empty; null entries are skipped.
        int length = m_showAnims == null ? 0 : m_showAnims.Length;
        for (int i = 0; i < length; i++)
        {
            FadeInOnEnable animDisplayer = m_showAnims[i];
            if (animDisplayer != null)
                animDisplayer.IsEnabled = value;
        }
    }

    /// <summary>
    /// Raises the purchase event.
    /// </summary>
    /// <param name="purchasedPack">Purchased pack.</param>
    /// <param name="result">Result.</param>
    public void OnPurchaseDone(PurchasedPack purchasedPack, PurchaseProcessResult result, string errorMsg = null)
    {

        // Failures only log, with the result name and the message when one is given; the blocker
        // is still lowered at the end.
        if (result != PurchaseProcessResult.Success)
        {
            if (string.IsNullOrEmpty(errorMsg))
                Debug.LogErrorFormat("Purchase failure (PurchaseProcessResult.{0})", result.ToString());
            else
                Debug.LogErrorFormat("Purchase failure (PurchaseProcessResult.{0}) : {1}", result.ToString(), errorMsg);
        }
        else if (purchasedPack != null)
        {
            LootBoxOpenScreen lootboxOpenScreen = LootBoxOpenScreen.Instance;

            // Is it a credits pack or an other type (gold, tokens, magic)
            if (purchasedPack.Lootbox == null)
            {
                Pack pack;
                // The assignment inside the condition runs only when the screen exists, so a
                // missing screen or an unknown short code both fall back to a plain balance
                // update.
                if (lootboxOpenScreen == null || (pack = GetPack(purchasedPack.ShortCode)) == null)
                {
                    Debug.LogErrorFormat("Could not find pack with short code '{0}'", purchasedPack.ShortCode);

                    // Fallback, update currencies.
                    CurrenciesManager currenciesManager = CurrenciesManager.Instance;
                    if (currenciesManager != null)
                    {
                        // The fallback looks up the displayer showing this pack so currency can be
                        // animated from it.
                        CreditsShopProductDisplayer productDisplayer = _GetDisplayerByShortCode(purchasedPack.ShortCode);
                        // With a spawner, the balance update waits for the spawn: delay is
                        // max(TotalDelayS + 0.2, 0.5), e.g. 0.1 s gives 0.5 s and 1.0 s gives 1.2
                        // s, and the transition lasts the spawner's AnimTimeS.
                        if (productDisplayer != null && productDisplayer.CurrencySpawner != null)
                        {
                            // Spawning.
                            productDisplayer.CurrencySpawner.SpawnWithRatio(GetPackRatio(purchasedPack.ShortCode));

                            // Setting currencies.
                            currenciesManager.SetCurrencies(
                                purchasedPack.PlayerCurrenciesBalance, 
                                true, 
                                Mathf.Max(productDisplayer.CurrencySpawner.TotalDelayS + 0.2f, 0.5f), 
                                Transitions.Type.easeOut, 
                                productDisplayer.CurrencySpawner.AnimTimeS);
                        }
                        else
                        {
                            // Without a matching displayer or spawner, balances ease in after a
                            // fixed one-second delay with zero animation time.
                            currenciesManager.SetCurrencies(purchasedPack.PlayerCurrenciesBalance, true, 1f, Transitions.Type.easeOut, 0f);
                        }
                    }
                    else
                    {
                        Debug.LogError("Could not find currencies manager");
                    }
                }
                else
                {
                    // Credits packs were paid with money, so the screen gets price 0 for them;
                    // other packs use the manager price, which is NaN without a manager and
                    // becomes 0 below.
                    float price = pack.type == VirtualGoodType.credits ? 0f : GetPackPrice(purchasedPack.ShortCode);
                    // The cost records what was received: nbCredits for a credits pack, nb for any
                    // other type.
                    CurrenciesBalance cost = new CurrenciesBalance(pack.type, pack.type == VirtualGoodType.credits ? pack.nbCredits : pack.nb);

                    // Compute value.
                    int value = (int)Mathf.Max(5f, GetPackRatio(purchasedPack.ShortCode) * 100f);

                    // Tokens and stickers have a specific value (instead of the opened chest bar).
                    if (pack.type == VirtualGoodType.stickers || pack.type == VirtualGoodType.tokens)
                        value = pack.nb;

                    // The value is the pack ratio as a percent, floored at 5: ratio 0.42 gives 42
                    // and 0.02 gives 5. Stickers and tokens pass their amount instead. The int
                    // cast truncates the price, so 4.99 becomes 4.
                    lootboxOpenScreen.Show(cost, purchasedPack.PlayerCurrenciesBalance, (int)(float.IsNaN(price) ? 0 : price), "bidon_" + pack.type, value);
                }
            }
            else
            {
                // Loot box packs open on the screen with value -1; without the screen only the
                // balances are updated.
                if (lootboxOpenScreen != null)
                {
                    float price = GetPackPrice(purchasedPack.ShortCode);
                    lootboxOpenScreen.Show(purchasedPack.Lootbox, purchasedPack.PlayerCurrenciesBalance, (int)(float.IsNaN(price) ? 0 : price), "magic", -1);
                }
                else
                {
                    // Fallback, update currencies.
                    CurrenciesManager currenciesManager = CurrenciesManager.Instance;
                    if (currenciesManager != null)
                    {
                        currenciesManager.SetCurrencies(purchasedPack.PlayerCurrenciesBalance, true, 1f, Transitions.Type.easeOut, 0f);
                    }
                    else
                    {
                        Debug.LogError("Could not find currencies manager");
                    }
                }
            }
        }

        // Reached on success and on failure, so a finished purchase request releases the blocker.
        m_blocker.SetActive(false);
    }

    /// <summary>
    /// Public entry to the auto-scroll; does nothing when none is assigned.
    /// </summary>
    public void ScrollTo(VirtualGoodType currencyType)
    {
        if (m_autoScroll != null)
            m_autoScroll.ScrollTo(currencyType);
    }

    /// <summary>
    /// The three lookups share one pattern: an explicit manager wins, then the singleton. With
    /// neither they return 0.5, null or NaN respectively.
    /// </summary>
    public float GetPackRatio(string shortCode, CreditsShopManager creditsShopManager = null)
    {
        if (creditsShopManager == null)
            creditsShopManager = CreditsShopManager.Instance;

        if (creditsShopManager == null)
            return 0.5f;

        return creditsShopManager.GetPackRatio(shortCode);
    }

    public Pack GetPack(string shortCode, CreditsShopManager creditsShopManager = null)
    {
        if (creditsShopManager == null)
            creditsShopManager = CreditsShopManager.Instance;

        if (creditsShopManager == null)
            return null;

        return creditsShopManager.GetPackByShortCode(shortCode);
    }

    public float GetPackPrice(string shortCode, CreditsShopManager creditsShopManager = null)
    {
        if (creditsShopManager == null)
            creditsShopManager = CreditsShopManager.Instance;

        if (creditsShopManager == null)
            return float.NaN;

        return creditsShopManager.GetPackPrice(shortCode);
    }

    //----------------------------------------------------------------

    private IEnumerator _BuyCredits(CreditsShopManager creditsShopManager, string id)
    {
        // The blocker goes up before the frame wait, so input stays blocked while the request is
        // pending; each failure below lowers it again through OnPurchaseDone.
        m_blocker.SetActive(true);

        Debug.LogFormat("Requested buying pack with id {0}", id);

        // The request continues only after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();

        if (string.IsNullOrEmpty(id))
        {
            OnPurchaseDone(null, PurchaseProcessResult.Failure, "Passed product id is null or empty");
            yield break;
        }

        if (creditsShopManager == null)
        {
            OnPurchaseDone(null, PurchaseProcessResult.Failure, "Passed credits shop manager is null");
            yield break;
        }

        // OnPurchaseDone is handed to the manager as the completion callback.
        creditsShopManager.BuyProductWithMoney(id, OnPurchaseDone);
    }

    private IEnumerator _BuyOtherCurrency(CreditsShopManager creditsShopManager, string shortCode)
    {
        // Unlike _BuyCredits, this raises no blocker before the wait; it goes up only once a buy
        // is actually requested.
        Debug.LogFormat("Requested buying currency with code {0}", shortCode);

        yield return new WaitForEndOfFrame();
        
        if (creditsShopManager == null)
        {
            OnPurchaseDone(null, PurchaseProcessResult.Failure, "Could not find the credits shop manager");
            yield break;
        }

        // Showing conformation?
        if(m_puchaseConfirmationPopup == null)
        {
            // No popup: buy immediately with credits, blocking input until OnPurchaseDone runs.
            m_blocker.SetActive(true);
            creditsShopManager.BuyProductWithCredits(shortCode, OnPurchaseDone);
        }
        else
        {
            // We get the pack configuration to pass to the popup.
            Pack pack = creditsShopManager.GetPackByShortCode(shortCode);
            // The popup needs amount, price and type from the pack, so an unknown short code fails
            // here before anything is shown.
            if(pack == null)
            {
                OnPurchaseDone(null, PurchaseProcessResult.Failure, string.Format("Could not findd any pack with shortCode {0}", shortCode));
                yield break;
            }

            // _OnBuyOtherCurrencyConfirmed is passed as the popup's callback and receives the
            // short code; the blocker stays down until it runs.
            m_puchaseConfirmationPopup.Show(shortCode, _OnBuyOtherCurrencyConfirmed, pack.nb, pack.price, pack.type);
        }
    }

    /// <summary>
    /// Runs later from the popup, so it re-checks its input and fetches the manager singleton
    /// afresh rather than keeping the coroutine's reference.
    /// </summary>
    private void _OnBuyOtherCurrencyConfirmed(string shortCode)
    {
        m_blocker.SetActive(true);
        
        if(string.IsNullOrEmpty(shortCode))
        {
            OnPurchaseDone(null, PurchaseProcessResult.Failure, string.Format("Passed shortCode is null or empty"));
            return;
        }

        CreditsShopManager creditsShopManager = CreditsShopManager.Instance;
        if (creditsShopManager == null)
        {
            OnPurchaseDone(null, PurchaseProcessResult.Failure, "Could not find the credits shop manager");
            return;
        }

        creditsShopManager.BuyProductWithCredits(shortCode, OnPurchaseDone);
    }

    // -------------------------------------------

    private void _Fill()
    {
        // Without a manager nothing is filled, the displayers stay hidden from _Reset, the section
        // roots keep their current state, and filling ends at once.
        CreditsShopManager creditsShopManager = CreditsShopManager.Instance;
        if (creditsShopManager == null)
        {
            _OnFillDone();
            return;
        }

        // Iterators.
        int lastCreditDisplayerIndex = 0;
        // Each section has a slot cursor and a filled count. The cursor advances for every slot
        // taken, the count only for displayers actually filled; the count drives both naming and
        // section visibility.
        int lastStickersDisplayerIndex = 0;
        int lastTokensDisplayerIndex = 0;

        // Number of active displayers.
        int numCreditsDisplayers = 0;
        int numGoldDisplayers = 0;
        int numStickersDisplayers = 0;
        int numTokensDisplayers = 0;
        int numLootboxDisplayers = 0;

        // Packs are placed in array order, so a section's slots follow the manager's order.
        Pack[] packs = creditsShopManager.Packs;
        int length = packs == null ? 0 : packs.Length;
        for (int i = 0; i < length; i++)
        {
            Pack pack = packs[i];
            if (pack == null)
                continue;

            switch (pack.type)
            {
                case VirtualGoodType.credits:
                    _FillOne(pack, ref m_productDisplayersCredits, ref lastCreditDisplayerIndex, ref numCreditsDisplayers);
                    break;
                case VirtualGoodType.gold:
                    break;
                case VirtualGoodType.magic:
                    break;
                case VirtualGoodType.stickers:
                    _FillOne(pack, ref m_productDisplayersStickers, ref lastStickersDisplayerIndex, ref numStickersDisplayers);
                    break;
                case VirtualGoodType.tokens:
                    _FillOne(pack, ref m_productDisplayersTokens, ref lastTokensDisplayerIndex, ref numTokensDisplayers);
                    break;
            }
        }

        // Hiding empty containers.
        m_contentContainerCredits.SetActive(numCreditsDisplayers > 0);
        m_contentContainerGold.SetActive(numGoldDisplayers > 0);
        m_contentContainerLootboxes.SetActive(numLootboxDisplayers > 0);
        m_contentContainerStickers.SetActive(numStickersDisplayers > 0);
        m_contentContainerTokens.SetActive(numTokensDisplayers > 0);

        _OnFillDone();
    }

    /// <summary>
    /// Each list is passed by ref with its cursor and count, so one method serves every section;
    /// the list may grow here by one clone.
    /// </summary>
    private void _FillOne(Pack pack, ref List<CreditsShopProductDisplayer> productDisplayersList, ref int iterator, ref int numDisplayers)
    {
        // Local vars.
        CreditsShopProductDisplayer productDisplayer = null;
        GameObject instantiatedProductDisplayer = null;
        UnityEngine.Purchasing.ProductMetadata productMetadata = null;

        // If it's a credits pack, we need to check the mobile store to see if the price is available.
        if (pack.type == VirtualGoodType.credits)
        {
            // We first check if the productId is available.
            if(string.IsNullOrEmpty(pack.productId))
            {
                Debug.LogFormat("Could not add credits pack {0} with no productId for mobile stores", pack.shortCode);
                return;
            }

            // Set local price only if pack is found in mobile store.
            UnityEngine.Purchasing.Product product = Purchaser.StoreController.products.WithID(pack.productId);
            // A credits pack the store controller has no product or metadata for is skipped before
            // any slot is taken.
            productMetadata = product?.metadata;
            if (productMetadata == null)
                return;
        }

        // Safe Check the productDisplayerList is a valid ref.
        if (productDisplayersList.Count == 0)
            return;

        // First, we try to instantiate new display. We need extra game objects (actual iterator is beyond container's content size.)
        if (iterator >= productDisplayersList.Count)
        {
            // We instantiate from the last list of displayer.
            instantiatedProductDisplayer = Instantiate(productDisplayersList[productDisplayersList.Count - 1].gameObject);
            // The clone copies the last slot and joins its parent, placed last so it lays out
            // after the existing slots. E.g. with 3 credits slots and 5 credits packs, packs 4 and
            // 5 each add a clone and the list ends with 5 entries.
            instantiatedProductDisplayer.transform.SetParent(productDisplayersList[productDisplayersList.Count - 1].transform.parent, false);
            instantiatedProductDisplayer.transform.SetAsLastSibling();
            
            // The displayer may sit on a child of the clone; it is reset and bound here because
            // _ResetDisplayers only ran on the list as it was before.
            productDisplayer = instantiatedProductDisplayer.GetComponentInChildren<CreditsShopProductDisplayer>();
            productDisplayer.Reset();
            productDisplayer.ButtonCallback = OnProductClick;

            // We add it the list.
            productDisplayersList.Add(productDisplayer);
        }
        else
        {
            // We just get it from the iterator.
            productDisplayer = productDisplayersList[iterator];

            // Get game object.
            instantiatedProductDisplayer = productDisplayer.gameObject;
        }

        // Incrementing iterator for the next item.
        iterator++;
        
        // Safe check productDisplayer.
        if (productDisplayer == null || instantiatedProductDisplayer == null)
            return;
        
        // Filling.
        if(pack.type == VirtualGoodType.credits)
        {
            // If we have the productMetadata, we use local price.
            if(productMetadata != null)
                productDisplayer.SetCreditsPackData(pack.shortCode, pack.productId, pack.nbCredits, productMetadata.localizedPriceString);
            else
                productDisplayer.SetCreditsPackData(pack.shortCode, pack.productId, pack.nbCredits, pack.price);
        }
        else
        {
            // The price is truncated to whole credits, e.g. 49.9 becomes 49, and this value drives
            // the displayer's affordability check.
            productDisplayer.SetNonCreditsData(pack.shortCode, pack.type, pack.nb, (int)pack.price);
        }

        // Activating.
        instantiatedProductDisplayer.SetActive(true);

        // Updating name.
        instantiatedProductDisplayer.name = string.Format("ProductDisplayer_{0}_{1}", pack.type.ToString(), numDisplayers.ToString());
        
        // Incrementing number of displayers.
        numDisplayers++;
    }

    /// <summary>
    /// Ends every fill, including the early exit without a manager: lowers the blocker and lets the
    /// fade animations play.
    /// </summary>
    private void _OnFillDone()
    {
        // Enabling anims.
        m_blocker.SetActive(false);
        SetAnimEnabled(true);
    }

    // -------------------------------------------

    private CreditsShopProductDisplayer _GetDisplayerByShortCode(string shortCode)
    {
        // Searches credits, gold, stickers, then tokens, and returns the first match; a null or
        // empty code returns null without searching.
        if (string.IsNullOrEmpty(shortCode))
            return null;

        CreditsShopProductDisplayer res;
        if((res = _GetDisplayerByShortCode(shortCode, m_productDisplayersCredits)) != null) return res;
        if((res = _GetDisplayerByShortCode(shortCode, m_productDisplayersGold)) != null) return res;
        if((res = _GetDisplayerByShortCode(shortCode, m_productDisplayersStickers)) != null) return res;
        if((res = _GetDisplayerByShortCode(shortCode, m_productDisplayersTokens)) != null) return res;

        return null;
    }

    /// <summary>
    /// Null slots are skipped, and codes compare by ordinal string equality, so the first matching
    /// slot in list order wins.
    /// </summary>
    private CreditsShopProductDisplayer _GetDisplayerByShortCode(string shortCode, List<CreditsShopProductDisplayer> displayersList)
    {
        int length = displayersList.Count;
        for (int i = 0; i < length; i++)
        {
            CreditsShopProductDisplayer displayer = displayersList[i];
            if (displayer == null)
                continue;

            if (displayer.ShortCode != shortCode)
                continue;

            return displayer;
        }

        return null;
    }
}
