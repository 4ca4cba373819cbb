// Stand-in for the GameSparks backend (a hosted service, not reachable here): the cloud script of the
// certification request. It keeps the request (the fields sent) on the player with its status, pending
// until the team decides; the decision is taken outside the game (Decide, as its back office would), kept,
// and pushed to the player ("certificationPush").
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
	public static class ServicesEvents
	{
		static readonly string[] s_certificationFields = { "firstname", "lastname", "description", "facebook_url", "tweet_name", "instagram_tag", "website_url" };

		[ServerEvent("User_CertificationRequest")]
		static IDictionary<string, object> CertificationRequest(GSData player, GSData request)
		{
			var scriptData = (Dictionary<string, object>)player.BaseData["scriptData"];
			var fields = new Dictionary<string, object>();
			foreach (string key in s_certificationFields)
			{
				if (request.ContainsKey(key)) fields[key] = request.BaseData[key];
			}
			scriptData["certificationRequest"] = fields;
			scriptData["certificationRequestStatus"] = "pending";
			GameSparksServer.Save();
			return new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "rc", "ok" } } } };
		}

		/// <summary>The team's decision on a player's request ("validated" or "rejected"): kept, and pushed to
		/// the player.</summary>
		public static void Decide(string userId, string status)
		{
			var scriptData = (Dictionary<string, object>)GameSparksServer.FindPlayer(userId).BaseData["scriptData"];
			scriptData["certificationRequestStatus"] = status;
			scriptData["isCertified"] = status == "validated";
			GameSparksServer.Save();
			GameSparksServer.Push("certificationPush", new Dictionary<string, object> { { "status", status } }, userId);
		}
	}
}
