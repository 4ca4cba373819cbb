// Stand-in for the GameSparks backend (a hosted service, not reachable here): the cloud scripts of the
// certification request, of the player's history and of the player's national association. The
// certification request (the fields sent) is kept on the player with its status, pending until the team
// decides; the decision is taken outside the game (Decide, as its back office would), kept, and pushed to
// the player ("certificationPush"). The history is the page asked for of User_GetHistory.json; the national
// association is the one of User_GetMnaInfos.json for the player's kept country.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Server
{
	public static class ServicesEvents
	{
		static readonly string[] s_certificationFields = { "firstname", "lastname", "description", "facebook_url", "tweet_name", "instagram_tag", "website_url" };

		static IDictionary<string, object> _Ok(string key, object value)
		{
			return new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "rc", "ok" }, { key, value } } } };
		}

		static List<object> _DataList(string eventKey, params string[] path)
		{
			object node = GSJson.From(File.ReadAllText(Path.Combine(GameSparksServer.DataPath, eventKey + ".json")));
			foreach (string key in path) node = ((Dictionary<string, object>)node)[key];
			return (List<object>)node;
		}

		[ServerEvent("User_GetHistory")]
		static IDictionary<string, object> GetHistory(GSData player, GSData request)
		{
			int size = Math.Max(1, request.GetInt("pageSize") ?? 50), page = Math.Max(1, request.GetInt("pageNumber") ?? 1);
			return _Ok("res", _DataList("User_GetHistory", "scriptData", "res").Skip((page - 1) * size).Take(size).ToList());
		}

		/// <summary>The association of the country the player chose (User_SetInfos), else of the player's location.</summary>
		[ServerEvent("User_GetMnaInfos")]
		static IDictionary<string, object> GetMnaInfos(GSData player, GSData request)
		{
			string country = player.GetGSData("scriptData").GetString("country") ?? player.GetGSData("location")?.GetString("country");
			var mine = _DataList("User_GetMnaInfos", "associations").Cast<Dictionary<string, object>>().FirstOrDefault(a => country != null && country.Equals(a["country"]));
			return _Ok("mna", new Dictionary<string, object> { { "mine", mine ?? new Dictionary<string, object>() }, { "others", new List<object>() } });
		}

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
