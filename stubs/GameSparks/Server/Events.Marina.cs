// Stand-in for the GameSparks backend (a hosted service, not reachable here): the cloud scripts of the shop,
// can, boat, decoration and challenge events. They keep the player's balance, boats (levels, upgrade),
// decorations, can slots, race tickets and free helps in the player's scriptData, as the account details give
// them to the client, with the prices, durations and can contents of the server's own data
// (Game_GetServerSettings.json, Shop_GetItems.json, Challenge_GetList.json). A purchase the balance cannot
// pay is refused (rc ERR115); a purchase with money is credited only for a receipt the store stand-in
// delivered (so paid by a test's own call), and only once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Core;
using UnityEngine.Purchasing;

namespace GameSparks.Server
{
	public static class MarinaEvents
	{
		static readonly string[] s_helps = { "longLaylines", "timeToLine", "windShadow", "autoBestVmg", "improved2dView" };

		static long _Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

		static IDictionary<string, object> _Ok(params object[] pairs)
		{
			var scriptData = new Dictionary<string, object> { { "rc", "ok" } };
			for (int i = 0; i + 1 < pairs.Length; i += 2) scriptData[(string)pairs[i]] = pairs[i + 1];
			GameSparksServer.Save();
			return new Dictionary<string, object> { { "scriptData", scriptData } };
		}

