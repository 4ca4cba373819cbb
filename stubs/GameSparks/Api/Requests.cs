// Stand-in for the GameSparks SDK (not served here): the requests the game sends. Each one fills its
// JSON fields; the in-process server stand-in answers them.
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Api.Requests
{
	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest", d => new LogEventResponse(d)) { }

		public LogEventRequest SetEventKey(string eventKey) { request.AddString("eventKey", eventKey); return this; }
		public LogEventRequest SetEventAttribute(string key, string value) { request.AddString(key, value); return this; }
		public LogEventRequest SetEventAttribute(string key, long value) { request.AddNumber(key, value); return this; }
		public LogEventRequest SetEventAttribute(string key, GSData value) { request.BaseData[key] = value != null ? value.BaseData : null; return this; }
	}

	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", d => new AuthenticationResponse(d))
		{
			request.AddString("deviceId", SystemInfo.deviceUniqueIdentifier);
			request.AddString("deviceOS", Application.platform.ToString());
		}
	}

	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
	{
		public AuthenticationRequest() : base("AuthenticationRequest", d => new AuthenticationResponse(d)) { }

		public AuthenticationRequest SetUserName(string userName) { request.AddString("userName", userName); return this; }
		public AuthenticationRequest SetPassword(string password) { request.AddString("password", password); return this; }
	}

	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
	{
		public RegistrationRequest() : base("RegistrationRequest", d => new RegistrationResponse(d)) { }
	}

	public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
	{
		public AccountDetailsRequest() : base("AccountDetailsRequest", d => new AccountDetailsResponse(d)) { }
	}

	public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
	{
		public ChangeUserDetailsRequest() : base("ChangeUserDetailsRequest", d => new ChangeUserDetailsResponse(d)) { }

		public ChangeUserDetailsRequest SetDisplayName(string displayName) { request.AddString("displayName", displayName); return this; }
		public ChangeUserDetailsRequest SetOldPassword(string oldPassword) { request.AddString("oldPassword", oldPassword); return this; }
		public ChangeUserDetailsRequest SetNewPassword(string newPassword) { request.AddString("newPassword", newPassword); return this; }
	}

	public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
	{
		public LeaderboardDataRequest() : base("LeaderboardDataRequest", d => new LeaderboardDataResponse(d)) { }

		public LeaderboardDataRequest SetEntryCount(long entryCount) { request.AddNumber("entryCount", entryCount); return this; }
		public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode) { request.AddString("leaderboardShortCode", shortCode); return this; }
		public LeaderboardDataRequest SetOffset(long offset) { request.AddNumber("offset", offset); return this; }
	}

	public class LeaderboardsEntriesRequest : GSTypedRequest<LeaderboardsEntriesRequest, LeaderboardsEntriesResponse>
	{
		public LeaderboardsEntriesRequest() : base("LeaderboardsEntriesRequest", d => new LeaderboardsEntriesResponse(d)) { }

		public LeaderboardsEntriesRequest SetLeaderboards(List<string> leaderboards) { request.BaseData["leaderboards"] = leaderboards != null ? new List<object>(leaderboards) : null; return this; }
		public LeaderboardsEntriesRequest SetPlayer(string player) { request.AddString("player", player); return this; }
	}

	public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
	{
		public GooglePlayBuyGoodsRequest() : base("GooglePlayBuyGoodsRequest", d => new BuyVirtualGoodResponse(d)) { }

		public GooglePlayBuyGoodsRequest SetSignature(string signature) { request.AddString("signature", signature); return this; }
		public GooglePlayBuyGoodsRequest SetSignedData(string signedData) { request.AddString("signedData", signedData); return this; }
	}

	public class IOSBuyGoodsRequest : GSTypedRequest<IOSBuyGoodsRequest, BuyVirtualGoodResponse>
	{
		public IOSBuyGoodsRequest() : base("IOSBuyGoodsRequest", d => new BuyVirtualGoodResponse(d)) { }

		public IOSBuyGoodsRequest SetReceipt(string receipt) { request.AddString("receipt", receipt); return this; }
		public IOSBuyGoodsRequest SetSandbox(bool sandbox) { request.BaseData["sandbox"] = sandbox; return this; }
	}

	public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
	{
		public PushRegistrationRequest() : base("PushRegistrationRequest", d => new PushRegistrationResponse(d))
		{
			request.AddString("deviceOS", Application.platform.ToString());
		}

		public PushRegistrationRequest SetPushId(string pushId) { request.AddString("pushId", pushId); return this; }
	}

	public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse>
	{
		public MatchmakingRequest() : base("MatchmakingRequest", d => new MatchmakingResponse(d)) { }

		public MatchmakingRequest SetMatchShortCode(string matchShortCode) { request.AddString("matchShortCode", matchShortCode); return this; }
		public MatchmakingRequest SetSkill(long skill) { request.AddNumber("skill", skill); return this; }
	}

	public class GetDownloadableRequest : GSTypedRequest<GetDownloadableRequest, GetDownloadableResponse>
	{
		public GetDownloadableRequest() : base("GetDownloadableRequest", d => new GetDownloadableResponse(d)) { }

		public GetDownloadableRequest SetShortCode(string shortCode) { request.AddString("shortCode", shortCode); return this; }
	}
}
