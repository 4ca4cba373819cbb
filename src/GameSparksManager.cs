using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The single facade over GameSparks. It starts the SDK, signs the player in (device, e-mail or
/// the credentials stored in PlayerPrefs), keeps the account details of the signed-in player in
/// playerDetails and raises the session events. Every other call wraps one Services.GameSparks
/// request with the arguments of its caller.
/// </summary>
public class GameSparksManager : Singleton<GameSparksManager>
{
	/// <summary>
	/// Credentials of an e-mail sign-in, kept between the sign-in event and the SDK authentication.
	/// </summary>
	public struct AuthenticateUserData
	{
		public string mail;
		public string password;

		public AuthenticateUserData(string mail, string password)
		{
			this.mail = mail;
			this.password = password;
		}
	}

	/// <summary>
	/// The e-mail a new account is registered with.
	/// </summary>
	public struct RegisterUserData
	{
		public string mail;

		public RegisterUserData(string mail)
		{
			this.mail = mail;
		}
	}

	// GameSparks callback scripts, in the form of AlvaRen.DebugPhotonCallbacks.PhotonCallbackUrl:
	// https://{stage}.gamesparks.net/callback/{apiKey}/{credential}/{secret}/
	private const string CallbackUrlFormat = "https://{0}.gamesparks.net/callback/YOUR_API_KEY/{1}/YOUR_CALLBACK_SECRET/";
	private const string ResetPasswordCredential = "reset_password";
	private const string LangSupportedCredential = "lang_supported";

	/// <summary>
	/// Raised after a successful sign-in, with null when the SDK came back with a stored session.
	/// Not raised while loadScene is false.
	/// </summary>
	public static event Action<AuthenticationResponse> OnUserAuthenticated;
	public static event Action<PlayerDetails> OnUserDetailsLoaded;
	/// <summary>
	/// Raised each time the SDK connects; the argument tells whether a player is signed in.
	/// </summary>
	public static event Action<bool> OnUserAvailable;

	/// <summary>
	/// When false, a sign-in does not raise OnUserAuthenticated, so the lobby does not start loading
	/// (used by the guest sign-in done before a registration screen).
	/// </summary>
	[NonSerialized]
	public bool loadScene = true;

	public PlayerDetails playerDetails { get; set; }

	/// <summary>
	/// True once the loaded account holds registered infos, false for a guest and for a sign-up
	/// still on temporary credentials.
	/// </summary>
	public bool IsPlayerRegistered
	{
		get { return playerDetails != null && playerDetails.userInfos.IsRegisteredNullable == true; }
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		DontDestroyOnLoad(gameObject);

		GS.GameSparksAvailable += _OnGameSparksAvailable;
	}

	private void Start()
	{
		// Reading the state starts the SDK, which reports itself available once connected. If it
		// already is, that report came before this manager existed: it is handled here, once the
		// listeners of the session events are set up.
		if (GS.Available)
		{
			_OnGameSparksAvailable(true);
		}
	}

	private void OnDestroy()
	{
		GS.GameSparksAvailable -= _OnGameSparksAvailable;
	}

	#region Session

	private void _OnGameSparksAvailable(bool isAvailable)
	{
		if (!isAvailable)
		{
			return;
		}

		// The SDK came back with the stored session of a player not loaded yet: that player is
		// signed in. A reconnection of the loaded player only reports the availability.
		if (GS.Authenticated && (playerDetails == null || playerDetails.UserId != GS.GSPlatform.UserId))
		{
			_OnSignedIn(null, null, false);
		}

		if (OnUserAvailable != null)
		{
			OnUserAvailable(GS.Authenticated);
		}
	}

	/// <summary>
	/// Device sign-in. With shouldWaitForUserDetails the callback runs only once the account
	/// details are loaded.
	/// </summary>
	public void AuthenticateGuest(Action<AuthenticationResponse> callback = null, bool shouldWaitForUserDetails = false)
	{
		RequestAuthenticateGuest.Call(
			(response) => _OnAuthenticationResponse(response, callback, shouldWaitForUserDetails),
			null,
			(response) => _OnAuthenticationResponse(response, callback, false));
	}

	/// <summary>
	/// SDK sign-in with the e-mail as user name.
	/// </summary>
	public void AuthenticateUser(AuthenticateUserData authenticateUserData, Action<AuthenticationResponse> callback)
	{
		RequestAuthenticateUserBasic.Call(
			(response) => _OnAuthenticationResponse(response, callback, false),
			authenticateUserData.mail, authenticateUserData.password,
			null,
			(response) => _OnAuthenticationResponse(response, callback, false));
	}

	/// <summary>
	/// Signs in again with the e-mail and password stored by the last e-mail sign-in, or as a guest
	/// when none are stored.
	/// </summary>
	public void AuthenticateUserFromPlayerPrefs()
	{
		string email = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, string.Empty);
		string password = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, string.Empty);

		if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
		{
			AuthenticateUser(new AuthenticateUserData(email, password), null);
		}
		else
		{
			AuthenticateGuest();
		}
	}

	/// <summary>
	/// The "User_SignIn" event checks the e-mail and password before the SDK sign-in. The success
	/// callback gets the e-mail and password back, and whether a nickname must be set first.
	/// </summary>
	public void SignIn(Action<ResponseAuthenticateUser, string, string, bool> callback, string email, string password,
		Action<ResponseAuthenticateUser> RCErrorHandler = null, Action<ResponseAuthenticateUser> GSErrorHandler = null)
	{
		// An event needs a session: without one the device's player signs in first, without
		// loading the lobby, as the login menu does before its other screens.
		if (!GS.Authenticated)
		{
			loadScene = false;
			AuthenticateGuest((auth) =>
			{
				loadScene = true;
				if (auth != null && !auth.HasErrors)
				{
					SignIn(callback, email, password, RCErrorHandler, GSErrorHandler);
				}
			}, true);
			return;
		}

		RequestAuthenticateUser.Call((response) =>
		{
			if (response == null)
			{
				Debug.LogWarning("[GameSparksManager][SignIn] Invalid sign-in response");
				return;
			}

			if (callback != null)
			{
				callback(response, email, password, response.result == ResponseAuthenticateUser.ResultStatus.SwitchToNickname);
			}
		}, email, password, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// Signs out: the stored password is forgotten and the SDK drops its session, then reports
	/// itself available again without a player.
	/// </summary>
	public void DisconnectUser()
	{
		PlayerPrefs.DeleteKey(GSPlayerPrefKeys.GameSparksPasswordKey);
		PlayerPrefs.Save();

		playerDetails = null;
		GS.Reset();
	}

	private void _OnAuthenticationResponse(ResponseAuthenticateUserBasic response, Action<AuthenticationResponse> callback, bool shouldWaitForUserDetails)
	{
		AuthenticationResponse authResponse = _ToAuthenticationResponse(response);
		if (authResponse == null || authResponse.HasErrors)
		{
			if (callback != null)
			{
				callback(authResponse);
			}
			return;
		}

		_OnSignedIn(authResponse, callback, shouldWaitForUserDetails);
	}

	/// <summary>
	/// A failed sign-in carries only its GS errors; they are put back under "error" so callers read
	/// them through AuthenticationResponse.HasErrors and Errors.
	/// </summary>
	private static AuthenticationResponse _ToAuthenticationResponse(ResponseAuthenticateUserBasic response)
	{
		if (response == null)
		{
			return null;
		}

		if (response.authResponse != null)
		{
			return response.authResponse;
		}

		if (response.GSErrors == null)
		{
			return null;
		}

		return new AuthenticationResponse(new GSData(new Dictionary<string, object> { { "error", response.GSErrors.BaseData } }));
	}

	private void _OnSignedIn(AuthenticationResponse authResponse, Action<AuthenticationResponse> callback, bool shouldWaitForUserDetails)
	{
		if (loadScene && OnUserAuthenticated != null)
		{
			OnUserAuthenticated(authResponse);
		}

		if (shouldWaitForUserDetails)
		{
			_LoadUserDetails(() =>
			{
				if (callback != null)
				{
					callback(authResponse);
				}
			});
			return;
		}

		_LoadUserDetails();

		if (callback != null)
		{
			callback(authResponse);
		}
	}

	/// <summary>
	/// Loads the account of the signed-in player into playerDetails, then raises
	/// OnUserDetailsLoaded. A failed load keeps the previous details.
	/// </summary>
	private void _LoadUserDetails(Action onDone = null)
	{
		RequestLoadUserDetails.Call((response) =>
		{
			if (response != null && response.playerDetails != null)
			{
				playerDetails = response.playerDetails;

				if (OnUserDetailsLoaded != null)
				{
					OnUserDetailsLoaded(playerDetails);
				}
			}

			if (onDone != null)
			{
				onDone();
			}
		});
	}

	#endregion

	#region Account

	/// <summary>
	/// Sends the password e-mail of a new account, or again with isResend. A new sign-up gives the
	/// account temporary credentials, so the account is loaded again for the sign-in form to know
	/// them.
	/// </summary>
	public void SignUpWithMail(Action<ResponseSignUpWithMail> callback, string email, Action<ResponseSignUpWithMail> RCErrorHandler = null,
		Action<ResponseSignUpWithMail> GSErrorHandler = null, bool isResend = false)
	{
		RequestSignUpWithMail.Call((response) =>
		{
			if (response != null && !isResend && GS.Authenticated)
			{
				_LoadUserDetails();
			}

			if (callback != null)
			{
				callback(response);
			}
		}, email, _GetLanguageCode(), RCErrorHandler, GSErrorHandler);
	}

	public void SetUserInfos(Action<ResponseSetUserInfos> callback, string langCode = null, Action<ResponseSetUserInfos> RCErrorHandler = null,
		Action<ResponseSetUserInfos> GSErrorHandler = null)
	{
		RequestSetUserInfos.Call(callback, langCode, RCErrorHandler, GSErrorHandler);
	}

	public void SetUserInfos(Action<ResponseSetUserInfos> callback, int schoolLevel, Action<ResponseSetUserInfos> RCErrorHandler = null,
		Action<ResponseSetUserInfos> GSErrorHandler = null)
	{
		RequestSetUserInfos.Call(callback, schoolLevel, RCErrorHandler, GSErrorHandler);
	}

	public void SetUserInfos(Action<ResponseSetUserInfos> callback, UserInfos userInfos, Action<ResponseSetUserInfos> RCErrorHandler = null,
		Action<ResponseSetUserInfos> GSErrorHandler = null)
	{
		RequestSetUserInfos.Call(callback, userInfos, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// The stored password goes with the new one as the old password; on success the new one
	/// replaces it, so the stored sign-in keeps working.
	/// </summary>
	public void UpdateUserPassword(Action<ResponseChangeUserDetails> callback, string newPassword)
	{
		string oldPassword = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, string.Empty);
		List<GameSparksAttribute> attributes = new List<GameSparksAttribute>();
		attributes.Add(new GameSparksAttribute("New_password", newPassword));
		if (!string.IsNullOrEmpty(oldPassword))
		{
			attributes.Add(new GameSparksAttribute("Old_password", oldPassword));
		}

		RequestChangeUserDetails.Call((response) =>
		{
			if (response != null && !response.HasGSErrors)
			{
				PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, newPassword);
				PlayerPrefs.Save();
			}

			if (callback != null)
			{
				callback(response);
			}
		}, null, null, attributes.ToArray());
	}

	/// <summary>
	/// On success the account is reloaded so the new display name reaches the listeners.
	/// </summary>
	public void UpdateUserName(Action<ResponseChangeUserDetails> callback, string displayName)
	{
		RequestChangeUserDetails.Call((response) =>
		{
			if (response != null && !response.HasGSErrors)
			{
				_LoadUserDetails();
			}

			if (callback != null)
			{
				callback(response);
			}
		}, null, null, new GameSparksAttribute("Display_name", displayName));
	}

	public void UserChangeEmail(Action<ResponseUserChangeEmail> callback, string password, string newEmail, Action<ResponseUserChangeEmail> RCErrorHandler = null,
		Action<ResponseUserChangeEmail> GSErrorHandler = null)
	{
		RequestUserChangeEmail.Call(callback, password, newEmail, RCErrorHandler, GSErrorHandler);
	}

	public void UserCancelChangeEmail(Action<ResponseUserCancelChangeEmail> callback, Action<ResponseUserCancelChangeEmail> RCErrorHandler = null,
		Action<ResponseUserCancelChangeEmail> GSErrorHandler = null)
	{
		RequestUserCancelChangeEmail.Call(callback, RCErrorHandler, GSErrorHandler);
	}

	public void UserDeleteAccount(Action<ResponseUserDeleteAccount> callback, string password, Action<ResponseUserDeleteAccount> RCErrorHandler = null,
		Action<ResponseUserDeleteAccount> GSErrorHandler = null)
	{
		RequestUserDeleteAccount.Call(callback, password, RCErrorHandler, GSErrorHandler);
	}

	public void GetUserMnaInfos(Action<ResponseGetUserMnaInfos> callback)
	{
		RequestGetUserMnaInfos.Call(callback);
	}

	public void GetInfoCard(Action<ResponseInfoCard> callback, string userId)
	{
		RequestInfoCard.Call(callback, userId);
	}

	public void RequestCertification(Action<ResponseCertificationRequest> callback, CertificationRequestFields requestFields)
	{
		RequestCertificationRequest.Call(callback, requestFields);
	}

	public void GetHistory(Action<ResponseUserGetHistory> callback, int pageSize, int pageNumber, Action<ResponseUserGetHistory> RCErrorHandler = null,
		Action<ResponseUserGetHistory> GSErrorHandler = null)
	{
		RequestUserGetHistory.Call(callback, pageSize, pageNumber, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// Reset mail of a forgotten password, sent by a callback script. The reply is JSON with a
	/// "result" of "MailSent" or "Unknown". Null without an e-mail.
	/// </summary>
	public static UnityWebRequest CallbackResetPassword(string email)
	{
		if (string.IsNullOrEmpty(email))
		{
			return null;
		}

		return UnityWebRequest.Get(_GetCallbackUrl(ResetPasswordCredential) + "?email=" + UnityWebRequest.EscapeURL(email));
	}

	/// <summary>
	/// Languages offered by the server, as {"res":{"availableLanguages":[...]}}.
	/// </summary>
	public static UnityWebRequest CallbackLangSupported()
	{
		return UnityWebRequest.Get(_GetCallbackUrl(LangSupportedCredential));
	}

	private static string _GetCallbackUrl(string credential)
	{
		return string.Format(CallbackUrlFormat, GameSparksSettings.PreviewBuild ? "preview" : "live", credential);
	}

	private static string _GetLanguageCode()
	{
		TranslationManager translationManager = Singleton<TranslationManager>.Instance;
		return translationManager != null && translationManager.IsCurrentLanguageLoaded ? translationManager.CurrentLanguage.GetCode() : "FR";
	}

	#endregion

	#region Game

	public void GetServerSettings(Action<ResponseServerSettings> callback)
	{
		RequestGetServerSettings.Call(callback);
	}

	public void GetCountries(Action<ResponseGetCountries> callback)
	{
		RequestGetCountries.Call(callback);
	}

	public void GetListChallenges(Action<ResponseGetListChallenges> callback, string userId, string lobbys, Action<ResponseGetListChallenges> RCErrorHandler = null,
		Action<ResponseGetListChallenges> GSErrorHandler = null)
	{
		RequestGetListChallenges.Call(callback, userId, lobbys, RCErrorHandler, GSErrorHandler);
	}

	public void GetRoomAccessConfirmation(Action<ResponseGetRoomAccessConfirmation> callback, int challengeId, string password,
		Action<ResponseGetRoomAccessConfirmation> RCErrorHandler = null, Action<ResponseGetRoomAccessConfirmation> GSErrorHandler = null)
	{
		RequestGetRoomAccessConfirmation.Call(callback, challengeId, password, RCErrorHandler, GSErrorHandler);
	}

	public void BuyTicketAccess(Action<ResponseBuyTicketAccess> callback, int challengeId, Action<ResponseBuyTicketAccess> RCErrorHandler = null,
		Action<ResponseBuyTicketAccess> GSErrorHandler = null)
	{
		RequestBuyTicketAccess.Call(callback, challengeId, RCErrorHandler, GSErrorHandler);
	}

	public void GetUsersInRoom(Action<ResponseGetUsersInRoom> callback, string roomName)
	{
		RequestGetUsersInRoom.Call(callback, roomName);
	}

	public void GetRaceCourses(Action<ResponseGetRaceCourses> callback)
	{
		RequestGetRaceCourses.Call(callback);
	}

	public void GetBoatConfigs(Action<ResponseGetBoatConfigs> callback, Action<ResponseGetBoatConfigs> RCErrorHandler = null,
		Action<ResponseGetBoatConfigs> GSErrorHandler = null)
	{
		RequestGetBoatConfigs.Call(callback, RCErrorHandler, GSErrorHandler);
	}

	public void GetWindConfigs(Action<ResponseGetWindConfigs> callback)
	{
		RequestGetWindConfigs.Call(callback);
	}

	public void PrivateRaceCreate(Action<ResponsePrivateRaceStart> callback, string accessCode, int boatId, Action<ResponsePrivateRaceStart> RCErrorHandler = null,
		Action<ResponsePrivateRaceStart> GSErrorHandler = null)
	{
		RequestPrivateRaceStart.Call(callback, accessCode, boatId, RCErrorHandler, GSErrorHandler);
	}

	public void PrivateRaceJoin(Action<ResponsePrivateRaceJoin> callback, string accessCode, Action<ResponsePrivateRaceJoin> RCErrorHandler = null,
		Action<ResponsePrivateRaceJoin> GSErrorHandler = null)
	{
		RequestPrivateRaceJoin.Call(callback, accessCode, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// Chat tag sent in the room of a race, from the local Photon player. The character and
	/// analytics arguments have no field in the request. False when nothing was sent (no tag).
	/// </summary>
	public bool SendChatMessage(Action<ResponseSendChatMessage> m_serverEventCallback, int m_challengeInstanceId, string m_roomName, string m_tag,
		bool m_isPrivateRace, string m_avatarCharacter = null, Dictionary<string, object> m_analyticsDetails = null)
	{
		int actorId = PhotonNetwork.player != null ? PhotonNetwork.player.ID : -1;
		return RequestSendChatMessage.Call(m_serverEventCallback, m_challengeInstanceId, m_roomName, m_tag, actorId, m_isPrivateRace) != null;
	}

	#endregion

	#region Rankings

	/// <summary>
	/// One page (0-based) of LobbyMenuRanking.EntryCount rows of a challenge leaderboard.
	/// </summary>
	public void GetChallengeTopRankingWithPagination(Action<ResponseGetChallengeTopRanking> callback, int challengeId, int pageIndex, string country, bool isMatch)
	{
		int entryCount = LobbyMenuRanking.EntryCount;
		new RequestGetChallengeTopRanking(callback, challengeId, country, isMatch, entryCount, null, null,
			new GameSparksAttribute("offset", Mathf.Max(pageIndex, 0) * entryCount));
	}

	public void GetChallengeUserRanking(Action<ResponseGetChallengeUserRanking> callback, int challengeId, string userId = null, string country = null, bool isMatch = false)
	{
		RequestGetChallengeUserRanking.Call(callback, challengeId, userId, country, isMatch);
	}

	public void GetChallengeUserRankingDetails(Action<ResponseGetChallengeUserRankingDetails> callback, int challengeId)
	{
		RequestGetChallengeUserRankingDetails.Call(callback, challengeId);
	}

	/// <summary>
	/// The player's entry in the skill leaderboard, or in the season one (national with a country)
	/// when talririx is set. Season 0 means the current season.
	/// </summary>
	public void GetEloUserRanking(Action<ResponseGetChallengeUserRanking> callback, bool talririx, string userId = null, string country = null, int season = 0)
	{
		new RequestGetChallengeUserRanking(callback, null, null,
			new GameSparksAttribute("leaderboardShortCode", _GetRankingShortCode(talririx, country, season)),
			new GameSparksAttribute("userId", userId));
	}

	/// <summary>
	/// One page (0-based) of pageSize rows of the leaderboard chosen as in GetEloUserRanking.
	/// </summary>
	public void GetTopRankingWithPagination(Action<ResponseGetChallengeTopRanking> callback, bool talririx, int page, string country, int season, int pageSize)
	{
		new RequestGetChallengeTopRanking(callback, null, null,
			new GameSparksAttribute("leaderboardShortCode", _GetRankingShortCode(talririx, country, season)),
			new GameSparksAttribute("entryCount", pageSize),
			new GameSparksAttribute("offset", Mathf.Max(page, 0) * pageSize));
	}

	public void GetTalririxQualified(Action<ResponseGetTalririxQualified> callback, int page, int count)
	{
		RequestGetTalririxQualified.Call(callback, page, count);
	}

	private string _GetRankingShortCode(bool talririx, string country, int season)
	{
		if (!talririx)
		{
			return GameSparksRequestProperties.LeaderBoardEloShortCodePrefix;
		}

		if (season <= 0)
		{
			GameManager gameManager = Singleton<GameManager>.Instance;
			ResponseServerSettings serverSettingsResponse = gameManager != null ? gameManager.ServerSettingsResponse : null;
			season = serverSettingsResponse != null && serverSettingsResponse.serverSettings != null ? serverSettingsResponse.serverSettings.talririxCurrentSeason : 0;
		}

		return string.IsNullOrEmpty(country)
			? string.Format(GameSparksRequestProperties.LeaderBoardTalririxShortCodePrefixFormat, season)
			: string.Format(GameSparksRequestProperties.LeaderBoardTalririxCountryShortCodePrefixFormat, country, season);
	}

	#endregion

	#region Social

	public void GetCommunityMessages(Action<ResponseGetCommunityMessages> callback, string lang)
	{
		RequestGetCommunityMessages.Call(callback, lang);
	}

	public void GetNews(Action<ResponseNewsGetList> callback, string lang)
	{
		RequestNewsGetList.Call(callback, lang);
	}

	public void GetConnectedFriendsCount(Action<ResponseGetConnectedFriendsCount> callback)
	{
		RequestGetConnectedFriendsCount.Call(callback);
	}

	public void GetFriendsList(Action<ResponseGetFriendsList> callback, int pageNum, int pageSize, Action<ResponseGetFriendsList> RCErrorHandler = null,
		Action<ResponseGetFriendsList> GSErrorHandler = null)
	{
		RequestGetFriendsList.Call(callback, pageNum, pageSize, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// One page of another player's friends.
	/// </summary>
	public void GetFriendsList(Action<ResponseGetFriendsList> callback, string userId, int pageNum, int pageSize)
	{
		RequestGetFriendsList.Call(callback, userId, pageNum, pageSize);
	}

	public void GetFriendableUsers(Action<ResponseGetFriendableUsers> callback, Action<ResponseGetFriendableUsers> RCErrorHandler = null,
		Action<ResponseGetFriendableUsers> GSErrorHandler = null)
	{
		RequestGetFriendableUsers.Call(callback, RCErrorHandler, GSErrorHandler);
	}

	public void SearchUserByName(Action<ResponseSearchUserByName> callback, string name, int limit, Action<ResponseSearchUserByName> RCErrorHandler = null,
		Action<ResponseSearchUserByName> GSErrorHandler = null)
	{
		RequestSearchUserByName.Call(callback, name, limit, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// action is one of "invite", "accept", "reject", "stop".
	/// </summary>
	public void Friendship(Action<ResponseFriendship> callback, string userId, string action, Action<ResponseFriendship> RCErrorHandler = null,
		Action<ResponseFriendship> GSErrorHandler = null)
	{
		RequestFriendship.Call(callback, userId, action, RCErrorHandler, GSErrorHandler);
	}

	public void GetConversations(Action<ResponseGetConversations> callback, string userId, int pageNumber, int pageSize)
	{
		RequestGetConversations.Call(callback, userId, pageNumber, pageSize);
	}

	public void GetConversation(Action<ResponseGetConversation> callback, string userId)
	{
		RequestGetConversation.Call(callback, userId);
	}

	public void SetConversationRead(string userId)
	{
		RequestSetConversationRead.Call(null, userId);
	}

	public void SendConversationMessage(Action<ResponseSendConversationMessage> callback, string userId, string message,
		Action<ResponseSendConversationMessage> RCErrorHandler = null, Action<ResponseSendConversationMessage> GSErrorHandler = null)
	{
		RequestSendConversationMessage.Call(callback, userId, message, RCErrorHandler, GSErrorHandler);
	}

	public void GetNewPrivateMessagesCount(Action<ResponseGetNewPrivateMessagesCount> callback)
	{
		RequestGetNewPrivateMessagesCount.Call(callback);
	}

	public void DuelChallengePlayer(Action<ResponseDuelChallengePlayer> callback, string userId)
	{
		RequestDuelChallengePlayer.Call(callback, userId);
	}

	public void DuelAcceptChallenge(Action<ResponseDuelAcceptChallenge> callback)
	{
		RequestDuelAcceptChallenge.Call(callback);
	}

	public void DuelCancelChallenge(Action<ResponseDuelCancelChallenge> callback)
	{
		RequestDuelCancelChallenge.Call(callback);
	}

	public void DuelDeclineChallenge(Action<ResponseDuelDeclineChallenge> callback, bool auto)
	{
		RequestDuelDeclineChallenge.Call(callback, auto);
	}

	#endregion

	#region Shop, cans and boats

	public void GetPacks(Action<ResponseGetPacks> callback, Action<ResponseGetPacks> RCErrorHandler = null, Action<ResponseGetPacks> GSErrorHandler = null)
	{
		RequestGetPacks.Call(callback, RCErrorHandler, GSErrorHandler);
	}

	public void BuyCurrency(Action<ResponseBuyCurrency> callback, string shortCode, Action<ResponseBuyCurrency> RCErrorHandler = null,
		Action<ResponseBuyCurrency> GSErrorHandler = null)
	{
		RequestBuyCurrency.Call(callback, shortCode, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// Google Play purchase check by the server, from the receipt's signature and signed data.
	/// </summary>
	public void VerifyReceiptAndroid(Action<ResponseVerifyReceipt> callback, string signature, string signedData, string shortCode, UnityEngine.Purchasing.Product product)
	{
		RequestVerifyReceipt.Call(callback, signature, signedData, null, shortCode, product);
	}

	/// <summary>
	/// Opens the can of a slot; price is the client-side price the server checks.
	/// </summary>
	public void OpenCan(Action<ResponseOpenCan> callback, PlayerDetails.LootBox lootBox, int price)
	{
		RequestOpenCan.Call(callback, lootBox.slot, price);
	}

	public void StartCan(Action<ResponseStartCan> callback, int slot)
	{
		RequestStartCan.Call(callback, slot);
	}

	public void SailingSchoolCan(Action<ResponseOpenCan> callback, Action<ResponseOpenCan> RCErrorHandler = null, Action<ResponseOpenCan> GSErrorHandler = null)
	{
		RequestSailingSchoolCan.Call(callback, RCErrorHandler, GSErrorHandler);
	}

	public void UpgradeBoat(Action<ResponseUpgradeBoat> callback, int boatId, UpgradeAction upgradeAction, UpgradeLevelType levelType,
		Action<ResponseUpgradeBoat> RCErrorHandler = null, Action<ResponseUpgradeBoat> GSErrorHandler = null)
	{
		RequestUpgradeBoat.Call(callback, boatId, upgradeAction, levelType, RCErrorHandler, GSErrorHandler);
	}

	/// <summary>
	/// False when the decoration type has no request.
	/// </summary>
	public bool SelectDecoration(Action<ResponseSelectDecoration> callback, int boatId, string decorationId, BoatsDecorationsManager.DecorationType decorationType)
	{
		return RequestSelectDecoration.Call(callback, boatId, decorationId, decorationType);
	}

	#endregion
}
