using System;
using System.Collections.Generic;
using VelneLix.CSharp;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Purchasing;



//! Data structure embedding the data regarding a just-purchased Pack.
[Serializable]
public class PurchasedPack
{
    public CurrenciesBalance PlayerCurrenciesBalance = null;  //!< The new balance of the gamer.
    public CurrenciesBalance Lootbox = null;                  //!< Lootbox granted if any (could be null).
    public Product MobileProduct = null;                      //!< Stores initial Product, filled for mobile purchases only.
    public string WebTransactionId = null;                    //!< Specific context id for the purchase, provided by Google/Apple, filled for web purchases only.
    public string ShortCode = null;                           //!< Places the Pack bought in the company pack list, filled for web purchases only.
    public string ProductId = null;                           //!< Stores the id given by Google/Apple, filled for web purchases only.
}


//! Utility class that manages the Credits Shop.
public class CreditsShopManager : Singleton<CreditsShopManager>
{
    private Pack[] m_packs = null;                                                                  //!< Currency packs.

    private Action<bool> m_setupCallback = null;                                                    //!< Delegate that manages purchase initialization feedback result.
    private Action<PurchasedPack, PurchaseProcessResult, string> m_buyProcessCallback = null;       //!< Delegate that manages purchase process feedback result.

    private string m_currReceipt = null;                                                            //!< Receipt of the purchase ongoing, used for verification.
    private string m_currSignature = null;                                                          //!< Signature of the purchase ongoing, used for verification.

    private bool m_isProcessing = false;                                                            //!< Tells whether a purchase is processing.

    //! Tells whether the shop is setup.
    public bool IsSetup
    {
        get { return m_packs != null; }
    }

    //! Gets/Sets the packs.
    public Pack[] Packs
    {
        get { return m_packs; }
        private set
        {
            if (value != null)
            {
                // The setter works on a sorted copy, so the caller's array is never reordered.
                List<Pack> packs = new List<Pack>(value);
                // Order: by type first, then credits packs by nbCredits and all other types by nb,
                // ascending. The subtraction can overflow only if amounts span more than int
                // range.
                packs.Sort(delegate (Pack pack1, Pack pack2)
                {
                    if (pack1.type < pack2.type)
                        return -1;
                    if (pack1.type > pack2.type)
                        return +1;
                    if (pack1.type == VirtualGoodType.credits)
                        return pack1.nbCredits - pack2.nbCredits;
                    return pack1.nb - pack2.nb;
                });
                value = packs.ToArray();
            }
            // Assigning null (as Clear does) reports setup failure to any pending setup callback
            // instead of leaving it waiting.
            m_packs = value;
            if (m_packs == null)
            {
                _OnSetupDone(false);
            }
            else
            {
                Purchaser purchaser = Purchaser.Instance;
                if (purchaser == null)
                {
                    _OnSetupDone(false);
                    return;
                }
                // IsSetup already reads true here, before the purchaser has confirmed setup
                // through _OnSetupDone.
                purchaser.Setup(PurchaseHelpers, _OnSetupDone);
            }
        }
    }

    /// <summary>Shortcut to a list of PurchaserInitHelper for packs only (does not include lootablc).</summary>
    public List<PurchaserInitHelper> PurchaseHelpers
    {
        get
        {
            if (m_packs == null)
                return null;
            int cnt = m_packs.Length;
            List<PurchaserInitHelper> helpers = new List<PurchaserInitHelper>();
            Pack pack;
            for (int i = 0; i < cnt; ++i)
            {
                pack = m_packs[i];
                // Only credits and promo packs are real-money store products; other types are
                // bought with credits and never registered with the purchaser.
                if (pack.type == VirtualGoodType.credits || pack.type == VirtualGoodType.promo)
                {
                    helpers.Add(new PurchaserInitHelper(pack.productId, ProductType.Consumable));
                }
            }
            return helpers;
        }
    }


    #region INTERACTIONS

    //! Clears packs.
    public void Clear()
    {
        Packs = null;
    }

    //! Sets in-apps data.
    public void SetInApps(Pack[] packs, Action<bool> callback)
    {
        m_setupCallback = callback;
        Packs = packs;
    }

    /*! If an ongoing purchase is running, an error will be shown and nothing will be done.
     *  This does nothing but log an error. */
    public void TryRestoration()
    {
        if (m_isProcessing)
        {
            Debug.LogError("A purchase is processing");
            return;
        }
        Debug.LogError("No restoration possible on this plateform");
    }

