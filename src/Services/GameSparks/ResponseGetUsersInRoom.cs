/*
 * Parses the list of users currently in a room from a script reply, one UserInRoom per array
 * element, carrying country, display name, certification and rank. CheckResponse maps a failed
 * reply to a localized generic message and leaves IsValid true either way.
 */
using GameSparks.Core;
using System.Collections.Generic;


namespace Services.GameSparks

{
	public class ResponseGetUsersInRoom : ResponseBase<ResponseGetUsersInRoom>
	{
		
		public struct UserInRoom
		{
			public string       country;
			public string       displayName;
			public bool         isCertified;
			public int          rank;     // 0 = aucun rank
			
			public void FromJsonDict(Dictionary<string, object> dict)
			{
				object val;

				// Missing strings become empty strings rather than null.
				country = dict.TryGetValue("country", out val) && val != null ? val.ToString() : string.Empty;
				displayName = dict.TryGetValue("displayName", out val) && val != null ? val.ToString() : string.Empty;

				// The value goes through ToString before parsing, so a boxed true reads as "True"
				// and parses. Anything unparsable gives false.
				if (!dict.TryGetValue("isCertified", out val) || val == null || !bool.TryParse(val.ToString(), out isCertified))
					isCertified = false;


				int rankInt;
				if (dict.TryGetValue("rank", out val) && val != null && int.TryParse(val.ToString(), out rankInt))
				{
					rank = rankInt;
				}
				else
				{
					rank = 0;
				}
				
				val = null;
			}
			
		}


		public string errorMessage;

		public List<UserInRoom> activeUsers;
		
		
		public ResponseGetUsersInRoom () : base("scriptData", true) { }
		
		public override bool CheckResponse(GSTypedResponse eventResponse)
		{
			var success = base.CheckResponse(eventResponse);
			if (!success)
			{
				errorMessage = Singleton<TranslationManager>.Instance != null
					? Singleton<TranslationManager>.Instance.Get("error_generic",string.Empty,"An error occurred")
					: "An error occurred";
				GSErrors = null;
			}
			else
			{
				errorMessage = null;
			}
			
			IsValid = true;
			return success;
		}

		// Convert JSON to class response with Response fields set.
		public override ResponseGetUsersInRoom FromJsonDict(Dictionary<string, object> dict)
		{
			// Parsing continues whatever CheckRC returns.
			CheckRC(dict);
			// activeUsers is replaced on every call and stays empty when the key is absent. Users
			// are kept in array order.
			activeUsers = new List<UserInRoom>();
			if (dict.ContainsKey("activeUsers"))
			{
				var list = dict["activeUsers"] as List<object>;
				foreach (var item in list)
				{
					var user = new UserInRoom();
					user.FromJsonDict(item as Dictionary<string, object>);
					
					activeUsers.Add(user);
				}
			}
			
			IsValid = true;
			return this;
		}

		public override string ToString()
		{
			return "{ RC : " + RCError.Type + ", Message : " + errorMessage + "}";
		}

	}
}
