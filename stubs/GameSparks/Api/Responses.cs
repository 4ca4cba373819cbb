// Stand-in for the GameSparks SDK (not served here): the typed responses, read from the response JSON.
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(GSData data) : base(data) { }
	}

	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(GSData data) : base(data) { }

		public string UserId { get { return response.GetString("userId"); } }
	}

	public class RegistrationResponse : GSTypedResponse
	{
		public RegistrationResponse(GSData data) : base(data) { }
	}

	public class AccountDetailsResponse : GSTypedResponse
	{
		public class _Location : GSTypedResponse
		{
			public _Location(GSData data) : base(data) { }

			public string Country { get { return response.GetString("country"); } }
		}

		public AccountDetailsResponse(GSData data) : base(data) { }

		public string UserId { get { return response.GetString("userId"); } }
		public string DisplayName { get { return response.GetString("displayName"); } }

		public _Location Location
		{
			get
			{
				GSData location = response.GetGSData("location");
				return location != null ? new _Location(location) : null;
			}
		}
	}

	public class ChangeUserDetailsResponse : GSTypedResponse
	{
		public ChangeUserDetailsResponse(GSData data) : base(data) { }
	}

	public class LeaderboardDataResponse : GSTypedResponse
	{
		public LeaderboardDataResponse(GSData data) : base(data) { }
	}

	public class LeaderboardsEntriesResponse : GSTypedResponse
	{
		public LeaderboardsEntriesResponse(GSData data) : base(data) { }
	}

	public class BuyVirtualGoodResponse : GSTypedResponse
	{
		public BuyVirtualGoodResponse(GSData data) : base(data) { }
	}

	public class PushRegistrationResponse : GSTypedResponse
	{
		public PushRegistrationResponse(GSData data) : base(data) { }

		public string RegistrationId { get { return response.GetString("registrationId"); } }
	}

	public class MatchmakingResponse : GSTypedResponse
	{
		public MatchmakingResponse(GSData data) : base(data) { }
	}

	public class FindMatchResponse : GSTypedResponse
	{
		public FindMatchResponse(GSData data) : base(data) { }
	}

	public class GetDownloadableResponse : GSTypedResponse
	{
		public GetDownloadableResponse(GSData data) : base(data) { }

		public string Url { get { return response.GetString("url"); } }
	}
}
