// Stand-in for the GameSparks backend (a hosted service, not reachable here): the cloud scripts of the
// account events, which keep what the player changes. A sign-up by e-mail gives the player temporary
// credentials (tempUserInfos, a password sent by mail); signing in with them, or sending them back with a
// nickname, makes the account (user name = e-mail, additionalInfos). Mails the server sends are kept in
// SentMails; they reach no one.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Server
{
	public static class AccountEvents
	{
		/// <summary>The mails sent: (address, text).</summary>
		public static readonly List<KeyValuePair<string, string>> SentMails = new List<KeyValuePair<string, string>>();

		static readonly string[] s_profileKeys = { "surname", "firstName", "zipCode", "city", "cellphoneCode", "cellphoneNumber", "birthDate", "sailorID" };
		static readonly System.Random s_random = new System.Random();

		static AccountEvents()
		{
			EngineLoop.OnReset += SentMails.Clear;
		}

		static IDictionary<string, object> _Ok(string key = null, object value = null)
		{
			var scriptData = new Dictionary<string, object> { { "rc", "ok" } };
			if (key != null) scriptData[key] = value;
			return new Dictionary<string, object> { { "scriptData", scriptData } };
		}

		static IDictionary<string, object> _Rc(string rc)
		{
			return new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "rc", rc } } } };
		}

		static Dictionary<string, object> _ScriptData(GSData player)
		{
			return (Dictionary<string, object>)player.BaseData["scriptData"];
		}

		static bool _IsEmail(string email)
		{
			return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		static bool _IsRegistered(GSData player)
		{
			return player.BaseData.ContainsKey("userName");
		}

		static Dictionary<string, object> _WithTempEmail(string email)
		{
			foreach (Dictionary<string, object> p in GameSparksServer._Players)
			{
				var temp = ((Dictionary<string, object>)p["scriptData"]).TryGetValue("tempUserInfos", out object t) ? t as Dictionary<string, object> : null;
				if (temp != null && email.Equals(temp["email"])) return p;
			}
			return null;
		}

		static string _NewPassword()
		{
			const string chars = "abcdefghjkmnpqrstuvwxyz23456789";
			var password = new char[8];
			for (int i = 0; i < password.Length; i++) password[i] = chars[s_random.Next(chars.Length)];
			return new string(password);
		}

		/// <summary>Temporary credentials become the account: the e-mail is its user name.</summary>
		static void _Register(Dictionary<string, object> player, string email, string password)
		{
			var scriptData = (Dictionary<string, object>)player["scriptData"];
			scriptData.Remove("tempUserInfos");
			player.Remove("tempPassword");
			player["userName"] = email;
			GameSparksServer._SetPassword(player, password);
			scriptData["additionalInfos"] = new Dictionary<string, object> { { "email", email } };
		}

		/// <summary>Sign-up by e-mail (or its resend): temporary credentials on the player, the password by mail.</summary>
		[ServerEvent("User_SendPasswordEmail")]
		static IDictionary<string, object> SendPasswordEmail(GSData player, GSData request)
		{
			string email = request.GetString("email");
			if (!_IsEmail(email)) return _Rc("ERR103");
			if (GameSparksServer._Find("userName", email) != null) return _Rc("ERR105");

			Dictionary<string, object> holder = _WithTempEmail(email);
			if (holder == null)
			{
				holder = (Dictionary<string, object>)player.BaseData;
				((Dictionary<string, object>)holder["scriptData"])["tempUserInfos"] = new Dictionary<string, object> { { "email", email } };
				holder["tempPassword"] = _NewPassword();
			}
			SentMails.Add(new KeyValuePair<string, string>(email, "[" + request.GetString("languageCode") + "] password: " + holder["tempPassword"]));
			GameSparksServer.Save();
			return _Ok();
		}

		/// <summary>Checks an e-mail and password: a registered account → Authenticate; temporary credentials
		/// make the account, whose player then picks a nickname → SwitchToNickname.</summary>
		[ServerEvent("User_SignIn")]
		static IDictionary<string, object> SignIn(GSData player, GSData request)
		{
			string email = request.GetString("email");
			string password = request.GetString("password");
			Dictionary<string, object> account = GameSparksServer._Find("userName", email);
			if (account != null) return GameSparksServer._CheckPassword(account, password) ? _Ok("result", "Authenticate") : _Rc("ERR106");

			account = email != null ? _WithTempEmail(email) : null;
			if (account == null || !Equals(account["tempPassword"], password)) return _Rc("ERR106");
			_Register(account, email, password);
			GameSparksServer.Save();
			return _Ok("result", "SwitchToNickname");
		}

		/// <summary>Keeps the player's infos: language, school level, country, sex, rules, nickname (the old one is
		/// kept), the profile fields of a registered player; the e-mail and password of temporary credentials
		/// make the account.</summary>
		[ServerEvent("User_SetInfos")]
		static IDictionary<string, object> SetInfos(GSData player, GSData request)
		{
			GSData infos = request.GetGSData("userInfos") ?? new GSData();
			Dictionary<string, object> scriptData = _ScriptData(player);

			string email = infos.GetString("email");
			if (email != null && ((object)_WithTempEmail(email) != player.BaseData || !Equals(player.BaseData["tempPassword"], infos.GetString("password"))))
			{
				return _Rc("ERR106");
			}

			string name = infos.GetString("dispName");
			if (name != null && name != player.GetString("displayName"))
			{
				foreach (Dictionary<string, object> p in GameSparksServer._Players)
				{
					if (name.Equals(p["displayName"])) return _Rc("ERR210");
				}
				if (email == null && !scriptData.ContainsKey("oldDisplayName")) scriptData["oldDisplayName"] = player.GetString("displayName");
				player.BaseData["displayName"] = name;
			}
			if (email != null) _Register((Dictionary<string, object>)player.BaseData, email, infos.GetString("password"));

			foreach (string key in new[] { "languageCode", "schoolLevel", "country", "sex" })
			{
				if (infos.ContainsKey(key)) scriptData[key] = infos.BaseData[key];
			}
			if (infos.GetBoolean("talririx") != null)
			{
				var talririx = scriptData.TryGetValue("talririx", out object t) && t is Dictionary<string, object> ? (Dictionary<string, object>)t : new Dictionary<string, object>();
				talririx["registered"] = infos.GetBoolean("talririx").Value ? 1L : 0L;
				scriptData["talririx"] = talririx;
			}
			var additionalInfos = scriptData.TryGetValue("additionalInfos", out object a) ? a as Dictionary<string, object> : null;
			if (additionalInfos != null)
			{
				foreach (string key in s_profileKeys)
				{
					if (infos.ContainsKey(key)) additionalInfos[key] = infos.BaseData[key];
				}
			}
			GameSparksServer.Save();
			return _Ok();
		}

		/// <summary>A change of e-mail waits for the link of the mail sent to the new address.</summary>
		[ServerEvent("User_ChangeEmail")]
		static IDictionary<string, object> ChangeEmail(GSData player, GSData request)
		{
			string email = request.GetString("newEmail");
			if (!_IsRegistered(player)) return _Rc("ERR113");
			if (!GameSparksServer._CheckPassword((Dictionary<string, object>)player.BaseData, request.GetString("password"))) return _Rc("ERR102");
			if (!_IsEmail(email)) return _Rc("ERR103");
			if (GameSparksServer._Find("userName", email) != null) return _Rc("ERR105");

			player.BaseData["pendingEmail"] = email;
			SentMails.Add(new KeyValuePair<string, string>(email, "confirm the change of e-mail of " + player.GetString("userName")));
			GameSparksServer.Save();
			return _Ok();
		}

		[ServerEvent("User_CancelChangeEmail")]
		static IDictionary<string, object> CancelChangeEmail(GSData player, GSData request)
		{
			player.BaseData.Remove("pendingEmail");
			GameSparksServer.Save();
			return _Ok();
		}

		/// <summary>Deletes the account and ends its session.</summary>
		[ServerEvent("User_DeleteAccount")]
		static IDictionary<string, object> DeleteAccount(GSData player, GSData request)
		{
			if (!_IsRegistered(player)) return _Rc("ERR113");
			if (!GameSparksServer._CheckPassword((Dictionary<string, object>)player.BaseData, request.GetString("password"))) return _Rc("ERR102");

			GameSparksServer._Players.Remove(player.BaseData);
			GameSparksServer.Save();
			GameSparksServer.PushMessage("SessionTerminatedMessage", null, player.GetString("userId"));
			return _Ok();
		}

		/// <summary>Callback script: a new password for a registered e-mail, sent by mail.</summary>
		[ServerEvent("reset_password")]
		static IDictionary<string, object> ResetPassword(GSData player, GSData request)
		{
			string email = request.GetString("email");
			Dictionary<string, object> account = GameSparksServer._Find("userName", email);
			if (account == null) return new Dictionary<string, object> { { "result", "Unknown" } };

			string password = _NewPassword();
			GameSparksServer._SetPassword(account, password);
			GameSparksServer.Save();
			SentMails.Add(new KeyValuePair<string, string>(email, "password: " + password));
			return new Dictionary<string, object> { { "result", "MailSent" } };
		}
	}
}
