// Stand-in for the GameSparks SDK (not served here): messages the server pushes to the client. Each type
// has a static Listener; GS hands every pushed message to the listener of its "@class".
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
	public class ScriptMessage : GSTypedResponse
	{
		public static Action<ScriptMessage> Listener;

		public ScriptMessage(GSData data) : base(data) { }

		public string ExtCode { get { return response.GetString("extCode"); } }
	}

	public class SessionTerminatedMessage : GSTypedResponse
	{
		public static Action<SessionTerminatedMessage> Listener;

		public SessionTerminatedMessage(GSData data) : base(data) { }
	}

	public class MatchFoundMessage : GSTypedResponse
	{
		public class _Participant : GSTypedResponse
		{
			public _Participant(GSData data) : base(data) { }

			public string Id { get { return response.GetString("id"); } }
		}

		public static Action<MatchFoundMessage> Listener;

		public MatchFoundMessage(GSData data) : base(data) { }

		public string MatchId { get { return response.GetString("matchId"); } }
		public string Host { get { return response.GetString("host"); } }
		public long? Port { get { return response.GetLong("port"); } }
		public string AccessToken { get { return response.GetString("accessToken"); } }
		public IEnumerable<_Participant> Participants { get { return GSMessageHandler.Participants(response); } }
	}

	public class MatchNotFoundMessage : GSTypedResponse
	{
		public static Action<MatchNotFoundMessage> Listener;

		public MatchNotFoundMessage(GSData data) : base(data) { }
	}

	public class MatchUpdatedMessage : GSTypedResponse
	{
		public static Action<MatchUpdatedMessage> Listener;

		public MatchUpdatedMessage(GSData data) : base(data) { }

		public string MatchId { get { return response.GetString("matchId"); } }
		public IEnumerable<MatchFoundMessage._Participant> Participants { get { return GSMessageHandler.Participants(response); } }
	}

	static class GSMessageHandler
	{
		internal static void Handle(GSData message)
		{
			// Only these five message classes reach a listener; any other "@class" is dropped
			// without a call, while the GameSparks SDK has listeners for many more message types.
			switch (message.GetString("@class"))
			{
				case ".ScriptMessage": ScriptMessage.Listener?.Invoke(new ScriptMessage(message)); break;
				case ".SessionTerminatedMessage": SessionTerminatedMessage.Listener?.Invoke(new SessionTerminatedMessage(message)); break;
				case ".MatchFoundMessage": MatchFoundMessage.Listener?.Invoke(new MatchFoundMessage(message)); break;
				case ".MatchNotFoundMessage": MatchNotFoundMessage.Listener?.Invoke(new MatchNotFoundMessage(message)); break;
				case ".MatchUpdatedMessage": MatchUpdatedMessage.Listener?.Invoke(new MatchUpdatedMessage(message)); break;
			}
		}

		internal static List<MatchFoundMessage._Participant> Participants(GSData message)
		{
			var participants = new List<MatchFoundMessage._Participant>();
			foreach (GSData p in message.GetGSDataList("participants") ?? new List<GSData>()) participants.Add(new MatchFoundMessage._Participant(p));
			return participants;
		}

		internal static void ClearListeners()
		{
			ScriptMessage.Listener = null;
			SessionTerminatedMessage.Listener = null;
			MatchFoundMessage.Listener = null;
			MatchNotFoundMessage.Listener = null;
			MatchUpdatedMessage.Listener = null;
		}
	}
}
