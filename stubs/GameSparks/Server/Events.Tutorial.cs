// Stand-in for the GameSparks backend (a hosted service, not reachable here): the cloud script of the
// sailing school's reward can. It is given once, to a player whose school level (User_SetInfos) reached
// the last lesson; its winnings are added to the balance the server keeps.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
	public static class TutorialEvents
	{
		const int LAST_LESSON = 10;
		static readonly Dictionary<string, object> s_canWins = new Dictionary<string, object> { { "credits", 500L }, { "gold", 0L }, { "tokens", 0L }, { "stickers", 1L } };

		static IDictionary<string, object> _Rc(string rc)
		{
			return new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "rc", rc } } } };
		}

		/// <summary>Opens the school can: "ERR_SCHOOL" before the last lesson, "ERR_ALREADY" once given.</summary>
		[ServerEvent("User_FinishSchool")]
		static IDictionary<string, object> FinishSchool(GSData player, GSData request)
		{
			var scriptData = (Dictionary<string, object>)player.BaseData["scriptData"];
			if (!scriptData.TryGetValue("schoolLevel", out object level) || System.Convert.ToInt64(level) < LAST_LESSON) return _Rc("ERR_SCHOOL");
			if (scriptData.ContainsKey("schoolCan")) return _Rc("ERR_ALREADY");

			var balance = scriptData.TryGetValue("balance", out object b) && b is Dictionary<string, object> ? (Dictionary<string, object>)b : new Dictionary<string, object>();
			foreach (var win in s_canWins)
			{
				balance[win.Key] = (balance.TryGetValue(win.Key, out object v) ? System.Convert.ToInt64(v) : 0L) + (long)win.Value;
			}
			scriptData["balance"] = balance;
			scriptData["schoolCan"] = true;
			GameSparksServer.Save();
			return new Dictionary<string, object>
			{
				{ "scriptData", new Dictionary<string, object> { { "rc", "ok" }, { "wins", new Dictionary<string, object>(s_canWins) }, { "balance", new Dictionary<string, object>(balance) } } },
			};
		}
	}
}
