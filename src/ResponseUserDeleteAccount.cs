/*
 * Accepts the delete-account reply as valid only when CheckRC passes on its root dictionary; a
 * rejected root yields FromDefault instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResponseUserDeleteAccount : Services.GameSparks.ResponseBase<ResponseUserDeleteAccount>
{
	public ResponseUserDeleteAccount() : base("scriptData", true) { }

	public override ResponseUserDeleteAccount FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (!CheckRC(dictRoot))
			return FromDefault();

		IsValid = true;
		return this;
	}
}