		static IDictionary<string, object> _Rc(string rc, string msg)
		{
			return new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "rc", rc }, { "msg", msg } } } };
		}

		static IDictionary<string, object> _NotEnough(string currency)
		{
			return _Rc("ERR115", "Not enough " + currency);
		}

		static long _Num(object value)
		{
			return value == null ? 0 : (long)Math.Round(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
		}

		static Dictionary<string, object> _Dict(IDictionary<string, object> parent, string key)
		{
			object value;
			if (!parent.TryGetValue(key, out value) || !(value is Dictionary<string, object>)) parent[key] = value = new Dictionary<string, object>();
			return (Dictionary<string, object>)value;
		}

		static List<object> _List(IDictionary<string, object> parent, string key)
		{
			object value;
			if (!parent.TryGetValue(key, out value) || !(value is List<object>)) parent[key] = value = new List<object>();
			return (List<object>)value;
		}

		static Dictionary<string, object> _ScriptData(GSData player)
		{
			return _Dict(player.BaseData, "scriptData");
		}

		/// <summary>The player's balance (credits, gold, tokens, stickers).</summary>
		static Dictionary<string, object> _Balance(GSData player)
		{
			var balance = _Dict(_ScriptData(player), "balance");
			foreach (string c in new[] { "credits", "gold", "tokens", "stickers" }) balance[c] = _Num(balance.TryGetValue(c, out object v) ? v : null);
			return balance;
		}

		/// <summary>Takes the amount from the balance, or false when it cannot be paid.</summary>
		static bool _Pay(Dictionary<string, object> balance, string currency, long amount)
		{
			if ((long)balance[currency] < amount) return false;
			balance[currency] = (long)balance[currency] - amount;
			return true;
		}

		static Dictionary<string, object> _Data(string eventKey)
		{
			string file = Path.Combine(GameSparksServer.DataPath, eventKey + ".json");
			var root = File.Exists(file) ? GSJson.From(File.ReadAllText(file)) as Dictionary<string, object> : null;
			return root != null && root.ContainsKey("scriptData") ? (Dictionary<string, object>)root["scriptData"] : new Dictionary<string, object>();
		}

		static Dictionary<string, object> _Settings { get { return _Dict(_Data("Game_GetServerSettings"), "serverSettings"); } }

		static Dictionary<string, object> _Find(IDictionary<string, object> parent, string listKey, Func<Dictionary<string, object>, bool> match)
		{
			return _List(parent, listKey).OfType<Dictionary<string, object>>().FirstOrDefault(match);
		}

		/// <summary>The price in credits of so many minutes skipped: the slot (minutes) at or under them.</summary>
		static long _SpeedUpPrice(double minutes)
		{
			var speedUp = _Dict(_Settings, "speedUp");
			List<object> slots = _List(speedUp, "slots"), prices = _List(speedUp, "prices");
			int index = slots.Count - 1;
			while (index > 0 && _Num(slots[index]) > minutes) index--;
			return index < 0 ? 0 : _Num(prices[index]);
		}

		/// <summary>A challenge of the list the server gives this player.</summary>
		static Dictionary<string, object> _Challenge(GSData player, long id)
		{
			var list = GameSparksServer.Answer("Challenge_GetList", player);
			var scriptData = list.TryGetValue("scriptData", out object data) ? data as Dictionary<string, object> : null;
			return scriptData != null ? _Find(scriptData, "challenges", c => _Num(c["_id"]) == id) : null;
		}

		/// <summary>The challenges of the server's data; those the player holds a ticket for show it bought.</summary>
		[ServerEvent("Challenge_GetList")]
		static IDictionary<string, object> GetChallenges(GSData player, GSData request)
		{
			var list = _Data("Challenge_GetList");
			var tickets = _List(_ScriptData(player), "raceTickets").Select(_Num).ToList();
			foreach (var challenge in _List(list, "challenges").OfType<Dictionary<string, object>>().Where(c => tickets.Contains(_Num(c["_id"]))))
			{
				challenge["ticketBought"] = true;
				challenge["nextRacePrice"] = 0L;
			}
			return new Dictionary<string, object> { { "scriptData", list } };
		}

		// ---- shop ----

		[ServerEvent("Shop_BuyCan")]
		static IDictionary<string, object> BuyCurrency(GSData player, GSData request)
		{
			string code = request.GetString("code");
			var pack = _Find(_Data("Shop_GetItems"), "packs", p => code != null && code.Equals(p["code"]));
			string type = pack != null ? pack["type"] as string : null;
			if (type != "gold" && type != "tokens" && type != "stickers") return _Rc("ko", "Unknown pack " + code);
			var balance = _Balance(player);
			if (!_Pay(balance, "credits", _Num(pack["price"]))) return _NotEnough("credits");
			balance[type] = (long)balance[type] + _Num(pack["nb"]);
			return _Ok("code", code, "balance", balance);
		}

		[ServerEvent("Game_buyRace")]
		static IDictionary<string, object> BuyRace(GSData player, GSData request)
		{
			long id = request.GetLong("challengeId") ?? 0;
			var challenge = _Challenge(player, id);
			long price = challenge != null && challenge.ContainsKey("nextRacePrice") ? _Num(challenge["nextRacePrice"]) : 0;
			if (price <= 0) return _Rc("ko", "No ticket to buy for " + id);
			var balance = _Balance(player);
			if (!_Pay(balance, "credits", price)) return _NotEnough("credits");
			_List(_ScriptData(player), "raceTickets").Add(id);
			return _Ok("balance", balance);
		}

		/// <summary>Google's check of a purchase: the signed data and signature must be those of a receipt the
		/// store delivered, not verified before; the credits pack of its product is added.</summary>
		[ServerEvent("GooglePlayBuyGoodsRequest")]
		static IDictionary<string, object> VerifyGooglePlay(GSData player, GSData request)
		{
			string signature = request.GetString("signature"), signedData = request.GetString("signedData");
			bool delivered = FakeStore.DeliveredReceipts.Any(r =>
			{
				var receipt = GSJson.From(r) as Dictionary<string, object>;
				var payload = receipt != null && receipt.TryGetValue("Payload", out object p) ? GSJson.From(p as string ?? "") as Dictionary<string, object> : null;
				return payload != null && signedData != null && signedData.Equals(payload["json"]) && signature != null && signature.Equals(payload["signature"]);
			});
			var purchases = _List(_ScriptData(player), "purchases");
			if (!delivered || purchases.Contains(signature))
				return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "verificationError", delivered ? "ALREADY_VERIFIED" : "INVALID_SIGNATURE" } } } };

			string productId = (GSJson.From(signedData) as Dictionary<string, object>)?["productId"] as string;
			var pack = _Find(_Data("Shop_GetItems"), "creditsPacks", p => productId != null && productId.Equals(p["productId"]));
			if (pack == null) return _Rc("ko", "Unknown product " + productId);
			purchases.Add(signature);
			var balance = _Balance(player);
			balance["credits"] = (long)balance["credits"] + _Num(pack["nbCredits"]);
			return _Ok("code", pack["code"], "productId", productId, "balance", balance);
		}

		/// <summary>Keeps the helps the server gives free for the player's next race (a challenge, a duel, a
		/// private race), for Game_buyHelps.</summary>
		internal static void KeepFreeHelps(GSData player, object freeHelps)
		{
			if (player == null) return;
			_ScriptData(player)["freeHelps"] = freeHelps ?? new Dictionary<string, object>();
			GameSparksServer.Save();
		}

		/// <summary>Access to a challenge's room: a challenge of the server's list, with its password if it has
		/// one (ERR102 otherwise); the helps it gives free are kept.</summary>
		[ServerEvent("Challenge_CheckAccess")]
		static IDictionary<string, object> CheckAccess(GSData player, GSData request)
		{
			var challenge = _Challenge(player, request.GetLong("challengeId") ?? -1);
			if (challenge == null) return _Rc("ko", "Unknown challenge");
			object password;
			if (_Dict(challenge, "config").TryGetValue("password", out password) && password != null && password.ToString() != request.GetString("password"))
				return _Rc("ERR102", "Wrong password");
			var free = _Dict(challenge, "freeHelps");
			KeepFreeHelps(player, free);
			return _Ok("freeHelps", free);
		}

		/// <summary>Helps for the next race: a token for each one asked for that is not free (the free ones the
		/// server granted are kept in scriptData.freeHelps); with one free, all five cost three.</summary>
		[ServerEvent("Game_buyHelps")]
		static IDictionary<string, object> BuyHelps(GSData player, GSData request)
		{
			var free = _Dict(_ScriptData(player), "freeHelps");
			// a help is free when its value is a number above 0, as the client reads it
			Func<string, bool> isFree = h => free.TryGetValue(h, out object f) && f != null && double.TryParse(f.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) && v > 0;
			int numFree = s_helps.Count(isFree);
			long count = s_helps.Count(h => (request.GetLong(h) ?? 0) == 1 && !isFree(h));
			if (numFree == 1 && count == 4) count = 3;
			var balance = _Balance(player);
			if (!_Pay(balance, "tokens", count))
				return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "tokens", "NOT_ENOUGH" } } } };
			return _Ok("balance", balance);
		}

		// ---- cans ----

		static Dictionary<string, object> _Slot(GSData player, GSData request)
		{
			var slots = _List(_ScriptData(player), "slots");
			long slot = request.GetLong("slotId") ?? -1;
			var can = slot >= 0 && slot < slots.Count ? slots[(int)slot] as Dictionary<string, object> : null;
			return can != null && can.ContainsKey("canId") ? can : null;
		}

		/// <summary>Starts unlocking a can: it is ready "time" hours later. One can unlocks at a time.</summary>
		[ServerEvent("Can_Start")]
		static IDictionary<string, object> StartCan(GSData player, GSData request)
		{
			var can = _Slot(player, request);
			if (can == null || can.ContainsKey("ts")) return _Rc("ko", "No locked can in this slot");
			if (_List(_ScriptData(player), "slots").OfType<Dictionary<string, object>>().Any(s => s.ContainsKey("ts") && _Num(s["ts"]) > _Now))
				return _Rc("ko", "A can is already unlocking");
			can["ts"] = _Now + _Num(can.TryGetValue("time", out object hours) ? hours : null) * 3600000L;
			return _Ok();
		}

		/// <summary>Opens a can: free once unlocked, else for the speed-up price of the time left. The gains are
		/// the can's contents in the settings (canMax).</summary>
		[ServerEvent("Can_Open")]
		static IDictionary<string, object> OpenCan(GSData player, GSData request)
		{
			var can = _Slot(player, request);
			if (can == null) return _Rc("ko", "No can in this slot");
			double minutes = can.ContainsKey("ts") ? (_Num(can["ts"]) - _Now) / 60000d : _Num(can.TryGetValue("time", out object hours) ? hours : null) * 60d;
			var balance = _Balance(player);
			if (minutes > 0 && !_Pay(balance, "credits", _SpeedUpPrice(minutes))) return _NotEnough("credits");

			var wins = new Dictionary<string, object>();
			var contents = _Dict(_Dict(_Settings, "canMax"), can["canId"] as string ?? "");
			foreach (string c in new[] { "credits", "gold", "tokens", "stickers" })
			{
				wins[c] = _Num(contents.TryGetValue(c, out object n) ? n : null);
				balance[c] = (long)balance[c] + (long)wins[c];
			}
			can.Clear();
			return _Ok("wins", wins, "balance", balance);
		}

		// ---- boats ----

		static Dictionary<string, object> _Boat(GSData player, GSData request)
		{
			long id = request.GetLong("boatId") ?? 0;
			return _Find(_ScriptData(player), "boats", b => b["_id"] is Dictionary<string, object> i && _Num(i["boatId"]) == id);
		}

		/// <summary>start: pays the gold of the boat's level and starts the timer; speedUp: pays the credits of
		/// the time left and ends it; end: ends it once its time is up. Ending raises the stat and the level.</summary>
		[ServerEvent("Boat_upgrade")]
		static IDictionary<string, object> UpgradeBoat(GSData player, GSData request)
		{
			var boat = _Boat(player, request);
			if (boat == null) return _Rc("ko", "Unknown boat");
			var balance = _Balance(player);
			var upgrades = _Dict(_Settings, "upgrades");
			string type = request.GetString("type"), stat = request.GetString("characteristic");
			var upgrade = boat.TryGetValue("upgrade", out object u) ? u as Dictionary<string, object> : null;

			if (type == "start")
			{
				int level = (int)_Num(boat.TryGetValue("level", out object l) ? l : null);
				List<object> gold = _List(upgrades, "gold"), duration = _List(upgrades, "duration");
				if (upgrade != null || _List(_ScriptData(player), "boats").OfType<Dictionary<string, object>>().Any(b => b.ContainsKey("upgrade")))
					return _Rc("ko", "A boat is already upgrading");
				if ((stat != "upwindLevel" && stat != "downwindLevel" && stat != "manoeuvrabilityLevel") || level >= _Num(upgrades["maxLevel"]) || level >= gold.Count || level >= duration.Count)
					return _Rc("ko", "No upgrade");
				if (!_Pay(balance, "gold", _Num(gold[level]))) return _NotEnough("gold");
				boat["status"] = "upgrading";
				boat["upgrade"] = upgrade = new Dictionary<string, object> { { "characteristic", stat }, { "start", _Now }, { "duration", _Num(duration[level]) * 60000L } };
				return _Ok("upgrade", upgrade, "balance", balance);
			}
			if (upgrade == null) return _Rc("ko", "No upgrade running");
			long left = _Num(upgrade["start"]) + _Num(upgrade["duration"]) - _Now;
			if (type == "speedUp" && left > 0 && !_Pay(balance, "credits", _SpeedUpPrice(left / 60000d))) return _NotEnough("credits");
			if (type != "speedUp" && (type != "end" || left > 0)) return _Rc("ko", "The upgrade is not finished");

			stat = (string)upgrade["characteristic"];
			boat[stat] = _Num(boat.TryGetValue(stat, out object s) ? s : null) + 1;
			boat["level"] = _Num(boat.TryGetValue("level", out object lv) ? lv : null) + 1;
			boat["status"] = "ready";
			boat.Remove("upgrade");
			return _Ok("characteristic", stat, "balance", balance);
		}

		[ServerEvent("Boat_SelectColor")]
		static IDictionary<string, object> SelectColor(GSData player, GSData request)
		{
			return _Select(player, request, "colorId", "colors", "selectedColor");
		}

		[ServerEvent("Boat_SelectLogo")]
		static IDictionary<string, object> SelectLogo(GSData player, GSData request)
		{
			return _Select(player, request, "logoId", "logos", "selectedLogo");
		}

		/// <summary>Selects a decoration of the boat, buying it with stickers first when the boat lacks it.</summary>
		static IDictionary<string, object> _Select(GSData player, GSData request, string idKey, string listKey, string selectedKey)
		{
			var boat = _Boat(player, request);
			string id = request.GetString(idKey);
			var decoration = _Find(_Settings, listKey, d => id != null && id.Equals(d["_id"]));
			if (boat == null || decoration == null) return _Rc("ko", "Unknown boat or decoration");
			var balance = _Balance(player);
			var owned = _List(boat, listKey);
			if (!owned.Contains(id))
			{
				if (!_Pay(balance, "stickers", _Num(decoration["stickerPrice"]))) return _NotEnough("stickers");
				owned.Add(id);
			}
			boat[selectedKey] = id;
			return _Ok("boatId", request.GetLong("boatId"), idKey, id, "balance", balance);
		}
	}
}
