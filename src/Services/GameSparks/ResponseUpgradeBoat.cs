/*
 * Parses an upgrade reply into the upgraded item, the upgraded characteristic and the player's new
 * balance.
 */
using GameSparks.Api.Responses;
using UnityEngine;
using System.Collections.Generic;

namespace Services.GameSparks
{
	public class ResponseUpgradeBoat : ResponseBase<ResponseUpgradeBoat>
	{
		public BoatSetupData.Upgrade Upgrade;
		public UpgradeLevelType UpgradeLevelType;
		public CurrenciesBalance PlayerBalance;

		public ResponseUpgradeBoat() : base("scriptData", true) { }

		public override ResponseUpgradeBoat FromJsonDict(Dictionary<string, object> dictRoot)
		{
			// A rejected return code returns this untouched rather than calling FromDefault.
			if (!CheckRC(dictRoot))
				return this;

			object res;
			if (dictRoot.TryGetValue("upgrade", out res))
				Upgrade = BoatSetupData.Upgrade.Make(res as Dictionary<string, object>);

			// The characteristic text must parse as an UpgradeLevelType, or it becomes none.
			if (!dictRoot.TryGetValue("characteristic", out res)
				|| res == null
				|| !System.Enum.TryParse(res.ToString(), out UpgradeLevelType))
			{
				UpgradeLevelType = UpgradeLevelType.none;
			}

			PlayerBalance = dictRoot.TryGetValue("balance", out res) ? new CurrenciesBalance(res as Dictionary<string, object>) : null;

			// Either a parsed characteristic other than none or a non-null upgrade is enough; the
			// balance plays no part in validity.
			IsValid = UpgradeLevelType != UpgradeLevelType.none || Upgrade != null;

			return this;
		}
	}
}
