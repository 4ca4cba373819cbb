/*
 * Shows a promotional pack offer taken from the player's details, fills its texts from the store
 * product and translations, and handles buying it. Show resets the popup to its shown pose and
 * hides itself when there is no pack or no matching store product. FancyHide plays a short fade,
 * slide and shrink before the real Hide. OnBuyPack hands the pack to the shop manager, and
 * OnPurchaseDone comes back with the result to record the purchase and show the gained currencies.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class PromoPopupDialog : SimplePopupDialog<PromoPopupDialog>
{
	/// <summary>
	/// Guards FancyHide so a second call during the animation does not restart it.
	/// </summary>
	private bool isHiding = false;
	/// <summary>
	/// Pack of the current showing; Show sets it and OnBuyPack and OnPurchaseDone read it.
	/// </summary>
	private PlayerDetails.PromoPack pack = null;
	[SerializeField] private Transitions.Type m_hideTransitionType = Transitions.Type.easeOut;
	[SerializeField] private TextMeshProUGUI tokenNb;
	[SerializeField] private TextMeshProUGUI stickerNb;
	[SerializeField] private TextMeshProUGUI price;
	[SerializeField] private TextMeshProUGUI promoLabel;
	[SerializeField] private TextMeshProUGUI packTitle;
	[SerializeField] private CanvasGroup popupCanvasGroup;
	[SerializeField] private RectTransform popupRect;
	[SerializeField] private RectTransform popupRectWhenShow;
	[SerializeField] private RectTransform popupRectWhenHidden;
	[SerializeField] private List<Transform> particleSystems;

	public override void Show()
	{
		// FancyHide leaves the rect and particles at the hidden pose, so each Show puts them back
		// first.
		popupRect.anchoredPosition = popupRectWhenShow.anchoredPosition;
		popupRect.localScale = popupRectWhenShow.localScale;
		foreach (Transform trans in particleSystems)
			trans.localScale = Vector3.one;

		isHiding = false;
		// Cleared so a failed Show leaves no stale pack for OnBuyPack to buy.
		pack = null;
		if (GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null && GameSparksManager.Instance.playerDetails.promoPack != null)
		{
			pack = GameSparksManager.Instance.playerDetails.promoPack;
			UnityEngine.Purchasing.ProductMetadata product = null;
			if (string.IsNullOrEmpty(pack.productId))
			{
				Debug.LogFormat("Could not add credits pack {0} with no productId for mobile stores", pack.productId);
				Hide();
				return;
			}
			// The null-conditional yields null when the store has no product with this id, which
			// the next check turns into a Hide.
			product = Purchaser.StoreController.products.WithID(pack.productId)?.metadata;
			if (product == null)
			{
				Debug.Log($"productMetaData not found for {pack.productId}");
				Hide();
				return;
			}
            packTitle.text = TranslationManager.Instance.Get(string.Format("shop_desc_{0}", pack.trad)).ToUpper();
            tokenNb.text = "x" + pack.nbTokens;
            stickerNb.text = "x" + pack.nbStickers;
            price.text = product.localizedPriceString;
            promoLabel.text = TranslationManager.Instance.Get("promo_value", pack.discount.ToString());
            base.Show();
		}
		else
		{
			Hide();
		}
	}

	public void FancyHide()
	{
		if (!isHiding)
		{
			isHiding = true;
			// Stops any other running coroutine on this object so only one animation drives the
			// rect.
			StopAllCoroutines();
			StartCoroutine(FancyHideCoroutine());
		}
	}

	private System.Collections.IEnumerator FancyHideCoroutine()
	{
		float timer = 0f;
		while (timer < 1f)
		{
			// Because LerpUnclamped is used below, a ratio outside 0..1 moves the rect past either
			// pose, while alpha is clamped to stay valid.
			float ratio = Transitions.getTransition(m_hideTransitionType, timer);
			popupCanvasGroup.alpha = Mathf.Clamp01(1f - ratio);
			popupRect.anchoredPosition = Vector2.LerpUnclamped(popupRectWhenShow.anchoredPosition, popupRectWhenHidden.anchoredPosition, ratio);
			popupRect.localScale = Vector2.LerpUnclamped(popupRectWhenShow.localScale, popupRectWhenHidden.localScale, ratio);
			foreach (Transform trans in particleSystems)
				trans.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, ratio);
			// The timer advances three times faster than real time, so the loop ends after about a
			// third of a second at any frame rate.
			timer += Time.deltaTime * 3f;
			yield return null;
		}
		// Reset before Hide so a later FancyHide can animate again.
		isHiding = false;
		Hide();
		yield return null;
	}

	public void OnBuyPack()
	{
		if (pack != null && CreditsShopManager.Instance != null)
			CreditsShopManager.Instance.BuyProductWithMoney(pack.productId, OnPurchaseDone, new Pack(pack));
	}

	public void OnPurchaseDone(PurchasedPack purchasedPack, PurchaseProcessResult result, string errorMsg = null)
	{
		// The popup closes whatever the outcome, before any error popup or reward screen opens.
		Hide();
		if (result != PurchaseProcessResult.Success || pack == null)
		{
			if (string.IsNullOrEmpty(errorMsg))
			{
				Debug.LogErrorFormat("Purchase failure (PurchaseProcessResult.{0})", result.ToString());
			} else
			{
				Debug.LogErrorFormat("Purchase failure (PurchaseProcessResult.{0}) : {1}", result.ToString(), errorMsg);
			}
			GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("error_generic_title"), TranslationManager.Instance.Get("error_generic"), null, true);
        }
		else
		{
			if (purchasedPack != null)
			{
				PromoButtonManager shopButton = FindObjectOfType(typeof(PromoButtonManager)) as PromoButtonManager;
				if (shopButton != null)
				{
					// Marks this promo product as bought in player prefs; this only happens when a
					// PromoButtonManager is found in the scene.
					PlayerPrefs.SetInt("packPromoAlreadyBought" + GameSparksManager.Instance.playerDetails.promoPack.productId, 1);
					shopButton.RefreshVisual(null, true);
				}

				LootBoxOpenScreen screen = LootBoxOpenScreen.Instance;
				if (screen != null)
				{
					// The reward screen gets the pack's gold, stickers and tokens plus the balance
					// returned by the purchase; without that screen the balance is applied
					// straight to the currencies manager.
					screen.Show(new CurrenciesBalance(0, pack.nbGold, pack.nbStickers, pack.nbTokens), purchasedPack.PlayerCurrenciesBalance, 0);
                } else
				{
					CurrenciesManager cm = CurrenciesManager.Instance;
					if (cm != null)
					{
						cm.SetCurrencies(purchasedPack.PlayerCurrenciesBalance);
					} else
					{
						Debug.LogError("Could not find currencies manager");
					}
				}
			}
		}
	}
}
