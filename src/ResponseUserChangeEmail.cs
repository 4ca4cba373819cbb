/*
 * Marks the change-email reply valid once CheckRC accepts its root dictionary; otherwise it
 * returns FromDefault and reads no other field.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResponseUserChangeEmail : Services.GameSparks.ResponseBase<ResponseUserChangeEmail>
{
	public ResponseUserChangeEmail() : base("scriptData", true) { }

	public override ResponseUserChangeEmail FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (!CheckRC(dictRoot))
			return FromDefault();

		IsValid = true;
		return this;
	}
}
