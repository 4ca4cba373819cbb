/*
 * Reads the currencies won from a can and the resulting balance from a script reply.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseOpenCan : ResponseBase<ResponseOpenCan>
	{
		public CurrenciesBalance wins;
		public CurrenciesBalance balance;

		public ResponseOpenCan() : base("scriptData", true) { }

		public override ResponseOpenCan FromDefault()
		{
			wins = new CurrenciesBalance();
			balance = new CurrenciesBalance();
			return this;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponseOpenCan FromJsonDict(Dictionary<string, object> dictRoot)
		{
			// On a failed return code both balances become empty CurrenciesBalance objects instead
			// of staying null.
			if (!CheckRC(dictRoot)) return FromDefault();

            
			wins = new CurrenciesBalance(dictRoot["wins"] as Dictionary<string, object>);
			balance = new CurrenciesBalance(dictRoot["balance"] as Dictionary<string, object>);

			IsValid = true;
			return this;
		}

		public override string ToString()
		{
			// Only the winnings are shown; balance is left out.
			if (wins != null) return wins.ToString();
			else return string.Empty;
		}
	}
}
