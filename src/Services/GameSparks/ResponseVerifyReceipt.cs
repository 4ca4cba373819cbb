/*
 * Turns a receipt-verification reply into purchase data. FromEventResponse accepts only a
 * BuyVirtualGoodResponse whose root dictionary passes CheckRC, and it stores the balance, code and
 * product id. The PurchasedPack property then packages those values with Product.
 */
using GameSparks.Api.Responses;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Services.GameSparks
{
	public class ResponseVerifyReceipt : ResponseBase<ResponseVerifyReceipt>
	{
		public UnityEngine.Purchasing.Product Product;
		private CurrenciesBalance m_playerCurrenciesBalance;
		private string m_shortCode;
		private string m_productId;

		public ResponseVerifyReceipt() : base("scriptData", true) { }

		/// <summary>
		/// A new pack is built on every read; Lootbox and WebTransactionId are always null, and the
		/// balance is set only when one was stored.
		/// </summary>
		public PurchasedPack PurchasedPack
		{
			get
			{
				PurchasedPack pack = new PurchasedPack();
				if (m_playerCurrenciesBalance != null)
					pack.PlayerCurrenciesBalance = m_playerCurrenciesBalance;

				pack.Lootbox = null;
				pack.ShortCode = m_shortCode;
				pack.ProductId = m_productId;
				pack.MobileProduct = Product;
				pack.WebTransactionId = null;

				return pack;
			}
		}

		public override ResponseVerifyReceipt FromDefault()
		{
			// Product is cleared too, so a failed verification drops any product set on this
			// instance.
			m_shortCode = null;
			m_playerCurrenciesBalance = null;
			m_productId = null;
			Product = null;
			return this;
		}

		public override ResponseVerifyReceipt FromEventResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
		{
			// IsValid is reset first, so a reused instance does not report an earlier success
			// after a rejection.
			IsValid = false;
			BuyVirtualGoodResponse response = eventResponse as BuyVirtualGoodResponse;
			if (response == null)
			{
				return FromDefault();
			}

			Dictionary<string, object> root = _GetRootFromEventResponse(response) as Dictionary<string, object>;
			if (root == null)
			{
				return FromDefault();
			}

			object res;
			if (!CheckRC(root))
			{
				return FromDefault();
			}

			m_playerCurrenciesBalance = root.TryGetValue("balance", out res) ? new CurrenciesBalance(res as Dictionary<string, object>) : null;
			m_shortCode = root.TryGetValue("code", out res) && res != null ? res.ToString() : null;
			m_productId = root.TryGetValue("productId", out res) && res != null ? res.ToString() : null;

			IsValid = true;
			return this;
		}
	}
}
