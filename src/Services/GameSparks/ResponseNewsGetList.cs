/*
 * Turns the "res" array of a script reply into a list of SocialNewsStruct entries.
 */
using System; 
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Services.GameSparks
{
	public class ResponseNewsGetList : ResponseBase<ResponseNewsGetList>
	{

		public List<SocialNewsStruct> res;
		
		public ResponseNewsGetList() : base("scriptData", true) { }
		
		/// <summary>
		/// Only logs a warning; res keeps whatever it held before, which is null on a fresh
		/// instance.
		/// </summary>
		public override ResponseNewsGetList FromDefault()
		{
			Debug.LogWarning("ResponseSocialGetConversation FromDefault");
			return this;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponseNewsGetList FromJsonDict(Dictionary<string, object> dictRoot)
		{
			if (!CheckRC(dictRoot))
			{
				return FromDefault();
			}
			
			// res is rebuilt once the return code passes.
			res = new List<SocialNewsStruct>();
			if (dictRoot.ContainsKey("res"))
			{
				var array = dictRoot["res"] as List<object>;
				SocialNewsStruct msg;
				foreach (var item in array)
				{
					Dictionary<string, object> msgDict = item as Dictionary<string, object>;
					// Elements that are not dictionaries, or that lack a "msg" key, are dropped
					// rather than stored as empty entries.
					if (msgDict != null && msgDict.ContainsKey("msg"))
					{
						// The struct fills itself and returns a copy, and that returned copy is
						// what gets stored.
						msg = new SocialNewsStruct().FromJsonDict(msgDict);
						res.Add(msg);
					}
				}
			}
			
			IsValid = true;
			return this;
		}


		
		public override string ToString()
		{
			var str = new System.Text.StringBuilder("SocialMsgList: ");
			foreach (var item in res)
			{
				str.Append( "-- " + item);
			}
			return str.ToString();
		}
	}
}
