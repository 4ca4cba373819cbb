// Stand-in for Firebase (push messaging service, not served here): Firebase Cloud Messaging, plain and in
// process. A handler that subscribes to TokenReceived gets this install's token on the next frame; the token
// is a GUID kept in a file under Application.persistentDataPath. No server sends messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Messaging
{
	public sealed class FirebaseMessage
	{
		public string MessageId { get; set; }

		public string From { get; set; }
	}

	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public TokenReceivedEventArgs(string token)
		{
			Token = token;
		}

		public string Token { get; private set; }
	}

	public sealed class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get; private set; }
	}

	public static class FirebaseMessaging
	{
		private const string TOKEN_FILE = "firebase_messaging_token";

		private static readonly List<EventHandler<TokenReceivedEventArgs>> s_pendingTokenHandlers = new List<EventHandler<TokenReceivedEventArgs>>();
		private static string s_token;
		private static bool s_hooked;

		static FirebaseMessaging()
		{
			EngineLoop.OnReset += _Reset;
		}

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived
		{
			add
			{
				s_pendingTokenHandlers.Add(value);
				_Hook();
			}
			remove
			{
				s_pendingTokenHandlers.Remove(value);
			}
		}

		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// Completes at once and asks nothing; on iOS, Firebase shows the system prompt for
		/// notification permission.
		/// </summary>
		public static Task RequestPermissionAsync()
		{
			return Task.CompletedTask;
		}

		private static void _Hook()
		{
			if (s_hooked)
				return;
			EngineLoop.OnFrame += _OnFrame;
			s_hooked = true;
		}

		private static void _OnFrame()
		{
			var handlers = s_pendingTokenHandlers.ToArray();
			// Each handler is called once and then dropped, so it never hears of a later token; in
			// Firebase a handler stays subscribed until it is removed and gets every token
			// refresh.
			s_pendingTokenHandlers.Clear();
			foreach (var handler in handlers)
				handler(null, new TokenReceivedEventArgs(_Token()));

			if (s_pendingTokenHandlers.Count == 0)
			{
				EngineLoop.OnFrame -= _OnFrame;
				s_hooked = false;
			}
		}

		private static string _Token()
		{
			if (s_token != null)
				return s_token;
			string path = string.IsNullOrEmpty(Application.persistentDataPath) ? null : Path.Combine(Application.persistentDataPath, TOKEN_FILE);
			try
			{
				if (path != null && File.Exists(path))
					s_token = File.ReadAllText(path).Trim();
				if (string.IsNullOrEmpty(s_token))
				{
					s_token = Guid.NewGuid().ToString("N");
					if (path != null)
					{
						Directory.CreateDirectory(Application.persistentDataPath);
						File.WriteAllText(path, s_token);
					}
				}
			}
			catch (IOException)
			{
				s_token = s_token ?? Guid.NewGuid().ToString("N");
			}
			catch (UnauthorizedAccessException)
			{
				s_token = s_token ?? Guid.NewGuid().ToString("N");
			}
			return s_token;
		}

		private static void _Reset()
		{
			MessageReceived = null;
			s_pendingTokenHandlers.Clear();
			s_token = null;
			if (s_hooked)
				EngineLoop.OnFrame -= _OnFrame;
			s_hooked = false;
		}
	}
}