    //! Buys a product with money (only callable with valid shopcode item requiring money).
    /*! If an ongoing purchase is running, an error will be shown and nothing will be done. */
    public void BuyProductWithMoney(string id, Action<PurchasedPack, PurchaseProcessResult, string> buyProcessCallback, Pack customPack = null)
    {
        if (m_isProcessing)
        {
            Debug.LogError("A purchase is already processing");
            return;
        }
        // The previous callback and receipt are dropped here, which is only sound because
        // m_isProcessing blocks overlapping purchases.
        m_buyProcessCallback = buyProcessCallback;
        m_currReceipt = null;
        m_currSignature = null;
        PlayerManager player = PlayerManager.Instance;
        if (player == null)
        {
            OnDone(PurchaseProcessResult.Failure, null, "Couldn't find the player manager");
            return;
        }
        Purchaser purchaser = Purchaser.Instance;
        if (purchaser == null)
        {
            OnDone(PurchaseProcessResult.Failure, null, "Couldn't find the purchaser");
            return;
        }
        // Set only after every early exit, so a failed lookup never leaves the shop locked.
        m_isProcessing = true;
        purchaser.BuyProductByID(id, _OnMobileProductProcess);
    }

    //! Buys a product with credits (only callable with valid shopcode item requiring credits).
    /*! If an ongoing purchase is running, an error will be shown and nothing will be done. */
    public void BuyProductWithCredits(string shortCode, Action<PurchasedPack, PurchaseProcessResult, string> buyProcessCallback)
    {
        if (m_isProcessing)
        {
            Debug.LogError("A purchase is already processing");
            return;
        }
        m_buyProcessCallback = buyProcessCallback;
        m_currReceipt = null;
        m_currSignature = null;
        GameSparksManager gsm = GameSparksManager.Instance;
        if (gsm == null)
        {
            OnDone(PurchaseProcessResult.Failure, null, "Could not find the Gamesparks manager");
            return;
        }
        // The same handler serves success and both failure paths, so it must cope with a null or
        // invalid response. m_isProcessing is not set here, so a credits purchase does not block a
        // second one.
        gsm.BuyCurrency(_OnCurrencyPurchased, shortCode, _OnCurrencyPurchased, _OnCurrencyPurchased);
    }

    //! Action to do when a given purchase process is done.
    public void OnDone(PurchaseProcessResult result, PurchasedPack purchasedPack = null, string errorMsg = null)
    {
        // Cleared first so the buy callback may start a new purchase right away.
        m_isProcessing = false;
        // A stored receipt means the store transaction reached verification; the purchaser is told
        // it is verified whatever the result, so the transaction is not left pending.
        if (m_currReceipt != null)
        {
            Purchaser purchaser = Purchaser.Instance;
            if (purchaser != null)
                purchaser.OnReceiptVerified(m_currReceipt, m_currSignature);
            m_currReceipt = null;
            m_currSignature = null;
        }
        // A success without pack data is downgraded, so callers and analytics can rely on a
        // non-null pack whenever the result is Success.
        if (purchasedPack == null && result == PurchaseProcessResult.Success)
            result = PurchaseProcessResult.Failure;
        if (result == PurchaseProcessResult.Success)
        {
            _RegisterAnalyticsEvent(purchasedPack);
        }
        if (m_buyProcessCallback != null)
        {
            m_buyProcessCallback(purchasedPack, result, errorMsg);
            // The callback fires at most once per purchase.
            m_buyProcessCallback = null;
        }
    }

    //! Retrieves a pack by its product id.
    public Pack GetPackByProductId(string productId)
    {
        if (string.IsNullOrEmpty(productId))
            return null;
        int numPacks = m_packs != null ? m_packs.Length : 0;
        Pack pack;
        for (int i = 0; i < numPacks; ++i)
        {
            pack = m_packs[i];
            if (pack == null || pack.productId != productId)
                continue;
            return pack;
        }
        return null;
    }

    //! Retrieves a pack by its shortcode.
    public Pack GetPackByShortCode(string shortCode)
    {
        if (string.IsNullOrEmpty(shortCode))
            return null;
        int numPacks = m_packs != null ? m_packs.Length : 0;
        Pack pack;
        for (int i = 0; i < numPacks; ++i)
        {
            pack = m_packs[i];
            if (pack == null || pack.shortCode != shortCode)
                continue;
            return pack;
        }
        return null;
    }

