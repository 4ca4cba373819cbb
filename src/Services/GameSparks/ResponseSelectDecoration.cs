/*
 * Parses the reply to selecting a boat decoration: which logo or color was chosen, for which boat,
 * and the player's balance afterwards.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseSelectDecoration : ResponseBase<ResponseSelectDecoration>
	{
		public CurrenciesBalance NewPlayerBalance;
		public string DecorationId;
		public BoatsDecorationsManager.DecorationType DecorationType;
		public int BoatId;
		
		public ResponseSelectDecoration () : base("scriptData", true) { }

		
		public override ResponseSelectDecoration FromDefault()
		{
			NewPlayerBalance = null;
			DecorationId = null;
			BoatId = 0;
			return this;
		}

		
		public override ResponseSelectDecoration FromJsonDict(Dictionary<string, object> dictRoot)
		{
            
			if (!CheckRC(dictRoot)) 
				return FromDefault();

			object val;
			// A logo id takes precedence. The color id is read only when no usable logo id exists,
			// and DecorationType records which key supplied DecorationId.
			if (!dictRoot.TryGetValue("logoId", out val) || val == null ||
			    string.IsNullOrEmpty(DecorationId = val.ToString()))
			{
				if (!dictRoot.TryGetValue("colorId", out val) || val == null ||
			    string.IsNullOrEmpty(DecorationId = val.ToString()))
			    {
				    return FromDefault();
			    }
				else
				{
					DecorationType = BoatsDecorationsManager.DecorationType.Color;
				}

			}
			else
			{
				DecorationType = BoatsDecorationsManager.DecorationType.Logo;
			}
			
			

			// A missing or non-numeric boat id rejects the whole reply.
			if (!dictRoot.TryGetValue("boatId", out val) || val == null ||
			    !int.TryParse(val.ToString(), out BoatId))
			{
				return FromDefault();
			}
			
			
			// The balance is optional. If it is missing, or CurrenciesBalance.FromJsonDict returns
			// false, NewPlayerBalance is null but the reply still counts as valid.
			if (!dictRoot.TryGetValue("balance", out val)
			    || !(NewPlayerBalance = new CurrenciesBalance()).FromJsonDict(val as Dictionary<string, object>))
			{
				NewPlayerBalance = null;
			}
			
			IsValid = true;
			return this;
		}
	}
}
