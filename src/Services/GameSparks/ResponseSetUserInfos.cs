/*
 * Accepts a set-user-infos reply as valid when CheckRC passes on its root dictionary; otherwise
 * FromDefault is returned and nothing is read.
 */
using GameSparks;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
	[System.Serializable]
	public class ResponseSetUserInfos : ResponseBase<ResponseSetUserInfos>
	{
		public ResponseSetUserInfos() : base("scriptData", true) { }

		public override ResponseSetUserInfos FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
				return FromDefault();

			IsValid = true;
			return this;
		}
	}
}