    //! Retrieves the pack index in its category of a pack pointed to by its shortcode.
    public int GetPackIndex(string shortCode, out int numPacks, VirtualGoodType currencyType = VirtualGoodType.none)
    {
        numPacks = 0;
        if (string.IsNullOrEmpty(shortCode))
            return -1;
        Pack packToFind;
        if (currencyType == VirtualGoodType.none)
        {
            packToFind = GetPackByShortCode(shortCode);
            if (packToFind == null)
                return -1;
            currencyType = packToFind.type;
        }
        Pack pack;
        int bestIndex = -1;
        int numTotalPacks = m_packs != null ? m_packs.Length : 0;
        for (int i = 0; i < numTotalPacks; ++i)
        {
            pack = m_packs[i];
            if (pack == null || pack.type != currencyType)
                continue;
            ++numPacks;
            if (pack.shortCode == shortCode)
                bestIndex = numPacks - 1;
        }
        return bestIndex;
    }

    //! Retrieves the pack ratio, depending on its index in its category of a pack pointed to by its shortcode.
    public float GetPackRatio(string shortCode, VirtualGoodType currencyType = VirtualGoodType.none)
    {
        int biggestAmount = 0;
        int lowestAmount = int.MaxValue;
        int pivotCurrency = 0;

        if (string.IsNullOrEmpty(shortCode))
            return 0.5f;

        int amount;
        Pack packToFind;
        if (currencyType == VirtualGoodType.none)
        {
            packToFind = GetPackByShortCode(shortCode);
            if (packToFind == null)
                return -1f;
            currencyType = packToFind.type;
        }
        Pack pack;
        int numTotalPacks = m_packs != null ? m_packs.Length : 0;
        for (int i = 0; i < numTotalPacks; ++i)
        {
            pack = m_packs[i];
            if (pack == null || pack.type != currencyType)
                continue;
            amount = currencyType == VirtualGoodType.credits ? pack.nbCredits : pack.nb;
            if (amount > biggestAmount)
                biggestAmount = amount;
            if (amount < lowestAmount)
                lowestAmount = amount;
            if (pack.shortCode == shortCode)
                pivotCurrency = amount;
        }

        // Only true when no pack of that type was seen, since any match sets both bounds.
        if (lowestAmount > biggestAmount)
            return 0.5f;                        // There is a probem: the bundle is alone?
        // If the type is given but the shortCode is not among its packs, pivotCurrency stays 0 and
        // the ratio is 0.
        return (float)pivotCurrency / biggestAmount;
    }

    //! Retrieves the pack price.
    public float GetPackPrice(string shortCode)
    {
        Pack pack = GetPackByShortCode(shortCode);
        // NaN rather than 0, so a missing pack is not read as a free one.
        if (pack == null)
            return float.NaN;
        return pack.price;
    }

    #endregion


    #region INTERNAL

    //! Action to do when the setup is done.
    private void _OnSetupDone(bool success)
    {
        if (m_setupCallback != null)
        {
            m_setupCallback(success);
            m_setupCallback = null;
        }
    }

    //! Action to do when the buy attempt is done.
    private void _OnMobileProductProcess(PurchaseEventArgs args, PurchaseProcessResult result)
    {
        if (result == PurchaseProcessResult.Cancel)
        {
            OnDone(result, null, "Purchase canceled by user");
            return;
        }
        Product purchasedProduct = null;
        bool isArgsNull = args == null;
        // The chained checks stop at the first missing piece, which then names the error; the
        // assignment inside fills purchasedProduct for later checks.
        bool isPurchasedProductNull = isArgsNull || (purchasedProduct = args.purchasedProduct) == null;
        bool receiptIsNull = isPurchasedProductNull || !purchasedProduct.hasReceipt;
        bool definitionIsNull = receiptIsNull || purchasedProduct.definition == null;
        if (definitionIsNull)
        {
            string missingField = isArgsNull ? "arguments" : (isPurchasedProductNull ? "product" : (receiptIsNull ? "receipt" : "definition"));
            // The store's own failure result is kept when the store reported one; otherwise this
            // becomes a plain Failure.
            _OnMobileProductProcessError(string.Format(@"Transaction error : no proper {0} found", missingField), true, result == PurchaseProcessResult.StoreFailure, result);
            return;
        }

        GameSparksManager gsm = GameSparksManager.Instance;
        if (gsm == null)
        {
            _OnMobileProductProcessError("Gamesparks manager couldn't be found", true, false);
            return;
        }

        string productId = args.purchasedProduct.definition.id;
        Pack pack = GetPackByProductId(productId);
        if (pack == null)
        {
            _OnMobileProductProcessError(string.Format(@"Could not find pack with id {0}", productId), true, false);
            return;
        }

        // The receipt is parsed as the Android layout and sent to Android verification regardless
        // of store.
        ReceiptHelperAndroid jsonReceipt = JsonUtility.FromJson<ReceiptHelperAndroid>(args.purchasedProduct.receipt);
        ReceiptHelperAndroidPayload payloadData = jsonReceipt.PayloadObject;
        // Stored so OnDone can confirm the transaction to the purchaser after verification,
        // whatever its outcome.
        m_currReceipt = payloadData.json;
        m_currSignature = payloadData.signature;
        gsm.VerifyReceiptAndroid(_OnVerifPurchaseReceipt, payloadData.signature, payloadData.json, pack.shortCode, args.purchasedProduct);
    }

