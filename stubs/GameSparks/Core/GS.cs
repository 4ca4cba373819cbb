// Stand-in for the GameSparks SDK (not served here): the GS client. It connects to the in-process server
// stand-in (GameSparks.Server.GameSparksServer) one frame after first use, keeps the player's session
// (user id, auth token) in PlayerPrefs, and answers each request on the main loop a frame after it was sent.
// Also the SDK's settings (plain values) and timer interface.
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Server;
using UnityEngine;

namespace GameSparks.Core
{
	public interface IGSPlatform
	{
		string UserId { get; }
	}

	public interface IGameSparksTimer
	{
	}

	public static class GameSparksSettings
	{
		public static bool PreviewBuild { get; set; }
		public static bool DebugBuild { get; set; }
	}

	public static class GS
	{
		class Platform : IGSPlatform
		{
			public string UserId { get; set; }
			public string AuthToken;
		}

		class Pending
		{
			public string Json;
			public Action<GSData> Callback;
			public int Frame;
		}

		const string UserIdKey = "GameSparks.UserId";
		const string AuthTokenKey = "GameSparks.AuthToken";

		static bool s_hooked;
		static bool s_started;
		static bool s_available;
		static int s_startFrame;
		static long s_requestCount;
		static Platform s_platform;
		static readonly List<Pending> s_pending = new List<Pending>();

		public static event Action<bool> GameSparksAvailable;

		public static bool Available { get { _Start(); return s_available; } }

		public static bool Authenticated { get { _Start(); return s_available && s_platform.AuthToken != null; } }

		public static IGSPlatform GSPlatform { get { _Start(); return s_platform; } }

		/// <summary>Drops the connection and connects again on the next frame.</summary>
		public static void Reconnect()
		{
			_Start();
			s_startFrame = EngineLoop.Frame;
			if (s_available)
			{
				s_available = false;
				GameSparksAvailable?.Invoke(false);
			}
		}

		/// <summary>Forgets the player's session and connects again, without a player, on the next frame.</summary>
		public static void Reset()
		{
			_Start();
			_SetSession(null, null);
			Reconnect();
		}

		internal static void Send(GSRequestData request, Action<GSData> callback)
		{
			_Start();
			request.BaseData["requestId"] = (++s_requestCount).ToString();
			s_pending.Add(new Pending { Json = request.JSON, Callback = callback, Frame = EngineLoop.Frame });
		}

		static void _Start()
		{
			if (!s_hooked)
			{
				s_hooked = true;
				EngineLoop.OnFrame += _OnFrame;
				EngineLoop.OnReset += _OnReset;
			}
			if (s_started) return;
			s_started = true;
			s_startFrame = EngineLoop.Frame;
			string userId = PlayerPrefs.GetString(UserIdKey, null);
			string authToken = PlayerPrefs.GetString(AuthTokenKey, null);
			s_platform = new Platform { UserId = string.IsNullOrEmpty(userId) ? null : userId, AuthToken = string.IsNullOrEmpty(authToken) ? null : authToken };
		}

		static void _OnReset()
		{
			s_started = false;
			s_available = false;
			s_platform = null;
			s_pending.Clear();
			GameSparksAvailable = null;
			GSMessageHandler.ClearListeners();
		}

		static void _OnFrame()
		{
			if (!s_started) return;
			int frame = EngineLoop.Frame;
			if (!s_available)
			{
				if (frame <= s_startFrame) return;
				_Connect();
			}

			List<Pending> due = s_pending.FindAll(p => p.Frame < frame);
			s_pending.RemoveAll(p => p.Frame < frame);
			foreach (Pending p in due)
			{
				var response = new GSData(GSJson.From(GameSparksServer.Handle(p.Json, s_platform.AuthToken)) as Dictionary<string, object>);
				_KeepSession(response);
				try
				{
					p.Callback?.Invoke(response);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			foreach (string message in GameSparksServer.TakeMessages(s_platform.UserId))
			{
				try
				{
					GSMessageHandler.Handle(new GSData(GSJson.From(message) as Dictionary<string, object>));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		static void _Connect()
		{
			string userId = GameSparksServer.Connect(s_platform.AuthToken);
			if (userId == null && s_platform.AuthToken != null)
			{
				_SetSession(null, null);
			}
			// The client becomes available after every connect attempt here, whatever the server
			// answered; with the GameSparks SDK a failed connection leaves Available false.
			s_available = true;
			GameSparksAvailable?.Invoke(true);
		}

		static void _KeepSession(GSData response)
		{
			string authToken = response.GetString("authToken");
			if (!response.ContainsKey("error") && !string.IsNullOrEmpty(authToken))
			{
				_SetSession(response.GetString("userId"), authToken);
			}
		}

		static void _SetSession(string userId, string authToken)
		{
			s_platform.UserId = userId;
			s_platform.AuthToken = authToken;
			PlayerPrefs.SetString(UserIdKey, userId ?? string.Empty);
			PlayerPrefs.SetString(AuthTokenKey, authToken ?? string.Empty);
			PlayerPrefs.Save();
		}
	}
}
