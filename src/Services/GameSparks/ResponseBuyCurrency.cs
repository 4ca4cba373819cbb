/*
 * Parses a currency purchase result. On a passing RC check it stores the new balance, an optional
 * loot-box content and a short code, which PurchasedPack then exposes.
 */
using System.Collections.Generic;
using GameSparks.Core;
using Services.GameSparks;

namespace Services.GameSparks
{
    #region Class definition <ResponseBuyCurrency>
    public class ResponseBuyCurrency : ResponseBase<ResponseBuyCurrency>
    {
        public ResponseBuyCurrency() : base("scriptData", true)
        {

        }

        /// <summary>
        /// Clears the balance and the loot box but keeps any earlier short code.
        /// </summary>
        public override ResponseBuyCurrency FromDefault()
        {
            m_playerCurrenciesBalance = null;
            m_lootbox = null;
            return this;
        }


        public override ResponseBuyCurrency FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            object tmpObj;
            // A "magicPack" entry that fails to parse is dropped to null rather than kept
            // half-filled.
            if(dictRoot.TryGetValue("magicPack", out tmpObj) && tmpObj != null)
            {
                m_lootbox = new CurrenciesBalance();
                if (!m_lootbox.FromJsonDict(tmpObj as Dictionary<string, object>))
                {
                    m_lootbox = null;
                }
            }
            else
            {
                m_lootbox = null;
            }
            m_playerCurrenciesBalance = dictRoot.TryGetValue("balance", out tmpObj) ? new CurrenciesBalance(tmpObj as Dictionary<string, object>) : null;
            m_shortCode = (dictRoot.TryGetValue("code", out tmpObj) && tmpObj != null) ? tmpObj.ToString() : null;

            IsValid = true;
            return this;
        }

        /// <summary>
        /// Builds a new PurchasedPack on each read; the product and transaction ids are always null
        /// here.
        /// </summary>
        public PurchasedPack PurchasedPack
        {
            get
            {
                 PurchasedPack res = new PurchasedPack();
                if (m_playerCurrenciesBalance != null)
                {
                    res.PlayerCurrenciesBalance = m_playerCurrenciesBalance;
                }
                res.Lootbox = m_lootbox;
                res.ShortCode = m_shortCode;
                res.ProductId = null;
                res.MobileProduct = null;
                res.WebTransactionId = null;

                return res;
            }
        }

        private CurrenciesBalance m_playerCurrenciesBalance;
        private CurrenciesBalance m_lootbox;
        private string m_shortCode;
    }
    #endregion
}
