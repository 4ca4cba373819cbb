/*
 * Marks the cancel-change-email reply valid when CheckRC accepts its root dictionary; otherwise
 * FromDefault is returned and nothing is read.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResponseUserCancelChangeEmail : Services.GameSparks.ResponseBase<ResponseUserCancelChangeEmail>
{
	public ResponseUserCancelChangeEmail() : base("scriptData", true) { }

	public override ResponseUserCancelChangeEmail FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (!CheckRC(dictRoot))
			return FromDefault();

		IsValid = true;
		return this;
	}
}
