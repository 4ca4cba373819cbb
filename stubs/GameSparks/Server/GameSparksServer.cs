// Stand-in for the GameSparks backend (a hosted service, not reachable here): an in-process server behind
// the SDK stand-in. It keeps players for real (device sign-in, registration, user name/password sign-in,
// account details, change of details), saved as plain JSON under Application.persistentDataPath; answers
// each LogEvent key with a handler a test sets, else with its own script for the keys where it keeps the
// player's state ([ServerEvent] methods), else with the plain data file <DataPath>/<eventKey>.json;
// answers its callback scripts (https://live.gamesparks.net/callback/<key>/<credential>/<secret>/) with the
// [ServerEvent] script named by the credential; and pushes messages (ScriptMessage, ...) to the client when
// a test asks. It decides no game outcome.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace GameSparks.Server
{
	/// <summary>Marks a static method (GSData player, GSData request) → response body as the server's
	/// script for a LogEvent key or a request class.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ServerEventAttribute : Attribute
	{
		public readonly string Key;
		public ServerEventAttribute(string key) { Key = key; }
	}

	public static class GameSparksServer
	{
		/// <summary>Answers one request: player is the signed-in player (null if none), request its JSON
		/// fields. Returns the response fields, e.g. {"scriptData":{...}} or {"error":{...}}.</summary>
		public delegate IDictionary<string, object> Handler(GSData player, GSData request);

		/// <summary>Folder of the data files (default: GameSparks/Data next to the program).</summary>
		public static string DataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "GameSparks", "Data");

		/// <summary>The file that keeps the players.</summary>
		public static string StorePath { get { return Path.Combine(Application.persistentDataPath, "gamesparks-players.json"); } }

		static Dictionary<string, object> s_store;
		static readonly Dictionary<string, Handler> s_handlers = new Dictionary<string, Handler>();
		static readonly List<KeyValuePair<string, string>> s_outbox = new List<KeyValuePair<string, string>>();
		static long s_messageCount;

		static GameSparksServer()
		{
			WebHost.Servers["live.gamesparks.net"] = _Callback;
			EngineLoop.OnReset += () =>
			{
				s_store = null;
				s_handlers.Clear();
				s_outbox.Clear();
			};
		}

		/// <summary>Sets a test's handler of a LogEvent key (it comes before the server's own script), or of a request class without its dot (e.g.
		/// "LeaderboardDataRequest"); null removes it.</summary>
		public static void SetHandler(string key, Handler handler)
		{
			if (handler == null) s_handlers.Remove(key);
			else s_handlers[key] = handler;
		}

		/// <summary>Pushes a ScriptMessage {extCode, data} to the client (to one player if playerId is set).</summary>
		public static void Push(string extCode, IDictionary<string, object> data, string playerId = null)
		{
			PushMessage("ScriptMessage", new Dictionary<string, object> { { "extCode", extCode }, { "data", data }, { "notification", true } }, playerId);
		}

		/// <summary>Pushes any message class (e.g. "SessionTerminatedMessage") with the given fields.</summary>
		public static void PushMessage(string messageClass, IDictionary<string, object> fields, string playerId = null)
		{
			var message = new Dictionary<string, object>(fields ?? new Dictionary<string, object>());
			message["@class"] = "." + messageClass;
			message["messageId"] = (++s_messageCount).ToString("x24");
			if (playerId != null) message["playerId"] = playerId;
			s_outbox.Add(new KeyValuePair<string, string>(playerId, GSJson.To(message)));
		}

		/// <summary>The kept player (a live view: edit BaseData, then Save), or null.</summary>
		public static GSData FindPlayer(string userId)
		{
			Dictionary<string, object> player = _Find("userId", userId);
			return player != null ? new GSData(player) : null;
		}

		public static void Save()
		{
			File.WriteAllText(StorePath, GSJson.To(_Store));
		}

		// ---- the client's side of the connection ----

		internal static string Connect(string authToken)
		{
			Dictionary<string, object> player = _Find("authToken", authToken);
			return player != null ? (string)player["userId"] : null;
		}

		internal static List<string> TakeMessages(string userId)
		{
			var messages = new List<string>();
			foreach (var m in s_outbox)
			{
				if (m.Key == null || m.Key == userId) messages.Add(m.Value);
			}
			s_outbox.Clear();
			return messages;
		}

		internal static string Handle(string requestJson, string authToken)
		{
			var request = GSJson.From(requestJson) as Dictionary<string, object> ?? new Dictionary<string, object>();
			string requestClass = (request.ContainsKey("@class") ? request["@class"] as string ?? "" : "").TrimStart('.');
			Dictionary<string, object> player = _Find("authToken", authToken);

			IDictionary<string, object> body;
			if (requestClass == "DeviceAuthenticationRequest") body = _DeviceAuthentication(request);
			else if (requestClass == "AuthenticationRequest") body = _Authentication(request);
			else if (requestClass == "RegistrationRequest") body = _Registration(request);
			else if (player == null) body = _Error("authentication", "NOTAUTHORIZED");
			else if (requestClass == "AccountDetailsRequest") body = _AccountDetails(player);
			else if (requestClass == "ChangeUserDetailsRequest") body = _ChangeUserDetails(player, request);
			else if (requestClass == "PushRegistrationRequest") body = _PushRegistration(player, request);
			else body = _Answer(requestClass == "LogEventRequest" ? request["eventKey"] as string : requestClass, requestClass, player, request);

			var response = new Dictionary<string, object>(body);
			response["@class"] = "." + _ResponseClass(requestClass);
			response["requestId"] = request.ContainsKey("requestId") ? request["requestId"] : null;
			return GSJson.To(response);
		}

		static string _ResponseClass(string requestClass)
		{
			if (requestClass == "DeviceAuthenticationRequest") return "AuthenticationResponse";
			if (requestClass == "GooglePlayBuyGoodsRequest" || requestClass == "IOSBuyGoodsRequest") return "BuyVirtualGoodResponse";
			return requestClass.Replace("Request", "Response");
		}

		// ---- events and other requests: a test's handler, else a data file ----

		/// <summary>What the server answers to an event for this player (a test's handler, its script or its data
		/// file), as its other scripts read it.</summary>
		internal static IDictionary<string, object> Answer(string eventKey, GSData player)
		{
			return _Answer(eventKey, "LogEventRequest", (Dictionary<string, object>)player.BaseData, new Dictionary<string, object> { { "eventKey", eventKey } });
		}

		static IDictionary<string, object> _Answer(string key, string requestClass, Dictionary<string, object> player, Dictionary<string, object> request)
		{
			Handler handler;
			if (key != null && (s_handlers.TryGetValue(key, out handler) || _BuiltIn.TryGetValue(key, out handler)))
			{
				try
				{
					return handler(new GSData(player), new GSData(request)) ?? new Dictionary<string, object>();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					return _Error("script", e.Message);
				}
			}
			// A purchase without a script (Events.Marina checks Google Play ones) is paid only when a test's own handler says so.
			if (requestClass == "GooglePlayBuyGoodsRequest" || requestClass == "IOSBuyGoodsRequest") return _Error("verificationError", "UNPAID");

			string file = key != null && key.Length > 0 && key.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !key.Contains("..") ? Path.Combine(DataPath, key + ".json") : null;
			if (file == null || !File.Exists(file)) return _Error(requestClass == "LogEventRequest" ? "eventKey" : "request", "UNKNOWN");
			return GSJson.From(File.ReadAllText(file)) as Dictionary<string, object> ?? _Error("script", "INVALID_DATA");
		}

		/// <summary>The server's own event scripts: static methods marked [ServerEvent] in this assembly.</summary>
		static Dictionary<string, Handler> _BuiltIn
		{
			get
			{
				if (s_builtIn == null)
				{
					s_builtIn = new Dictionary<string, Handler>();
					foreach (var type in typeof(GameSparksServer).Assembly.GetTypes())
						foreach (var m in type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
							foreach (ServerEventAttribute a in m.GetCustomAttributes(typeof(ServerEventAttribute), false))
								s_builtIn[a.Key] = (Handler)Delegate.CreateDelegate(typeof(Handler), m);
				}
				return s_builtIn;
			}
		}
		static Dictionary<string, Handler> s_builtIn;

		static IDictionary<string, object> _Error(string key, string value)
		{
			return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { key, value } } } };
		}

		// ---- players ----

		/// <summary>A callback script: request = the query's fields, no player; null (the web folder answers)
		/// without a script.</summary>
		static string _Callback(Uri uri)
		{
			string[] path = uri.AbsolutePath.Trim('/').Split('/');
			Handler handler;
			if (path.Length < 3 || path[0] != "callback" || !_BuiltIn.TryGetValue(path[2], out handler)) return null;
			var request = new Dictionary<string, object>();
			foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int i = pair.IndexOf('=');
				if (i > 0) request[Uri.UnescapeDataString(pair.Substring(0, i))] = Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
			}
			return GSJson.To(handler(null, new GSData(request)));
		}

		static Dictionary<string, object> _Store
		{
			get
			{
				if (s_store == null)
				{
					s_store = File.Exists(StorePath) ? GSJson.From(File.ReadAllText(StorePath)) as Dictionary<string, object> : null;
					if (s_store == null) s_store = new Dictionary<string, object> { { "nextId", 1L }, { "players", new List<object>() } };
				}
				return s_store;
			}
		}

		internal static List<object> _Players { get { return (List<object>)_Store["players"]; } }

		internal static Dictionary<string, object> _Find(string field, string value)
		{
			if (string.IsNullOrEmpty(value)) return null;
			foreach (Dictionary<string, object> player in _Players)
			{
				object v;
				if (player.TryGetValue(field, out v) && value.Equals(v)) return player;
			}
			return null;
		}

		static Dictionary<string, object> _NewPlayer(string displayName)
		{
			long id = (long)_Store["nextId"];
			_Store["nextId"] = id + 1;

			string templateFile = Path.Combine(DataPath, "NewPlayer.json");
			var template = File.Exists(templateFile) ? GSJson.From(File.ReadAllText(templateFile)) as Dictionary<string, object> : null;
			var player = template ?? new Dictionary<string, object>();
			foreach (string key in new[] { "currencies", "virtualGoods", "location", "scriptData" })
			{
				if (!(player.ContainsKey(key) && player[key] is Dictionary<string, object>)) player[key] = new Dictionary<string, object>();
			}
			player["userId"] = id.ToString("x24");
			player["displayName"] = displayName ?? "Guest" + id;
			((Dictionary<string, object>)player["scriptData"])["created"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			_Players.Add(player);
			return player;
		}

		static IDictionary<string, object> _SignedIn(Dictionary<string, object> player, bool newPlayer)
		{
			player["authToken"] = Guid.NewGuid().ToString("N");
			Save();
			return new Dictionary<string, object>
			{
				{ "authToken", player["authToken"] },
				{ "displayName", player["displayName"] },
				{ "newPlayer", newPlayer },
				{ "userId", player["userId"] }
			};
		}

		static string _Hash(string salt, string password)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password)));
			}
		}

		internal static void _SetPassword(Dictionary<string, object> player, string password)
		{
			string salt = Guid.NewGuid().ToString("N");
			player["salt"] = salt;
			player["password"] = _Hash(salt, password);
		}

		internal static bool _CheckPassword(Dictionary<string, object> player, string password)
		{
			return player.ContainsKey("password") && password != null && _Hash((string)player["salt"], password) == (string)player["password"];
		}

		static IDictionary<string, object> _DeviceAuthentication(Dictionary<string, object> request)
		{
			string deviceId = request.ContainsKey("deviceId") ? request["deviceId"] as string : null;
			if (string.IsNullOrEmpty(deviceId)) return _Error("deviceId", "REQUIRED");
			Dictionary<string, object> player = _Find("deviceId", deviceId);
			bool newPlayer = player == null;
			if (newPlayer)
			{
				player = _NewPlayer(null);
				player["deviceId"] = deviceId;
			}
			return _SignedIn(player, newPlayer);
		}

		static IDictionary<string, object> _Authentication(Dictionary<string, object> request)
		{
			Dictionary<string, object> player = _Find("userName", request.ContainsKey("userName") ? request["userName"] as string : null);
			if (player == null || !_CheckPassword(player, request.ContainsKey("password") ? request["password"] as string : null))
			{
				return _Error("DETAILS", "UNRECOGNISED");
			}
			return _SignedIn(player, false);
		}

		static IDictionary<string, object> _Registration(Dictionary<string, object> request)
		{
			string userName = request.ContainsKey("userName") ? request["userName"] as string : null;
			string password = request.ContainsKey("password") ? request["password"] as string : null;
			if (string.IsNullOrEmpty(userName)) return _Error("USERNAME", "REQUIRED");
			if (string.IsNullOrEmpty(password)) return _Error("PASSWORD", "REQUIRED");
			if (_Find("userName", userName) != null) return _Error("USERNAME", "TAKEN");

			Dictionary<string, object> player = _NewPlayer(request.ContainsKey("displayName") ? request["displayName"] as string : null);
			player["userName"] = userName;
			_SetPassword(player, password);
			return _SignedIn(player, true);
		}

		static IDictionary<string, object> _AccountDetails(Dictionary<string, object> player)
		{
			var scriptData = new Dictionary<string, object>((Dictionary<string, object>)player["scriptData"]);
			scriptData["now"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			return new Dictionary<string, object>
			{
				{ "achievements", new List<object>() },
				{ "currencies", player["currencies"] },
				{ "displayName", player["displayName"] },
				{ "externalIds", new Dictionary<string, object>() },
				{ "location", player["location"] },
				{ "scriptData", scriptData },
				{ "userId", player["userId"] },
				{ "virtualGoods", player["virtualGoods"] }
			};
		}

		static IDictionary<string, object> _ChangeUserDetails(Dictionary<string, object> player, Dictionary<string, object> request)
		{
			string newPassword = request.ContainsKey("newPassword") ? request["newPassword"] as string : null;
			if (newPassword != null && player.ContainsKey("password") && !_CheckPassword(player, request.ContainsKey("oldPassword") ? request["oldPassword"] as string : null))
			{
				return _Error("DETAILS", "UNRECOGNISED");
			}
			if (newPassword != null) _SetPassword(player, newPassword);
			if (request.ContainsKey("displayName") && request["displayName"] is string) player["displayName"] = request["displayName"];
			Save();
			return new Dictionary<string, object>();
		}

		static IDictionary<string, object> _PushRegistration(Dictionary<string, object> player, Dictionary<string, object> request)
		{
			player["pushId"] = request.ContainsKey("pushId") ? request["pushId"] : null;
			player["pushRegistrationId"] = Guid.NewGuid().ToString("N");
			Save();
			return new Dictionary<string, object> { { "registrationId", player["pushRegistrationId"] } };
		}
	}
}