    //! Action to do when the buy attempt throws an error (error trace + callback).
    private void _OnMobileProductProcessError(string msg, bool shouldDisplayMsg = true, bool fromStore = true, PurchaseProcessResult processResult = PurchaseProcessResult.None)
    {
        // None means the caller left the result to be chosen from fromStore.
        if (processResult == PurchaseProcessResult.None)
            processResult = fromStore ? PurchaseProcessResult.StoreFailure : PurchaseProcessResult.Failure;
        OnDone(processResult, null, shouldDisplayMsg ? msg : null);
    }

    //! Action to do when the verification of purchase receipt is done.
    private void _OnVerifPurchaseReceipt(ResponseVerifyReceipt response)
    {
        if (response == null)
        {
            OnDone(PurchaseProcessResult.VerifFailure);
            return;
        }
        if (!response.IsValid || response.HasError)
        {
            OnDone(PurchaseProcessResult.VerifFailure, null, response.ErrorMessage);
            return;
        }
        OnDone(PurchaseProcessResult.Success, response.PurchasedPack);
    }

    //! Action to do when attempt to buy with credits is done.
    private void _OnCurrencyPurchased(ResponseBuyCurrency response)
    {
        // A missing error message is passed on as null when the response itself is null or merely
        // invalid.
        if (response == null || !response.IsValid || response.HasError)
        {
            OnDone(PurchaseProcessResult.Failure, null, response != null && response.HasError ? response.ErrorMessage : null);
            return;
        }
        OnDone(PurchaseProcessResult.Success, response.PurchasedPack);
    }

    //! Registers the purchase analytics events regarding a purchased pack (money or currencies).
    private bool _RegisterAnalyticsEvent(PurchasedPack purchasedPack)
    {
        if (purchasedPack == null)
        {
            Debug.LogError("Could not register purchase analytics event as the passed purchased pack is null");
            return false;
        }
        AnalyticsManager analyticsManager = AnalyticsManager.Instance;
        if (analyticsManager == null)
        {
            Debug.LogError("Could not register purchase analytics event as analytics manager could not be found");
            return false;
        }
        Pack pack = GetPackByShortCode(purchasedPack.ShortCode);
        if (pack == null)
        {
            Debug.LogErrorFormat("Could not register purchase analytics event as the pack '{0}' could not be found", purchasedPack.ShortCode);
            return false;
        }
        // Mobile purchases report the store product; web purchases of money packs need a
        // transaction id and product id; anything else was paid in credits.
        if (purchasedPack.MobileProduct != null)
        {
            analyticsManager.OnCreditsBought(purchasedPack.MobileProduct, purchasedPack.ShortCode);
        }
        else if (pack.type == VirtualGoodType.credits || pack.type == VirtualGoodType.promo)
        {
            if (string.IsNullOrEmpty(pack.productId))
            {
                Debug.LogError("Could not register purchase analytics event as a proper product id could not be found");
                return false;
            }
            if (string.IsNullOrEmpty(purchasedPack.WebTransactionId))
            {
                Debug.LogError("Could not register purchase analytics event as a proper transaction id could not be found");
                return false;
            }
            // The price is reported as euros.
            analyticsManager.OnCreditsBought(purchasedPack.WebTransactionId, pack.price, purchasedPack.ShortCode, "EUR");
        }
        else
        {
            // The event id combines shortcode and current Unix seconds, so two identical purchases
            // in the same second share an id. The price is truncated to int.
            analyticsManager.OnOtherCurrencyBought($"{purchasedPack.ShortCode}_{TimeUtils.UnixTimeStampNowInSecs}", pack.type, pack.nb, (int)pack.price, VirtualGoodType.credits);
        }
        return true;
    }

    #endregion
}
