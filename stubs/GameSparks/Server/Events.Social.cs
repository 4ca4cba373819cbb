// Stand-in for the GameSparks backend's cloud-code scripts of the lobby's social side (hosted, not
// reachable here): friendships, private conversations, duels, private races, in-race chat relay and
// leaderboard pages. What players change (friendships, messages and their read state, duels, private
// races, posted scores) is kept in gamesparks-social.json under Application.persistentDataPath; the
// community's other players, the leaderboards and the settings are plain data files under
// <DataPath>/Social/. It decides no game outcome: ranks are the order of the scores it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Server
{
	public static class SocialServer
	{
		static Dictionary<string, object> s_state;

		static SocialServer()
		{
			EngineLoop.OnReset += () => s_state = null;
		}

		public static string StorePath { get { return Path.Combine(Application.persistentDataPath, "gamesparks-social.json"); } }

		/// <summary>Runs one of these scripts as another player (userId of Social/Users.json or a kept
		/// player), as when that player acts on another device: invite, send a message, challenge...</summary>
		public static IDictionary<string, object> As(string userId, string key, IDictionary<string, object> request)
		{
			var player = new Dictionary<string, object> { { "userId", userId }, { "displayName", _Name(userId) } };
			return ((Func<GSData, GSData, IDictionary<string, object>>)_Scripts[key])(new GSData(player), new GSData(request ?? new Dictionary<string, object>()));
		}

		/// <summary>Posts a player's score to a leaderboard, as the race server does after a race.</summary>
		public static void PostScore(string shortCode, string userId, IDictionary<string, object> entry)
		{
			var board = _Dict(_Dict(_State, "scores"), shortCode);
			var row = new Dictionary<string, object>(entry);
			row["userId"] = userId;
			if (!row.ContainsKey("userName")) row["userName"] = _Name(userId);
			board[userId] = row;
			_Save();
		}

		static readonly Dictionary<string, Delegate> _Scripts = typeof(SocialServer).GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
			.SelectMany(m => m.GetCustomAttributes(typeof(ServerEventAttribute), false).Cast<ServerEventAttribute>().Select(a => new { a.Key, m }))
			.ToDictionary(x => x.Key, x => Delegate.CreateDelegate(typeof(Func<GSData, GSData, IDictionary<string, object>>), x.m));

		// ---- friends ----

		[ServerEvent("Social_GetFriendsList")]
		static IDictionary<string, object> GetFriendsList(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			string owner = request.GetString("userId") ?? me;
			int size = Math.Max(1, request.GetInt("pageSize") ?? 50);
			List<string> friends = _Relations(owner, "friends").OrderBy(id => _Name(id), StringComparer.OrdinalIgnoreCase).ToList();
			int pages = Math.Max(1, (friends.Count + size - 1) / size);
			int page = Math.Min(Math.Max(1, request.GetInt("pageNum") ?? 1), pages);
			var invitations = owner == me ? _Invitations(me).Select(id => (object)_Friend(me, id)).ToList() : new List<object>();
			return _Ok(new Dictionary<string, object>
			{
				{ "res", friends.Skip((page - 1) * size).Take(size).Select(id => (object)_Friend(me, id)).ToList() },
				{ "invitations", invitations },
				{ "pagination", new Dictionary<string, object> { { "hasNextPage", page < pages }, { "hasPreviousPage", page > 1 }, { "pagesCount", pages },
					{ "pageNumber", page }, { "documentsCount", friends.Count }, { "pageSize", size } } }
			});
		}

		[ServerEvent("Social_GetFriendableUsers")]
		static IDictionary<string, object> GetFriendableUsers(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			var met = _Community().Select(u => (string)u["userId"]).Where(id => id != me && _Relation(me, id) == null);
			return _Ok(new Dictionary<string, object> { { "res", met.Select(id => (object)_Friend(me, id)).ToList() } });
		}

		[ServerEvent("Social_SearchUsers")]
		static IDictionary<string, object> SearchUsers(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			string name = (request.GetString("displayName") ?? "").Trim();
			var found = _Community().Where(u => (string)u["userId"] != me && ((string)u["displayName"] ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
				.Take(request.GetInt("limit") ?? 50)
				.Select(u => (object)new Dictionary<string, object>
				{
					{ "_id", new Dictionary<string, object> { { "$oid", u["userId"] } } },
					{ "displayName", u["displayName"] },
					{ "scriptData", new Dictionary<string, object> { { "country", _Get(u, "country") }, { "isCertified", _Get(u, "isCertified") ?? false } } }
				}).ToList();
			return _Ok(new Dictionary<string, object> { { "res", found } });
		}

		[ServerEvent("Social_Friendship")]
		static IDictionary<string, object> Friendship(GSData player, GSData request)
		{
			string me = player.GetString("userId"), other = request.GetString("userId"), action = request.GetString("action");
			var relation = _Relation(me, other);
			string state = relation != null ? (string)relation["state"] : null;
			if (other == null || other == me || _Profile(other) == null) return _Ko("Unknown player");
			bool wasConnected = _IsConnected(other);
			switch (action)
			{
				case "invite":
					if (state != null) return _Ko("Already friend or invited");
					_List("friends").Add(new Dictionary<string, object> { { "a", me }, { "b", other }, { "state", "invited" } });
					break;
				case "accept":
				case "reject":
					if (state != "invited" || (string)relation["a"] != other) return _Ko("No invitation");
					if (action == "accept") relation["state"] = "friends";
					else _List("friends").Remove(relation);
					break;
				case "stop":
					if (state == null) return _Ko("Not a friend");
					_List("friends").Remove(relation);
					break;
				default:
					return _Ko("Unknown action");
			}
			_Save();
			if (action != "reject")
			{
				GameSparksServer.Push("friendshipPush", new Dictionary<string, object>
				{
					{ "userId", me }, { "type", action }, { "title", player.GetString("displayName") }, { "text", action },
					{ "invitationCount", _Invitations(other).Count() }, { "isConnected", true }
				}, other);
			}
			return _Ok(new Dictionary<string, object> { { "action", action }, { "isConnected", wasConnected } });
		}

		[ServerEvent("Social_GetConnectedFriendsCount")]
		static IDictionary<string, object> GetConnectedFriendsCount(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			return _Ok(new Dictionary<string, object>
			{
				{ "onlineFriendsCount", _Relations(me, "friends").Count(_IsConnected) },
				{ "invitationCount", _Invitations(me).Count() }
			});
		}

		[ServerEvent("User_GetInfos")]
		static IDictionary<string, object> GetInfos(GSData player, GSData request)
		{
			string me = player.GetString("userId"), other = request.GetString("userId");
			var profile = _Profile(other);
			if (profile == null) return _Ko("Unknown player");
			var relation = _Relation(me, other);
			var infos = new Dictionary<string, object>
			{
				{ "id", other }, { "name", profile["displayName"] },
				{ "isMyFriend", relation != null && (string)relation["state"] == "friends" },
				{ "invited", relation != null && (string)relation["state"] == "invited" && (string)relation["a"] == me },
				{ "isConnected", _IsConnected(other) }, { "isCertified", _Get(profile, "isCertified") ?? false },
				{ "description", _Get(profile, "description") ?? "" },
				{ "country", new Dictionary<string, object> { { "code", _Get(profile, "country") }, { "name", _Get(profile, "countryName") } } },
				{ "XP", _Get(profile, "XP") ?? new Dictionary<string, object> { { "level", _Get(profile, "level") ?? 1L }, { "points", 0L } } },
				{ "friendsCount", _Relations(other, "friends").Count() }
			};
			foreach (string board in new[] { "elo", "talririx" })
			{
				var data = new Dictionary<string, object>(_Get(profile, board) as Dictionary<string, object> ?? new Dictionary<string, object>());
				var row = _Board(board == "elo" ? "LDB_elo" : "LDB_talririx.season." + _Settings("talririxSeason")).FirstOrDefault(r => (string)r["userId"] == other);
				if (row != null) data["rank"] = row["rank"];
				infos[board] = data;
			}
			return _Ok(new Dictionary<string, object> { { "infos", infos } });
		}

		// ---- private conversations ----

		[ServerEvent("Social_GetConversations")]
		static IDictionary<string, object> GetConversations(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			int size = Math.Max(1, request.GetInt("pageSize") ?? 50);
			var messages = _List("messages").Cast<Dictionary<string, object>>().Where(m => (string)m["from"] == me || (string)m["to"] == me).ToList();
			List<string> partners = messages.OrderByDescending(m => (long)m["ts"]).Select(m => (string)m["from"] == me ? (string)m["to"] : (string)m["from"])
				.Concat(_Relations(me, "friends")).Distinct().ToList();
			int pages = Math.Max(1, (partners.Count + size - 1) / size);
			int page = Math.Min(Math.Max(1, request.GetInt("pageNum") ?? 1), pages);
			string wanted = request.GetString("userId");
			if (wanted != null && partners.Contains(wanted)) page = partners.IndexOf(wanted) / size + 1;
			var list = partners.Skip((page - 1) * size).Take(size).Select(id => (object)_Friend(me, id)).ToList();
			return _Ok(new Dictionary<string, object>
			{
				{ "list", list },
				{ "pagination", new Dictionary<string, object> { { "hasNextPage", page < pages }, { "pagesCount", pages }, { "pageNumber", page } } }
			});
		}

		[ServerEvent("Social_GetFriendMessages")]
		static IDictionary<string, object> GetFriendMessages(GSData player, GSData request)
		{
			string me = player.GetString("userId"), other = request.GetString("friendId");
			var profile = _Profile(other);
			if (profile == null) return _Ko("Unknown player");
			var res = new List<object>();
			foreach (Dictionary<string, object> m in _Conversation(me, other))
			{
				res.Add(new Dictionary<string, object> { { "userId", m["to"] }, { "senderId", m["from"] }, { "ts", m["ts"] }, { "message", m["text"] } });
				if ((string)m["to"] == me) m["read"] = true;
			}
			_Save();
			return _Ok(new Dictionary<string, object>
			{
				{ "res", res }, { "friendId", other }, { "friendName", profile["displayName"] },
				{ "isCertified", _Get(profile, "isCertified") ?? false }, { "accountDeleted", _Get(profile, "accountDeleted") ?? false }
			});
		}

		[ServerEvent("Social_SendFriendMessage")]
		static IDictionary<string, object> SendFriendMessage(GSData player, GSData request)
		{
			string me = player.GetString("userId"), other = request.GetString("friendId"), text = request.GetString("message");
			if (_Profile(other) == null || string.IsNullOrEmpty(text)) return _Ko("Unknown player");
			_List("messages").Add(new Dictionary<string, object> { { "from", me }, { "to", other }, { "ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "text", text }, { "read", false } });
			_Save();
			GameSparksServer.Push("friendMessagePush", new Dictionary<string, object> { { "senderId", me }, { "displayName", player.GetString("displayName") }, { "message", text } }, other);
			return _Ok(new Dictionary<string, object>());
		}

		[ServerEvent("Social_SetFriendMessagesRead")]
		static IDictionary<string, object> SetFriendMessagesRead(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			foreach (Dictionary<string, object> m in _Conversation(me, request.GetString("friendId")))
				if ((string)m["to"] == me) m["read"] = true;
			_Save();
			return _Ok(new Dictionary<string, object>());
		}

		[ServerEvent("Social_GetNewMessagesCount")]
		static IDictionary<string, object> GetNewMessagesCount(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			return _Ok(new Dictionary<string, object> { { "newMessagesCount", _List("messages").Cast<Dictionary<string, object>>().Count(m => (string)m["to"] == me && !(bool)m["read"]) } });
		}

		// ---- in-race chat: relayed to the players, who keep it if they are in that room ----

		[ServerEvent("Game_SendChatMessage")]
		static IDictionary<string, object> SendChatMessage(GSData player, GSData request)
		{
			GameSparksServer.Push("chatMessagePush", new Dictionary<string, object>
			{
				{ "emitterId", request.GetLong("actorId") ?? 0 }, { "localizationTag", request.GetString("localizationTag") },
				{ "serverRoomName", request.GetString("serverRoomName") }, { "challengeId", request.GetLong("challengeId") ?? 0 }
			});
			return _Ok(new Dictionary<string, object>());
		}

		// ---- duels ----

		[ServerEvent("Duel_ChallengePlayer")]
		static IDictionary<string, object> DuelChallengePlayer(GSData player, GSData request)
		{
			string me = player.GetString("userId"), other = request.GetString("userId");
			if (other == null || other == me || _Profile(other) == null) return _Ko("Unknown player");
			if (_Duel(d => (string)d["from"] == other || (string)d["to"] == other || (string)d["from"] == me) != null) return _Ko("Player busy");
			long challengeId = (long)_Settings("duelChallengeId");
			string roomId = "duel_" + Guid.NewGuid().ToString("N");
			_List("duels").Add(new Dictionary<string, object> { { "from", me }, { "to", other }, { "challengeId", challengeId }, { "roomId", roomId } });
			_Save();
			GameSparksServer.Push("duelProposed", new Dictionary<string, object>
			{
				{ "userId", me }, { "displayName", player.GetString("displayName") }, { "challengeId", challengeId }, { "roomId", roomId }
			}, other);
			return _Ok(new Dictionary<string, object> { { "challengeId", challengeId }, { "roomId", roomId } });
		}

		[ServerEvent("Duel_AcceptChallenge")]
		static IDictionary<string, object> DuelAcceptChallenge(GSData player, GSData request)
		{
			var duel = _EndDuel(player, "to");
			if (duel == null) return _Ko("No duel");
			var freeHelps = _Settings("duelFreeHelps");
			MarinaEvents.KeepFreeHelps(player, freeHelps);
			MarinaEvents.KeepFreeHelps(GameSparksServer.FindPlayer((string)duel["from"]), freeHelps);
			GameSparksServer.Push("duelAccepted", new Dictionary<string, object>
			{
				{ "userId", player.GetString("userId") }, { "displayName", player.GetString("displayName") }, { "challengeId", duel["challengeId"] }, { "freeHelps", freeHelps }
			}, (string)duel["from"]);
			return _Ok(new Dictionary<string, object> { { "freeHelps", freeHelps }, { "challengeId", duel["challengeId"] }, { "roomId", duel["roomId"] } });
		}

		[ServerEvent("Duel_CancelChallenge")]
		static IDictionary<string, object> DuelCancelChallenge(GSData player, GSData request)
		{
			var duel = _EndDuel(player, "from");
			if (duel == null) return _Ko("No duel");
			GameSparksServer.Push("duelCanceled", new Dictionary<string, object> { { "userId", player.GetString("userId") }, { "displayName", player.GetString("displayName") } }, (string)duel["to"]);
			return _Ok(new Dictionary<string, object>());
		}

		[ServerEvent("Duel_DeclineChallenge")]
		static IDictionary<string, object> DuelDeclineChallenge(GSData player, GSData request)
		{
			var duel = _EndDuel(player, "to");
			if (duel == null) return _Ko("No duel");
			GameSparksServer.Push("duelDeclined", new Dictionary<string, object>
			{
				{ "userId", player.GetString("userId") }, { "displayName", player.GetString("displayName") }, { "auto", request.GetLong("auto") == 1 }
			}, (string)duel["from"]);
			return _Ok(new Dictionary<string, object>());
		}

		// ---- private races: an access code names a race of its owner ----

		[ServerEvent("PrivateRace_Start")]
		static IDictionary<string, object> PrivateRaceStart(GSData player, GSData request)
		{
			string me = player.GetString("userId"), code = (request.GetString("code") ?? "").Trim().ToLowerInvariant();
			var race = _Race(code);
			if (race != null && (string)race["ownerId"] != me) return _Ko("Code already used", "ERR110");
			if (race == null)
			{
				race = new Dictionary<string, object>
				{
					{ "code", code }, { "raceId", Guid.NewGuid().ToString("N").Substring(0, 24) }, { "ownerId", me },
					{ "challengeId", _Settings("privateChallengeId") }, { "boatId", request.GetLong("boatId") ?? 0 }, { "players", new List<object> { me } }
				};
				_List("races").Add(race);
				_Save();
			}
			MarinaEvents.KeepFreeHelps(player, _Settings("privateFreeHelps"));
			return _RaceAnswer(race);
		}

		[ServerEvent("PrivateRace_Join")]
		static IDictionary<string, object> PrivateRaceJoin(GSData player, GSData request)
		{
			string me = player.GetString("userId");
			var race = _Race((request.GetString("code") ?? "").Trim().ToLowerInvariant());
			if (race == null) return _Ko("No private race", "ERR112");
			var players = (List<object>)race["players"];
			if (!players.Contains(me))
			{
				if (players.Count >= (long)_Settings("privateRaceMaxPlayers")) return _Ko("Race full", "ERR111");
				players.Add(me);
				_Save();
			}
			MarinaEvents.KeepFreeHelps(player, _Settings("privateFreeHelps"));
			return _RaceAnswer(race);
		}

		// ---- leaderboards ----

		[ServerEvent("LeaderboardDataRequest")]
		static IDictionary<string, object> LeaderboardData(GSData player, GSData request)
		{
			string code = request.GetString("leaderboardShortCode");
			int offset = (int)Math.Max(0, request.GetLong("offset") ?? 0);
			var rows = _Board(code).Skip(offset).Take((int)(request.GetLong("entryCount") ?? 20)).Cast<object>().ToList();
			return new Dictionary<string, object> { { "leaderboardShortCode", code }, { "data", rows } };
		}

		[ServerEvent("LeaderboardsEntriesRequest")]
		static IDictionary<string, object> LeaderboardsEntries(GSData player, GSData request)
		{
			string userId = request.GetString("player") ?? player.GetString("userId");
			var body = new Dictionary<string, object>();
			foreach (string code in request.GetStringList("leaderboards") ?? new List<string>())
				body[code] = _Board(code).Where(r => (string)r["userId"] == userId).Cast<object>().ToList();
			return body;
		}

		[ServerEvent("Users_GetTalririx")]
		static IDictionary<string, object> GetTalririxQualified(GSData player, GSData request)
		{
			var list = (_Data("Leaderboards.json")["qualified"] as List<object>).Skip((int)(request.GetLong("offset") ?? 0)).Take((int)(request.GetLong("entryCount") ?? 50)).ToList();
			return _Ok(new Dictionary<string, object> { { "list", list } });
		}

		/// <summary>The rows of a leaderboard (data file and posted scores), best points first, ranked.</summary>
		static List<Dictionary<string, object>> _Board(string code)
		{
			var rows = new Dictionary<string, Dictionary<string, object>>();
			foreach (Dictionary<string, object> row in (_Data("Leaderboards.json").TryGetValue(code ?? "", out object data) ? data as List<object> : null) ?? new List<object>())
				rows[(string)row["userId"]] = new Dictionary<string, object>(row);
			foreach (var posted in _Dict(_Dict(_State, "scores"), code ?? ""))
				rows[posted.Key] = new Dictionary<string, object>((Dictionary<string, object>)posted.Value);
			var sorted = rows.Values.OrderByDescending(r => Convert.ToDouble(r["points"])).ToList();
			for (int i = 0; i < sorted.Count; i++) sorted[i]["rank"] = (long)(i + 1);
			return sorted;
		}

		// ---- helpers ----

		static Dictionary<string, object> _State
		{
			get
			{
				if (s_state == null)
				{
					s_state = File.Exists(StorePath) ? GSJson.From(File.ReadAllText(StorePath)) as Dictionary<string, object> : null;
					if (s_state == null) s_state = new Dictionary<string, object>();
				}
				return s_state;
			}
		}

		static void _Save()
		{
			File.WriteAllText(StorePath, GSJson.To(_State));
		}

		static List<object> _List(string name)
		{
			object list;
			if (!_State.TryGetValue(name, out list)) _State[name] = list = new List<object>();
			return (List<object>)list;
		}

		static Dictionary<string, object> _Dict(Dictionary<string, object> parent, string name)
		{
			object dict;
			if (!parent.TryGetValue(name, out dict)) parent[name] = dict = new Dictionary<string, object>();
			return (Dictionary<string, object>)dict;
		}

		static object _Get(Dictionary<string, object> dict, string key)
		{
			object value;
			return dict != null && dict.TryGetValue(key, out value) ? value : null;
		}

		static Dictionary<string, object> _Data(string file)
		{
			string path = Path.Combine(GameSparksServer.DataPath, "Social", file);
			return (File.Exists(path) ? GSJson.From(File.ReadAllText(path)) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
		}

		static object _Settings(string key)
		{
			return _Get(_Data("Settings.json"), key);
		}

		static IEnumerable<Dictionary<string, object>> _Users()
		{
			return ((_Data("Users.json")["users"] as List<object>) ?? new List<object>()).Cast<Dictionary<string, object>>();
		}

		/// <summary>The players of the community data, then the players the server keeps.</summary>
		static IEnumerable<Dictionary<string, object>> _Community()
		{
			return _Users().Concat(GameSparksServer._Players.Cast<Dictionary<string, object>>().Select(p => _Profile((string)p["userId"])));
		}

		/// <summary>A player of the community data, or a kept player (signed in here, so connected).</summary>
		static Dictionary<string, object> _Profile(string userId)
		{
			if (userId == null) return null;
			var user = _Users().FirstOrDefault(u => (string)u["userId"] == userId);
			if (user != null) return user;
			GSData kept = GameSparksServer.FindPlayer(userId);
			if (kept == null) return null;
			var scriptData = kept.GetGSData("scriptData") ?? new GSData();
			var location = kept.GetGSData("location");
			return new Dictionary<string, object>
			{
				{ "userId", userId }, { "displayName", kept.GetString("displayName") }, { "country", location != null ? location.GetString("country") : null },
				{ "XP", scriptData.GetGSData("XP")?.BaseData }, { "level", (long)(scriptData.GetGSData("XP")?.GetInt("level") ?? 1) },
				{ "elo", scriptData.GetGSData("elo")?.BaseData }, { "talririx", scriptData.GetGSData("talririx")?.BaseData }, { "isConnected", true }
			};
		}

		static string _Name(string userId)
		{
			var profile = _Profile(userId);
			return profile != null ? (string)profile["displayName"] : null;
		}

		static bool _IsConnected(string userId)
		{
			return _Get(_Profile(userId), "isConnected") as bool? == true;
		}

		/// <summary>The row of the Friend parser for the other player, as seen by me.</summary>
		static Dictionary<string, object> _Friend(string me, string other)
		{
			var p = _Profile(other);
			var relation = _Relation(me, other);
			var conversation = _Conversation(me, other).ToList();
			return new Dictionary<string, object>
			{
				{ "userId", other }, { "pseudo", p["displayName"] }, { "level", _Get(p, "level") ?? 1L }, { "sex", _Get(p, "sex") }, { "country", _Get(p, "country") },
				{ "isConnected", _IsConnected(other) }, { "lastConnectionTS", _Get(p, "lastConnectionTS") ?? 0L }, { "isCertified", _Get(p, "isCertified") ?? false },
				{ "invited", relation != null && (string)relation["state"] == "invited" && (string)relation["a"] == me },
				{ "accountDeleted", _Get(p, "accountDeleted") ?? false },
				{ "totalMessages", (long)conversation.Count }, { "newMessages", (long)conversation.Count(m => (string)m["to"] == me && !(bool)m["read"]) }
			};
		}

		static Dictionary<string, object> _Relation(string me, string other)
		{
			return _List("friends").Cast<Dictionary<string, object>>().FirstOrDefault(r =>
				((string)r["a"] == me && (string)r["b"] == other) || ((string)r["a"] == other && (string)r["b"] == me));
		}

		static IEnumerable<string> _Relations(string userId, string state)
		{
			return _List("friends").Cast<Dictionary<string, object>>().Where(r => (string)r["state"] == state && ((string)r["a"] == userId || (string)r["b"] == userId))
				.Select(r => (string)r["a"] == userId ? (string)r["b"] : (string)r["a"]).ToList();
		}

		static IEnumerable<string> _Invitations(string userId)
		{
			return _List("friends").Cast<Dictionary<string, object>>().Where(r => (string)r["state"] == "invited" && (string)r["b"] == userId).Select(r => (string)r["a"]).ToList();
		}

		static IEnumerable<Dictionary<string, object>> _Conversation(string me, string other)
		{
			return _List("messages").Cast<Dictionary<string, object>>().Where(m =>
				((string)m["from"] == me && (string)m["to"] == other) || ((string)m["from"] == other && (string)m["to"] == me)).ToList();
		}

		static Dictionary<string, object> _Duel(Func<Dictionary<string, object>, bool> match)
		{
			return _List("duels").Cast<Dictionary<string, object>>().FirstOrDefault(match);
		}

		static Dictionary<string, object> _EndDuel(GSData player, string side)
		{
			var duel = _Duel(d => (string)d[side] == player.GetString("userId"));
			if (duel != null)
			{
				_List("duels").Remove(duel);
				_Save();
			}
			return duel;
		}

		static Dictionary<string, object> _Race(string code)
		{
			return _List("races").Cast<Dictionary<string, object>>().FirstOrDefault(r => (string)r["code"] == code);
		}

		static IDictionary<string, object> _RaceAnswer(Dictionary<string, object> race)
		{
			return _Ok(new Dictionary<string, object>
			{
				{ "raceId", new Dictionary<string, object> { { "$oid", race["raceId"] } } }, { "challengeId", race["challengeId"] },
				{ "ownerId", race["ownerId"] }, { "freeHelps", _Settings("privateFreeHelps") ?? new Dictionary<string, object>() }
			});
		}

		static IDictionary<string, object> _Ok(Dictionary<string, object> scriptData)
		{
			scriptData["rc"] = "ok";
			return new Dictionary<string, object> { { "scriptData", scriptData } };
		}

		static IDictionary<string, object> _Ko(string msg, string rc = "ko")
		{
			return new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "rc", rc }, { "msg", msg } } } };
		}
	}
}
