/*
 * Parses a ticket-access purchase, reporting failures through a translated errorMessage instead of
 * GSErrors and reading the credit total from "balance".
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
    public class ResponseBuyTicketAccess : ResponseBase<ResponseBuyTicketAccess>
    {
        public ResponseBuyTicketAccess() : base("scriptData", true)
        {

        }

        /// <summary>
        /// On failure, GSErrors is cleared so HasGSErrors stays false, and without a translation
        /// manager the message falls back to "An error occurred". IsValid is set true on both
        /// outcomes.
        /// </summary>
        public override bool CheckResponse(global::GameSparks.Core.GSTypedResponse eventResponse)
        {
            bool isResponseValid = base.CheckResponse(eventResponse);
            if (!isResponseValid)
            {
                TranslationManager trad = TranslationManager.Instance;
                errorMessage = (trad != null) ? trad.Get("error_generic", string.Empty, "An error occurred") : "An error occurred";

                GSErrors = null;
            }
            else
            {
                errorMessage = null;
            }

            IsValid = true;
            return isResponseValid;
        }

        public override ResponseBuyTicketAccess FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // The RC result doesn't stop parsing; it only sets RCError, which ToString reports.
            CheckRC(dictRoot);

            if (dictRoot.ContainsKey("balance"))
            {
                // Balance
                object tmpObj;
                CurrenciesBalance balance = dictRoot.TryGetValue("balance", out tmpObj) ? new CurrenciesBalance(tmpObj as Dictionary<string, object>) : null;
                creditsSum = balance.NumCredits;
            }

            // --
            IsValid = true;

            return this;
        }

        public override string ToString()
        {
            return string.Format("{{ RC : {0}, Message : {1}}}", RCError.Type, errorMessage);
        }

        public string errorMessage;
        public int creditsSum;
    }
}
