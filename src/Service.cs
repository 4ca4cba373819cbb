/*
 * Builds and sends requests to remote game services and checks their replies. Each static Call
 * method wraps its inputs into ServiceArgument name/value pairs, keyed by the string constants
 * declared here, and hands them with a response callback to the shared ServiceManager singleton.
 * Most requests carry a "service" argument naming the operation, plus a user id and key. Some use
 * the default endpoint through Call; others pass an explicit URL to CallOverrideUrl, built from
 * the current portal URL, a caller-given server URL, the game-service URL or a templated address.
 * Replies come back later through the typed callback, and CheckResponse is the common success test
 * for them.
 */
using UnityEngine;
using ServiceResponses;

/// <summary>
/// Stateless holder of static helpers and constants; every request goes through
/// Singleton&lt;ServiceManager&gt;.Instance, so a call has effect only once that instance exists.
/// Each helper returns at once, and its outcome comes only through the callback.
/// </summary>
public class Service {

	/// <summary>
	/// Success test for any reply derived from ServiceResponseBase, meant to run inside a callback
	/// before the reply's data is used. It logs through Unity's Debug.LogError and returns false
	/// for a null reply, for a State other than the exact, case-sensitive string "OK", or for a
	/// non-empty Error. For example, State "OK" with Error "" passes, State "OK" with Error
	/// "timeout" fails, and State "ok" fails even with no error.
	/// </summary>
	public static bool CheckResponse<T>( T response ) where T : ServiceResponseBase {
		// A null reply gets its own message so that the next check, which reads its fields, never
		// touches a null reference.
		if (response == null) {
			Debug.LogError ("No proper service response received");
			return false;
		}
		// Both conditions must hold for success: a server that answers "OK" but still fills Error
		// is treated as a failure. A null Error counts as no error.
		if (response.State != "OK" || (response.Error != null && response.Error.Length > 0)) {
			// On the failure path Error may be null or empty (for example, when only State is
			// wrong); string concatenation then just logs the prefix.
			Debug.LogError ("Error on service response : " + response.Error);
            return false;
		}

        return true;
	}

    // CONSTANTS
    public const string KEY_SERVICE                    = "service"; 
    /// <summary>
    /// Parameter name for the acting user's id, sent as the first data argument by nearly every
    /// helper below.
    /// </summary>
    public const string VAR_USER_ID                    = "id_user";
    /// <summary>
    /// Two spellings of the user-key parameter exist. The "cle" form is used only by the search
    /// helpers and CallGetArticles, and the "clef" form by the other keyed calls, so changing which
    /// one a helper uses changes the request the server sees.
    /// </summary>
    public const string KEY_USER_KEY                   = "clef";
    /// <summary>
    /// Used by CallSearchUsers, CallSearchUsersPortal and CallGetArticles in place of KEY_USER_KEY.
    /// </summary>
    public const string KEY_USER_KEY_ALT               = "cle";
    /// <summary>
    /// Language parameter for CallGetUserInfo and CallGetUserMedia; most other language-aware calls
    /// use AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, and CallGetMedias uses GET_MEDIAS_VAR_LANG.
    /// </summary>
    public const string VAR_LANG                       = "lang";
    public const string VAR_BOAT_ID                    = "id_boat";
    /// <summary>
    /// Name of the extra key argument that the login, news, friend-action, purchase and mail calls
    /// add; its value comes from Constants.IMG_STR, MAIL_VALIDATION_KEY or the caller.
    /// </summary>
    public const string KEY_P_KEY                      = "pKey";
    /// <summary>
    /// Nickname parameter for search and portal-info requests; registration sends the name under
    /// VAR_NICK instead.
    /// </summary>
    public const string VAR_NICKNAME                   = "pseudo";
    /// <summary>
    /// Only CallAuthInscriptionPortal sends the chosen name under this key.
    /// </summary>
    public const string VAR_NICK                       = "nickname";  // Used in inscription
    /// <summary>
    /// Parameter carrying the name whose availability CallCheckUsername asks about.
    /// </summary>
    public const string VAR_NAME                       = "name";
    /// <summary>
    /// Carries the add/remove flag built in CallFriendsAction.
    /// </summary>
    public const string VAR_ACTION                     = "action";
    /// <summary>
    /// Friend id parameter for CallFriendsAction, CallSetFriendListDisplay and the add/remove
    /// branches of CallFriendAction.
    /// </summary>
    public const string VAR_FRIEND_ID                  = "id_friend";
    /// <summary>
    /// The ban and unban helpers pass this name to CallFriendAction, so the same id value travels
    /// under a different parameter than for add/remove.
    /// </summary>
    public const string VAR_BAN_ID                     = "id_ban";
    /// <summary>
    /// Carries the 1/0 visibility value from CallSetFriendListDisplay.
    /// </summary>
    public const string VAR_DISPLAY                    = "display";
    /// <summary>
    /// Carries the comma-free default "1" or a caller-supplied lobby id string in
    /// CallGetChallengeList.
    /// </summary>
    public const string VAR_LOBBY_IDS                  = "lobby_ids";

    // VEHICLE DEFINITION
    public const string VEHICLE_DEF_NAME               = "VehiculeDefinition";
    /// <summary>
    /// The vehicle-definition request names its boat id and key differently from the shared
    /// VAR_BOAT_ID and KEY_USER_KEY, so it needs its own constants.
    /// </summary>
    public const string VEHICLE_DEF_VAR_BOAT_ID        = "id_vehicule";
    /// <summary>
    /// Key parameter name used only by CallVehicleDefinition.
    /// </summary>
    public const string VEHICLE_DEF_KEY_USER_KEY       = "key";

    // GET CREDITS
    public const string GET_CREDITS_NAME               = "GetCredits";

    // LOG ERROR
    public const string LOG_ERROR_NAME                 = "LogError";
    /// <summary>
    /// CallLogError sends these two values together with the user id and no service argument.
    /// </summary>
    public const string LOG_ERROR_VAR_CONTENT          = "content";
    /// <summary>
    /// The URL value may be null, since CallLogError defaults it.
    /// </summary>
    public const string LOG_ERROR_VAR_URL              = "url";

    // GET USER INFO
    public const string GET_USER_INFO_NAME             = "GetUserInfo";

    // GET USER MEDIA
    public const string GET_USER_MEDIA                 = "GetUserMedia";

    // UPDATE TOKEN
    public const string UPDATE_TOKEN_NAME              = "UpdateToken";

    // GET USER
    public const string GET_USER_NAME                  = "GetUser";

    // SEARCH USER
    public const string SEARCH_USERS_NAME              = "SearchUsers";
    /// <summary>
    /// Service name for the user search that goes to the portal URL rather than the default
    /// endpoint used by SEARCH_USERS_NAME.
    /// </summary>
    public const string SEARCH_USERS_PORTAL            = "SPSearchUsers";

    // FRIENDS ACTION
    public const string FRIENDS_ACTION_NAME            = "FriendsAction";

    // GET FRIENDS LIST
    public const string GET_FRIENDS_LIST_NAME          = "GetFriendsList";

    // SET FRIENDS LIST DISPLAY
    public const string SET_FRIENDS_LIST_DISPLAY_NAME  = "SetFriendDisplay";

    // GET MEDIAS
    public const string GET_MEDIAS_NAME                = "GetMedias";
    /// <summary>
    /// GetMedias expects its language under this name, not VAR_LANG.
    /// </summary>
    public const string GET_MEDIAS_VAR_LANG            = "langue";

    // BLOCK FRIEND
    public const string BLOCK_FRIEND_NAME              = "FriendsBan";
    public const string BLOCK_FRIEND_VAR_BLOCKED_ID    = "id_user_ignore";

    // FRIEND ACTIONS
    public const string ADD_FRIEND_NAME                = "FriendAddIphone";
    /// <summary>
    /// This name and ADD_FRIEND_NAME are passed to CallFriendAction, which uses each as both the
    /// service argument and the call name.
    /// </summary>
    public const string REMOVE_FRIEND_NAME             = "FriendRemoveIphone";

    // BAN ACTIONS
    public const string BAN_USER_NAME                  = "UserBanIphone";
    /// <summary>
    /// Ban and unban names go through CallFriendAction with VAR_BAN_ID as the id parameter.
    /// </summary>
    public const string UNBAN_USER_NAME                = "UserUnBanIphone";

    // NEW FRIENDS SEEN
    public const string NEW_FRIENDS_SEEN_NAME          = "FriendsRead";

    // NEW MESSAGE SEEN
    public const string NEW_MESSAGES_SEEN_NAME         = "MessageRead";
    /// <summary>
    /// Id of the last message the user has seen, sent by CallNewMessagesSeen.
    /// </summary>
    public const string NEW_MESSAGES_SEEN_VAR_LAST_MSG_ID = "lastId";

    // MESSAGE SEND
    public const string SEND_MESSAGE_NAME              = "MessageSend"; 
    /// <summary>
    /// The recipient id and text of CallSendMessage; the text is URI-escaped before it is stored
    /// here.
    /// </summary>
    public const string SEND_MESSAGE_VAR_DEST_ID       = "id_dest";
    /// <summary>
    /// Holds the message body after System.Uri.EscapeUriString.
    /// </summary>
    public const string SEND_MESSAGE_VAR_MESSAGE       = "message";

    // PREFERENCES UPDATE
    public const string UPDATE_PREFERENCES_NAME                     = "UpdatePreferences";
    /// <summary>
    /// Parameter names for an update-preferences request; CallSetAlertPreference uses the alert
    /// names below instead.
    /// </summary>
    public const string UPDATE_PREFERENCES_VAR_BIT_FIELD_PREF       = "preferences";
    public const string UPDATE_PREFERENCES_VAR_METRIC               = "metric";
    public const string UPDATE_PREFERENCES_VAR_MAP_BOAT_COLOR       = "color";

    // ALERT PREF
    public const string SET_ALERT_PREF_NAME                         = "SetAlertPreference";
    /// <summary>
    /// Alert id and on/off state sent by CallSetAlertPreference; the state goes as a bool, not as
    /// 0/1.
    /// </summary>
    public const string SET_ALERT_PREF_VAR_ALERT_ID                 = "idAlert";
    /// <summary>
    /// Receives the bool isActivated directly.
    /// </summary>
    public const string SET_ALERT_PREF_VAR_ACTIVATED                = "activated";

    // CREDIT USE
    public const string CREDITS_USE_NAME                            = "CreditsUse";
    /// <summary>
    /// Which of these CallCreditsUse fills depends on its targetUserId and isTeamMode inputs;
    /// arguments it does not need are passed as null.
    /// </summary>
    public const string CREDITS_USE_VAR_TARGET_USER_ID              = "id_user_cible";
    /// <summary>
    /// Sent only on the branch where targetUserId is zero or more.
    /// </summary>
    public const string CREDITS_USE_VAR_OPTION_ID                   = "id_option";
    /// <summary>
    /// Sent only on the branch where targetUserId is negative.
    /// </summary>
    public const string CREDITS_USE_VAR_NUM_CREDITS                 = "nb_credits";
    /// <summary>
    /// Custom text sent with the credit count on the negative-target branch.
    /// </summary>
    public const string CREDITS_USE_VAR_CUSTOM_MSG                  = "customTxt";
    /// <summary>
    /// Sent together with the option id on the non-negative-target branch.
    /// </summary>
    public const string CREDITS_USE_VAR_ARTICLE_ID                  = "id_article";

	// GetUserIphone
	public const string GET_PORTAL_INFO					= "GetUserIphone";
	
	// GetUserFriends
	public const string GET_USER_FRIENDS				= "GetUserFriends";

	// getUserInformation
	public const string GET_USER_INFORMATIONS			= "GetUserInfo";
	// GetListChallenges
	public const string GET_CHALLENGES_LIST				= "GetListChallenges";
	// GetRoomAccessConfirmation
	public const string GET_CHALLENGE_ACCESS			= "GetRoomAccessConfirmation";

	// getArticles
	public const string GET_ARTILCES_NAME				= "GetArticles";
	/// <summary>
	/// Version parameter for CallGetArticles, whose default value is 2.
	/// </summary>
	public const string GET_ARTILCES_VAR_VERSION		= "version";

	// getConfig
	public const string GET_CONFIG						= "GetConfigFlash";

	// authInscription
	public const string AUTH_INSCRIPTION				= "AuthInscription";
	// authForgotPassword
	public const string AUTH_FORGOT_PASSWORD			= "AuthForgotPassword";

    // SendMailValidation
    public const string AUTH_CONFIRM_MAIL               = "SendMailValidation";

	// authLoginKey
	public const string AUTH_LOGIN_KEY					= "AuthLoginXml";
	/// <summary>
	/// The login-key request names its secret "pass", unlike the "password" name used by the email
	/// logins.
	/// </summary>
	public const string AUTH_LOGIN_KEY_VAR_PASSWORD		= "pass";
	/// <summary>
	/// Version string for CallAuthLoginKey, defaulting to "vr2010".
	/// </summary>
	public const string AUTH_LOGIN_KEY_KEY_VERSION		= "version";

	// authLoginPass
	public const string AUTH_LOGIN_PASSWORD				= "AuthLoginIphone";
    /// <summary>
    /// Service name used by CallAuthLoginPortal; the other email logins use AUTH_LOGIN_PASSWORD.
    /// </summary>
    public const string AUTH_LOGIN                      = "AuthLogin";
    /// <summary>
    /// These three names are reused well beyond login: the language name appears in portal-info,
    /// challenge, news and friend requests, and the password name carries the optional room
    /// password in CallGetChallengeAccess.
    /// </summary>
    public const string AUTH_LOGIN_PASSWORD_VAR_EMAIL   = "email";
	/// <summary>
	/// Also the parameter name for the already-hashed password in registration and for a
	/// challenge-room password.
	/// </summary>
	public const string AUTH_LOGIN_PASSWORD_VAR_PASSWORD = "password";
	/// <summary>
	/// Shared language parameter for most calls made after login.
	/// </summary>
	public const string AUTH_LOGIN_PASSWORD_VAR_LANGUAGE = "language";

	// checkName
	public const string AUTH_CHECK_NAME					= "IsNameAvailable";

	// NewsList
	public const string NEWS_LIST						= "NewsListIphone";
	// NewsDetails
	public const string NEWS_DETAILS					= "NewsDetailsIphone";
	/// <summary>
	/// Id of the news item that CallNewsDetails fetches.
	/// </summary>
	public const string VAR_NEWS_ID						= "id_news";
    /// <summary>
    /// Challenge id parameter, sent as a string by CallGetChallengeAccess and as an int by the
    /// ranking calls.
    /// </summary>
    public const string VAR_CHALLENGE_ID                = "id_challenge";

	// additional variable for services
	public const string APP_KEY_NAME					= "app_key";
	/// <summary>
	/// Carries numMax, the number of entries requested by CallGetChallengeTopRanking.
	/// </summary>
	public const string VAR_LENGTH						= "length";

    // mail validation key
    public const string MAIL_VALIDATION_KEY             = "MAIL_VALIDATION_KEY_PLACEHOLDER";



    // PURCHASE RECEIPT VERIF
    public const string VERIF_PURCHASE_RECEIPT_ANDROID  = "VerifReceiptAndroid";
    public const string VERIF_PURCHASE_RECEIPT_IOS      = "VerifReceiptIphone";
    /// <summary>
    /// Receipt and signature parameters for CallVerifPurchaseReceipt; the signature argument is
    /// always added, even when null.
    /// </summary>
    public const string VERIF_PURCHASE_RECEIPT_VAR_RECEIPT = "receipt";
    public const string VERIF_PURCHASE_RECEIPT_VAR_SIGNATURE = "signature";

    // GetInapp
    public const string GET_INAPP_PURCHASES             = "GetIAPs";

    // GetChallengeTopRanking
    public const string GET_CHALLENGE_TOP_RANKING       = "GetChallengeTopRanking";

    // GetChallengeUserRanking
    public const string GET_CHALLENGE_USER_RANKING      = "GetUserChallengeRanking";

    /// <summary>
    /// Calls the vehicle definition.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="boatId">Boat identifier.</param>
    /// <param name="userKey">User key.</param>
    public static void CallVehicleDefinition(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int boatId, int userId = -1, string userKey = null)
    {
        // The service name goes both in this argument and as the first parameter of Call; the two
        // must match.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, VEHICLE_DEF_NAME, false, true);
        // The boat id is required and has no default; it travels under the vehicle-specific
        // parameter name.
        ServiceArgument boatIdArg = new ServiceArgument(VEHICLE_DEF_VAR_BOAT_ID, boatId, true, true);
        // With the default userId of -1, or any negative value, the user id argument is still
        // sent, but with a null value. Any id of 0 or more is sent as is, so 0 counts as a real
        // id.
        ServiceArgument userIdArg = userId > -1 ? new ServiceArgument(VAR_USER_ID, userId, true, true) : new ServiceArgument(VAR_USER_ID, null, true, true);
        // userKey defaults to null and is passed through unchanged, so an anonymous request
        // carries a null key.
        ServiceArgument localKeyArg = new ServiceArgument(VEHICLE_DEF_KEY_USER_KEY, userKey, false, true);
        // Uses the default endpoint. The reply is typed only as ServiceResponseBase, so the
        // callback can rely on CheckResponse but not on vehicle-specific fields.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(VEHICLE_DEF_NAME, serviceCallback, serviceArg, boatIdArg, userIdArg, localKeyArg);
    }

    /// <summary>
    /// Calls the get credits.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="userKey">User key.</param>
    public static void CallGetCredits(ServiceCaller<ServiceResponseGetCredits>.SignalOnServiceResponseHandler serviceCallback, int userId, string userKey)
    {
        // Builds the same id/key triple as the other keyed calls, but sends it to the portal
        // script instead of the default endpoint.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_CREDITS_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // The URL is the current portal base plus the iphone service script path; a change in
        // GetCurrentPortalUrl redirects this request along with every other portal call.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseGetCredits>(GET_CREDITS_NAME, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, localKeyArg);
    }

    /// <summary>
    /// Calls the log error.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="content">Content.</param>
    /// <param name="url">URL.</param>
    public static void CallLogError(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, string content, string url = null)
    {
        // Unlike most helpers, no KEY_SERVICE argument is built here; the operation is named only
        // by the first parameter of Call.
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument contentArg = new ServiceArgument(LOG_ERROR_VAR_CONTENT, content, true, true);
        // url defaults to null and is still sent as an argument.
        ServiceArgument urlArg = new ServiceArgument(LOG_ERROR_VAR_URL, url, true, true);
        // The callback gets a plain ServiceResponseBase, so only success or failure can be read
        // from it.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(LOG_ERROR_NAME, serviceCallback, userIdArg, contentArg, urlArg);
    }

    /// <summary>
    /// Calls the get user info.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="boatId">Boat identifier.</param>
    /// <param name="lang">Lang.</param>
    /// <param name="userKey">User key.</param>
    public static void CallGetUserInfo(ServiceCaller<ServiceResponseGetUserInfo>.SignalOnServiceResponseHandler serviceCallback, int userId, int boatId, string lang, string userKey)
    {
        // Sends the user id, boat id and language together; the key goes last under KEY_USER_KEY.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_USER_INFO_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument boatIdArg = new ServiceArgument(VAR_BOAT_ID, boatId, true, true);
        // Uses the short VAR_LANG name, not the longer language parameter used by the portal
        // calls.
        ServiceArgument langArg = new ServiceArgument(VAR_LANG, lang, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // The reply arrives as ServiceResponseGetUserInfo on the default endpoint.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseGetUserInfo>(GET_USER_INFO_NAME, serviceCallback, serviceArg, userIdArg, boatIdArg, langArg, localKeyArg);
    }

    /// <summary>
    /// Calls the user media.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="lang">Lang.</param>
    public static void CallGetUserMedia(ServiceCaller<ServiceResponseGetUserMedia>.SignalOnServiceResponseHandler serviceCallback, int userId, string lang)
    {
        // Needs no user key: only the service name, user id and language are sent.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_USER_MEDIA, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument langArg = new ServiceArgument(VAR_LANG, lang, true, true);
        // Replies arrive typed as ServiceResponseGetUserMedia.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseGetUserMedia>(GET_USER_MEDIA, serviceCallback, serviceArg, userIdArg, langArg);
    }

    /// <summary>
    /// Calls the search users.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="pseudo">Pseudo.</param>
    /// <param name="userKey">User key.</param>
    public static void CallSearchUsers(ServiceCaller<ServiceResponseSearchUsers>.SignalOnServiceResponseHandler serviceCallback, int userId, string pseudo, string userKey)
    {
        // Same arguments as the portal search below, but sent through Call to the default endpoint
        // under SEARCH_USERS_NAME.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, SEARCH_USERS_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        // The search text goes under the nickname parameter; it is passed as given, with no
        // trimming or escaping here.
        ServiceArgument pseudoArg = new ServiceArgument(VAR_NICKNAME, pseudo, true, true);
        // Search requests carry the key under the alternate "cle" name.
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY_ALT, userKey, false, true);
        Singleton<ServiceManager>.Instance.Call<ServiceResponseSearchUsers>(SEARCH_USERS_NAME, serviceCallback, serviceArg, userIdArg, pseudoArg, localKeyArg);
    }
    /// <summary>
    /// Calls the search users in portal webservice
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="pseudo">Pseudo.</param>
    /// <param name="userKey">User key.</param>
    public static void CallSearchUsersPortal(ServiceCaller<ServiceResponseSearchUsers>.SignalOnServiceResponseHandler serviceCallback, int userId, string pseudo, string userKey)
    {
        // Mirrors CallSearchUsers argument for argument; only the service name and the target URL
        // differ, and both reply as ServiceResponseSearchUsers.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, SEARCH_USERS_PORTAL, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument pseudoArg = new ServiceArgument(VAR_NICKNAME, pseudo, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY_ALT, userKey, false, true);
        // Routes the request to the portal script instead of the default endpoint.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseSearchUsers>(SEARCH_USERS_PORTAL, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, pseudoArg, localKeyArg);
    }

    /// <summary>
    /// Calls the friends action. (Ajouter / Supprimer un ami)
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="friendId">Friend identifier.</param>
    /// <param name="isAdd">If set to <c>true</c> is add.</param>
    /// <param name="userKey">User key.</param>
    public static void CallFriendsAction(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, int friendId, bool isAdd, string userKey)
    {
        // Add and remove share one service name; the action argument tells them apart.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, FRIENDS_ACTION_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument friendIdArg = new ServiceArgument(VAR_FRIEND_ID, friendId, true, true);
        // The action value is 0 for add and 1 for remove. This is the reverse of the display flag
        // in CallSetFriendListDisplay, where 1 means true.
        ServiceArgument actionArg = new ServiceArgument(VAR_ACTION, (isAdd ? 0 : 1), true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // Uses the default endpoint, unlike CallFriendAdd/CallFriendRemove, which reach the portal
        // under separate service names.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(FRIENDS_ACTION_NAME, serviceCallback, serviceArg, userIdArg, friendIdArg, actionArg, localKeyArg);
    }

    /// <summary>
    /// Calls the set friends display. (Affichage d'un ami dans la liste)
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="friendId">Friend identifier.</param>
    /// <param name="shouldDisplay">If set to <c>true</c> should display.</param>
    /// <param name="userKey">User key.</param>
    public static void CallSetFriendListDisplay(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, int friendId, bool shouldDisplay, string userKey)
    {
        // Sets whether one friend appears in the list, identified by friendId.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, SET_FRIENDS_LIST_DISPLAY_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument friendIdArg = new ServiceArgument(VAR_FRIEND_ID, friendId, true, true);
        // The bool is turned into 1 for shown and 0 for hidden before sending.
        ServiceArgument shouldDisplayArg = new ServiceArgument(VAR_DISPLAY, (shouldDisplay ? 1 : 0), true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(SET_FRIENDS_LIST_DISPLAY_NAME, serviceCallback, serviceArg, userIdArg, friendIdArg, shouldDisplayArg, localKeyArg);
    }

    /// <summary>
    /// Calls the get medias.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="lang">Lang.</param>
    public static void CallGetMedias(ServiceCaller<ServiceResponseGetMedias>.SignalOnServiceResponseHandler serviceCallback, string lang)
    {
        // The only argument is the language, under "langue"; no service argument, user id or key
        // is sent.
        ServiceArgument langArg = new ServiceArgument(GET_MEDIAS_VAR_LANG, lang, true, true);
        // The reply arrives as ServiceResponseGetMedias on the default endpoint.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseGetMedias>(GET_MEDIAS_NAME, serviceCallback, langArg);
    }

    /// <summary>
    /// Calls the new friends seen.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="userKey">User key.</param>
    public static void CallNewFriendsSeen(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, string userKey)
    {
        // Marks new friends as seen for the user; only the id and key are sent with the service
        // name.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, NEW_FRIENDS_SEEN_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // Replies only with the base response, so the callback learns success or failure.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(NEW_FRIENDS_SEEN_NAME, serviceCallback, serviceArg, userIdArg, localKeyArg);
    }

    /// <summary>
    /// Calls the new messages seen.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="lastMsgId">Last message identifier.</param>
    /// <param name="userKey">User key.</param>
    public static void CallNewMessagesSeen(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, int lastMsgId, string userKey)
    {
        // Marks messages as read for the user, up to the given last message id.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, NEW_MESSAGES_SEEN_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        // lastMsgId is sent as an int under "lastId"; the server decides what counts as read.
        ServiceArgument lastMsgIdArg = new ServiceArgument(NEW_MESSAGES_SEEN_VAR_LAST_MSG_ID, lastMsgId, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(NEW_MESSAGES_SEEN_NAME, serviceCallback, serviceArg, userIdArg, lastMsgIdArg, localKeyArg);
    }

    /// <summary>
    /// Calls the send message.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="destId">Destination identifier.</param>
    /// <param name="message">Message.</param>
    /// <param name="userKey">User key.</param>
    public static void CallSendMessage(ServiceCaller<ServiceResponseSendMessage>.SignalOnServiceResponseHandler serviceCallback, int userId, int destId, string message, string userKey)
    {
        // Sends a text message from userId to destId; the reply is typed as
        // ServiceResponseSendMessage.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, SEND_MESSAGE_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument destIdArg = new ServiceArgument(SEND_MESSAGE_VAR_DEST_ID, destId, true, true);
        // EscapeUriString throws ArgumentNullException on a null message, so callers must pass a
        // string. It percent-escapes spaces and non-ASCII text but leaves reserved characters such
        // as '&' and '=' as they are; for example "hi there" becomes "hi%20there".
        ServiceArgument messageArg = new ServiceArgument(SEND_MESSAGE_VAR_MESSAGE, System.Uri.EscapeUriString(message), true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        Singleton<ServiceManager>.Instance.Call<ServiceResponseSendMessage>(SEND_MESSAGE_NAME, serviceCallback, serviceArg, userIdArg, destIdArg, messageArg, localKeyArg);
    }

    /// <summary>
    /// Calls the set alert preference.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="alertId">Alert identifier.</param>
    /// <param name="isActivated">If set to <c>true</c> is activated.</param>
    /// <param name="userKey">User key.</param>
    public static void CallSetAlertPreference(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, int alertId, bool isActivated, string userKey, string pKey)
    {
        // Needs both the user key and a caller-supplied p-key, sent last.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, SET_ALERT_PREF_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument alertIdArg = new ServiceArgument(SET_ALERT_PREF_VAR_ALERT_ID, alertId, true, true);
        // The bool is passed to ServiceArgument as a bool, unlike the display and action flags,
        // which are turned into ints first.
        ServiceArgument isActivatedArg = new ServiceArgument(SET_ALERT_PREF_VAR_ACTIVATED, isActivated, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // pKey comes from the caller here, not from Constants.IMG_STR.
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, pKey, false, true);

        // The argument order matches the build order above: service, user, alert, state, then the
        // two keys.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(SET_ALERT_PREF_NAME, serviceCallback, serviceArg, userIdArg, alertIdArg, isActivatedArg, localKeyArg, pKeyArg);
    }

    /// <summary>
    /// Calls the credits use.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="userKey">User key.</param>
    public static void CallCreditsUse(ServiceCaller<ServiceResponseCreditUse>.SignalOnServiceResponseHandler serviceCallback, int userId, string userKey, int articleId, int numCredits, int optionId, int targetUserId = -1, bool isTeamMode = false, string customMsg = null)
    {
        // The service name and user id are always sent; the other arguments depend on the branch
        // below.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, CREDITS_USE_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);

        // These five start as null and stay null on the branch that does not set them; null
        // entries are still passed to Call in fixed positions.
        ServiceArgument targetUserIdArg = null;
        ServiceArgument numCreditsArg = null;
        ServiceArgument customMsgArg = null; // Custom text for message to use credit on a team mate

        ServiceArgument articleIdArg = null;
        ServiceArgument optionIdArg = null;

        // With the default targetUserId of -1 this branch runs: it sends the target id (-1
        // itself), the credit count and the custom text, and leaves the article and option null.
        // For example, targetUserId -1, numCredits 5 sends id_user_cible=-1, nb_credits=5 and
        // customTxt.
        if (targetUserId < 0) {
            targetUserIdArg = new ServiceArgument(CREDITS_USE_VAR_TARGET_USER_ID, targetUserId, true, true);
            numCreditsArg = new ServiceArgument(CREDITS_USE_VAR_NUM_CREDITS, numCredits, true, true);
            customMsgArg = new ServiceArgument(CREDITS_USE_VAR_CUSTOM_MSG, customMsg, true, true);
        } else {
            if (isTeamMode) {
                targetUserIdArg = new ServiceArgument(CREDITS_USE_VAR_TARGET_USER_ID, targetUserId, true, true);
            }
            articleIdArg = new ServiceArgument(CREDITS_USE_VAR_ARTICLE_ID, articleId, true, true);
            optionIdArg = new ServiceArgument(CREDITS_USE_VAR_OPTION_ID, optionId, true, true);
        }

        // The key is built last and appended after all the optional arguments.
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // The argument list always has ten entries; unused ones are null, and ServiceManager
        // receives them as such.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseCreditUse>(CREDITS_USE_NAME, serviceCallback, serviceArg, userIdArg, targetUserIdArg, numCreditsArg, customMsgArg, articleIdArg, optionIdArg, localKeyArg);
    }

    /// <summary>
    /// Calls the get articles.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="userKey">User key.</param>
    /// <param name="version">Version.</param>
    public static void CallGetArticles(ServiceCaller<ServiceResponseGetArticles>.SignalOnServiceResponseHandler serviceCallback, int userId, string userKey, int version = 2)
    {
        // Fetches the article catalogue; version defaults to 2 and is sent as an int.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_ARTILCES_NAME, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument versionArg = new ServiceArgument(GET_ARTILCES_VAR_VERSION, version, true, true);
        // Uses the alternate "cle" key name, like the search calls.
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY_ALT, userKey, false, true);
        // The reply is typed as ServiceResponseGetArticles.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseGetArticles>(GET_ARTILCES_NAME, serviceCallback, serviceArg, userIdArg, versionArg, localKeyArg);
    }

    /// <summary>
    /// Calls the get config.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    public static void CallGetConfig(ServiceCaller<ServiceResponseGetConfig>.SignalOnServiceResponseHandler serviceCallback)
    {
        // Sends only the service name, so it can run before any user is known.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_CONFIG, false, true);
        // The reply is typed as ServiceResponseGetConfig, on the default endpoint.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseGetConfig>(GET_CONFIG, serviceCallback, serviceArg);
    }

    /// <summary>
    /// Calls the auth login key.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="passKey">Password key.</param>
    /// <param name="version">Version.</param>
    public static void CallAuthLoginKey(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, string passKey, string version = "vr2010")
    {

        // Logs in with a stored key instead of an email and password; the service name is
        // AUTH_LOGIN_KEY.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_LOGIN_KEY, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        // The key goes under "pass" with the data flag true, unlike the user keys of other calls,
        // which use false.
        ServiceArgument keyArg = new ServiceArgument(AUTH_LOGIN_KEY_VAR_PASSWORD, passKey, true, true);
        // version defaults to the string "vr2010".
        ServiceArgument versionArg = new ServiceArgument(AUTH_LOGIN_KEY_KEY_VERSION, version, true, true);
        // The reply is the base type, so only success can be read from it.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(AUTH_LOGIN_KEY, serviceCallback, serviceArg, userIdArg, keyArg, versionArg);

    }

    /// <summary>
    /// Calls the auth login pass.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="email">Email.</param>
    /// <param name="password">Password.</param>
    /// <param name="language">Language.</param>
    /// <param name="pKey">P key.</param>
    public static void CallAuthLoginPass(ServiceCaller<ServiceResponseLoginPass>.SignalOnServiceResponseHandler serviceCallback, string email, string password, string language, string pKey)
    {
        // Email login on the default endpoint; the overload below sends the same arguments to a
        // caller-given base URL.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_LOGIN_PASSWORD, false, true);
        ServiceArgument emailArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_EMAIL, email, true, true);
        ServiceArgument passwordArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_PASSWORD, password, true, true);
        ServiceArgument languageArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
        // The caller supplies the p-key.
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, pKey, false, true);

        // The reply is typed as ServiceResponseLoginPass.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseLoginPass>(AUTH_LOGIN_PASSWORD, serviceCallback, serviceArg, emailArg, passwordArg, languageArg, pKeyArg);
    }

    /// <summary>
    /// Same request as the overload above, but sent to eventUrl. eventUrl must be a base without a
    /// trailing slash and without the service script path, since the path is appended directly.
    /// </summary>
    public static void CallAuthLoginPass(ServiceCaller<ServiceResponseLoginPass>.SignalOnServiceResponseHandler serviceCallback, string eventUrl, string email, string password, string language, string pKey)
    {
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_LOGIN_PASSWORD, false, true);
        ServiceArgument emailArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_EMAIL, email, true, true);
        ServiceArgument passwordArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_PASSWORD, password, true, true);
        ServiceArgument languageArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, pKey, false, true);

        // Appends the script path without the "/iphone" segment that the portal calls use, so
        // eventUrl must point at the level where that path exists.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseLoginPass>(AUTH_LOGIN_PASSWORD, serviceCallback, eventUrl + "/core/Service/ServiceCaller.php", serviceArg, emailArg, passwordArg, languageArg, pKeyArg);
    }

    /// <summary>
    /// Email login against the portal under the AUTH_LOGIN service name rather than
    /// AUTH_LOGIN_PASSWORD.
    /// </summary>
    public static void CallAuthLoginPortal(ServiceCaller<ServiceResponseLoginPass>.SignalOnServiceResponseHandler serviceCallback, string email, string password, string language, string pKey)
    {
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_LOGIN, false, true);
        ServiceArgument emailArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_EMAIL, email, true, true);
        ServiceArgument passwordArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_PASSWORD, password, true, true);
        ServiceArgument languageArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
        // The p-key value comes from Constants.IMG_STR(2).
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(2), false, true);

        // Reaches the portal script and replies as ServiceResponseLoginPass, like the other
        // logins.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseLoginPass>(AUTH_LOGIN, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, emailArg, passwordArg, languageArg, pKeyArg);
    }

    /// <summary>
    /// Calls the auth inscription portal.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="email">Email.</param>
    /// <param name="passwordSHA1">Password (already encrypted in SHA1).</param>
    /// <param name="name">Name.</param>
    /// <param name="language">Language.</param>
    public static void CallAuthInscriptionPortal(ServiceCaller<ServiceResponseLoginPass>.SignalOnServiceResponseHandler serviceCallback, string email, string passwordSHA1, string name, string language)
    {
        // Registers a new account on the portal; a successful reply is typed as
        // ServiceResponseLoginPass, the same as a login.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_INSCRIPTION, false, true);
        ServiceArgument emailArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_EMAIL, email, true, true);
        // The hashed password is sent under the same "password" name used by the plain logins; no
        // hashing happens here.
        ServiceArgument passwordArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_PASSWORD, passwordSHA1, true, true);
        // The chosen name goes under "nickname", not the "pseudo" name used by search and
        // portal-info.
        ServiceArgument nickArg = new ServiceArgument(VAR_NICK, name, true, true);
        ServiceArgument languageArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
        // Registration uses Constants.IMG_STR(1) as its p-key, unlike the portal login, which uses
        // IMG_STR(2).
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(1), false, true);

        // Argument order: service, email, password, nickname, language, p-key.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseLoginPass>(AUTH_INSCRIPTION, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, emailArg, passwordArg, nickArg, languageArg, pKeyArg);
    }

    /// <summary>
    /// Calls the auth forgot password.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="email">Email.</param>
    /// <param name="language">Language.</param>
    public static void CallAuthForgotPassword(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, string email, string language)
    {
        // Asks the portal to start a password reset for the email.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_FORGOT_PASSWORD, false, true);
        ServiceArgument emailArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_EMAIL, email.Trim(), true, true);
        ServiceArgument languageArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
        // Uses the same IMG_STR(1) p-key as registration.
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(1), false, true);

        // The reply is the base type, so only success can be read from it.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseBase>(AUTH_FORGOT_PASSWORD, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, emailArg, languageArg, pKeyArg);
    }

    /// <summary>
    /// Calls the check username.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="name">Name.</param>
    public static void CallCheckUsername(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, string name)
    {
        // Checks whether a name is free; the request has no user id or key, so it can run before
        // login.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_CHECK_NAME, false, true);
        // The name is sent as given; no trimming happens here, unlike the email in
        // CallAuthForgotPassword.
        ServiceArgument nameArg = new ServiceArgument(VAR_NAME, name, true, true);
        // The base reply's State/Error carry the answer, read through CheckResponse.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseBase>(AUTH_CHECK_NAME, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, nameArg);
    }

    /// <summary>
    /// Calls the send validation mail.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="email">Email.</param>
    public static void CallSendValidationMail(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, string email)
    {
        // Asks the portal to send an email-validation message to the given address.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, AUTH_CONFIRM_MAIL, false, true);
        ServiceArgument emailArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_EMAIL, email, true, true);
        // The p-key here is the fixed MAIL_VALIDATION_KEY constant rather than an IMG_STR value.
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, MAIL_VALIDATION_KEY, false, true);

        // Sent to the portal script; the reply is the base type.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseBase>(AUTH_CONFIRM_MAIL, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, emailArg, pKeyArg);
    }

	/// <summary>
	/// Gets the portal info.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="nickname">Nickname.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallGetPortalInfo(ServiceCaller<ServiceResponseGetPortalInfo>.SignalOnServiceResponseHandler serviceCallback, int userId, string nickname, string language, string userKey)
	{
		// This and the next two portal helpers send the same six arguments and differ only in
		// service name and reply type.
		ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_PORTAL_INFO, false, true);
		ServiceArgument userIdArg 	  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		// The nickname goes under "pseudo".
		ServiceArgument nicknameArg   = new ServiceArgument(VAR_NICKNAME, nickname, true, true);
		ServiceArgument languageArg   = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		// The user key uses the "clef" name.
		ServiceArgument userKeyArg    = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
		// The app key is sent under "app_key" rather than "pKey", with the Constants.IMG_STR(2)
		// value.
		ServiceArgument pKeyArg       = new ServiceArgument(APP_KEY_NAME, Constants.IMG_STR(2), false, true);

		// The reply is typed as ServiceResponseGetPortalInfo.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseGetPortalInfo>(GET_PORTAL_INFO, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, nicknameArg, languageArg, userKeyArg, pKeyArg);
	}

	/// <summary>
	/// Gets the user friends.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="nickname">Nickname.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallGetUserFriends(ServiceCaller<ServiceResponseGetUserFriends>.SignalOnServiceResponseHandler serviceCallback, int userId, string nickname, string language, string userKey)
	{
		// Same argument set as CallGetPortalInfo, under the GetUserFriends service name.
		ServiceArgument serviceArg 	  = new ServiceArgument(KEY_SERVICE, GET_USER_FRIENDS, false, true);
		ServiceArgument userIdArg 	  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		ServiceArgument nicknameArg   = new ServiceArgument(VAR_NICKNAME, nickname, true, true);
		ServiceArgument languageArg   = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		ServiceArgument userKeyArg    = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
		// Like the other portal user calls, the app key travels as "app_key".
		ServiceArgument pKeyArg       = new ServiceArgument(APP_KEY_NAME, Constants.IMG_STR(2), false, true);

		// The reply is typed as ServiceResponseGetUserFriends.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseGetUserFriends>(GET_USER_FRIENDS, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, nicknameArg, languageArg, userKeyArg, pKeyArg);
	}

	/// <summary>
	/// Gets the user informations.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="nickname">Nickname.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallGetUserInformations(ServiceCaller<ServiceResponseGetUserInformations>.SignalOnServiceResponseHandler serviceCallback, int userId, string nickname, string language, string userKey)
	{
		// Uses GET_USER_INFORMATIONS, which holds the same "GetUserInfo" string as
		// GET_USER_INFO_NAME, but goes to the portal with different arguments than
		// CallGetUserInfo.
		ServiceArgument serviceArg 	  = new ServiceArgument(KEY_SERVICE, GET_USER_INFORMATIONS, false, true);
		ServiceArgument userIdArg 	  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		ServiceArgument nicknameArg   = new ServiceArgument(VAR_NICKNAME, nickname, true, true);
		ServiceArgument languageArg   = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		ServiceArgument userKeyArg    = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
		// Sent under "app_key", as in the two portal helpers above.
		ServiceArgument pKeyArg       = new ServiceArgument(APP_KEY_NAME, Constants.IMG_STR(2), false, true);

		// The reply is typed as ServiceResponseGetUserInformations, not the
		// ServiceResponseGetUserInfo used by CallGetUserInfo.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseGetUserInformations>(GET_USER_INFORMATIONS, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, nicknameArg, languageArg, userKeyArg, pKeyArg);
	}

	/**
	 * On récupère la liste des challenges
	 */
	/// <summary>
	/// Calls the get challenge list.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	/// <param name="lobby_ids">Lobby identifiers</param>  
	public static void CallGetChallengeList(ServiceCaller<ServiceResponseGetListChallenges>.SignalOnServiceResponseHandler serviceCallback, string roomServerUrl, int userId, string language, string userKey, string lobby_ids = "1")
	{
		// Lists challenges from a room server; roomServerUrl is the full target, with no path
		// appended.
		ServiceArgument serviceArg 	= new ServiceArgument(KEY_SERVICE, GET_CHALLENGES_LIST, false, true);
		ServiceArgument userIdArg 	  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		ServiceArgument languageArg   = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		// lobby_ids is a string that defaults to "1" and is sent unchanged, so any list format is
		// up to the caller.
		ServiceArgument lobby_idsArg   = new ServiceArgument(VAR_LOBBY_IDS, lobby_ids, true, true);
		// The user key goes last here, after the lobby ids.
		ServiceArgument userKeyArg    = new ServiceArgument(KEY_USER_KEY, userKey, false, true);

		// The target is exactly the URL the caller passes.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseGetListChallenges>(GET_CHALLENGES_LIST, serviceCallback, roomServerUrl, serviceArg, userIdArg, languageArg, lobby_idsArg, userKeyArg);
	}

	/**
	 * Get room access
	 */
	/// <summary>
	/// Calls the get challenge access.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	/// <param name="challengeId">Challenge identifier.</param>
	/// <param name="password">Password.</param>
	public static void CallGetChallengeAccess(ServiceCaller<ServiceResponGetChallengeAccess>.SignalOnServiceResponseHandler serviceCallback, string roomServerUrl, int userId, string language, string userKey, string challengeId, string password = null)
	{
		// Requests access to one challenge room on the given room server; the challenge id is
		// passed as a string.
		ServiceArgument serviceArg 	  = new ServiceArgument(KEY_SERVICE, GET_CHALLENGE_ACCESS, false, true);
		ServiceArgument userIdArg 	  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		ServiceArgument languageArg   = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		// Unlike the ranking calls, this sends the challenge id as a string.
		ServiceArgument challengeIdArg= new ServiceArgument(VAR_CHALLENGE_ID, challengeId, true, true);
		ServiceArgument userKeyArg    = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
		// A room password is sent only when one is given; with a null password the parameter is
		// left out entirely rather than sent with a null value.
		if (password != null) {
			ServiceArgument passwordArg   = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_PASSWORD, password, true, true);

			// With a password, it sits between the challenge id and the user key.
			Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponGetChallengeAccess>(GET_CHALLENGE_ACCESS, serviceCallback, roomServerUrl, serviceArg, userIdArg, languageArg, challengeIdArg, passwordArg, userKeyArg);
		} else {
			// Without a password, the argument list is the same minus passwordArg.
			Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponGetChallengeAccess>(GET_CHALLENGE_ACCESS, serviceCallback, roomServerUrl, serviceArg, userIdArg, languageArg, challengeIdArg, userKeyArg);
		}
	}

	/// <summary>
	/// Calls the news list.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallNewsList(ServiceCaller<ServiceResponseNewsList>.SignalOnServiceResponseHandler serviceCallback, int userId, string language, string userKey)
	{
		// Fetches the news list from the portal for the user and language.
		ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, NEWS_LIST, false, true);
		ServiceArgument userIdArg  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		ServiceArgument languageArg= new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		ServiceArgument userKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
		// The p-key is Constants.IMG_STR(2) under the "pKey" name, not "app_key" as in the portal
		// user calls.
		ServiceArgument pKeyArg= new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(2), false, true);

		// The reply is typed as ServiceResponseNewsList.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseNewsList>(NEWS_LIST, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, languageArg, userKeyArg, pKeyArg);
	}

    /// <summary>
    /// Shared builder for the four add/remove/ban/unban helpers. serviceAction is both the service
    /// argument and the call name, and idUserName picks the parameter name for the other user's id.
    /// For example, CallUserBan passes UserBanIphone and id_ban, so friendId is sent as id_ban.
    /// </summary>
    private static void CallFriendAction(ServiceCaller<ServiceResponseFriendAction>.SignalOnServiceResponseHandler serviceCallback, string serviceAction, string idUserName, int userId, int friendId, string language, string userKey)
    {
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, serviceAction, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        // The id always comes from friendId, whatever name idUserName gives it.
        ServiceArgument friendIdArg = new ServiceArgument(idUserName, friendId, true, true);
        ServiceArgument languageArg = new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
        ServiceArgument userKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // All four actions use the same IMG_STR(2) p-key.
        ServiceArgument pKeyArg= new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(2), false, true);

        // Every action goes to the portal script and replies as ServiceResponseFriendAction.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseFriendAction>(serviceAction, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, friendIdArg, languageArg, userKeyArg, pKeyArg);
    }

	/// <summary>
	/// Calls the friend add.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="friendId">Friend identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallFriendAdd(ServiceCaller<ServiceResponseFriendAction>.SignalOnServiceResponseHandler serviceCallback, int userId, int friendId, string language, string userKey)
	{
        // Sends the friend id as id_friend under the FriendAddIphone service.
        CallFriendAction(serviceCallback, ADD_FRIEND_NAME, VAR_FRIEND_ID, userId, friendId, language, userKey);
	}

	/// <summary>
	/// Calls the friend remove.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="friendId">Friend identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallFriendRemove(ServiceCaller<ServiceResponseFriendAction>.SignalOnServiceResponseHandler serviceCallback, int userId, int friendId, string language, string userKey)
	{
        // Same arguments as the add helper, under the FriendRemoveIphone service.
        CallFriendAction(serviceCallback, REMOVE_FRIEND_NAME, VAR_FRIEND_ID, userId, friendId, language, userKey);
	}

	/// <summary>
	/// Calls the user ban.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="friendId">Friend identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallUserBan(ServiceCaller<ServiceResponseFriendAction>.SignalOnServiceResponseHandler serviceCallback, int userId, int friendId, string language, string userKey)
	{
        // The banned user's id goes under id_ban rather than id_friend.
        CallFriendAction(serviceCallback, BAN_USER_NAME, VAR_BAN_ID, userId, friendId, language, userKey);
	}

	/// <summary>
	/// Calls the user unban.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="friendId">Friend identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallUserUnban(ServiceCaller<ServiceResponseFriendAction>.SignalOnServiceResponseHandler serviceCallback, int userId, int friendId, string language, string userKey)
	{
        // Unban uses the same id_ban parameter as ban; only the service name differs.
        CallFriendAction(serviceCallback, UNBAN_USER_NAME, VAR_BAN_ID, userId, friendId, language, userKey);
	}

	/// <summary>
	/// Calls the news details.
	/// </summary>
	/// <param name="serviceCallback">Service callback.</param>
	/// <param name="userId">User identifier.</param>
	/// <param name="newsId">News identifier.</param>
	/// <param name="language">Language.</param>
	/// <param name="userKey">User key.</param>
	public static void CallNewsDetails(ServiceCaller<ServiceResponseNewsDetails>.SignalOnServiceResponseHandler serviceCallback, int userId, int newsId, string language, string userKey)
	{
		// Fetches one news item by its int id from the portal.
		ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, NEWS_DETAILS, false, true);
		ServiceArgument userIdArg  = new ServiceArgument(VAR_USER_ID, userId, true, true);
		ServiceArgument newsIdArg  = new ServiceArgument(VAR_NEWS_ID, newsId, true, true);
		ServiceArgument languageArg= new ServiceArgument(AUTH_LOGIN_PASSWORD_VAR_LANGUAGE, language, true, true);
		ServiceArgument userKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
		// Same p-key source and name as CallNewsList.
		ServiceArgument pKeyArg= new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(2), false, true);

		// The reply is typed as ServiceResponseNewsDetails.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseNewsDetails>(NEWS_DETAILS, serviceCallback, ServiceManager.GetCurrentPortalUrl() + "/iphone/core/Service/ServiceCaller.php", serviceArg, userIdArg, newsIdArg, languageArg, userKeyArg, pKeyArg);
	}

    /// <summary>
    /// Reads a static JSON ranking page by filling placeholders in a fixed address; no
    /// ServiceArguments are sent. pageId defaults to 1.
    /// </summary>
    public static void CallRankings(ServiceCaller<ServiceJSONRankingList>.SignalOnServiceResponseHandler serviceCallback, int raceId, string legId, int pageId = 1)
    {
        string url = "https://static.sailing-game.example/rankings/%raceId%/%legId%/ranking_%pageNum%.json";
        // Each placeholder is replaced in order. For raceId 5, legId "2" and pageId 1, the path
        // ends in 5/2/ranking_1.json.
        url = url.Replace("%raceId%", raceId.ToString());
        // A null legId makes string.Replace remove the placeholder, leaving an empty path segment.
        // Text in legId is inserted unescaped, and a legId containing "%pageNum%" would be filled
        // in by the next step.
        url = url.Replace("%legId%", legId);
        url = url.Replace("%pageNum%", pageId.ToString());

        // "Rankings" is only the call name passed to ServiceManager; the reply is parsed as
        // ServiceJSONRankingList.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceJSONRankingList>("Rankings", serviceCallback, url);
    }

    /// <summary>
    /// Queries a paged user list at a fixed address; the country and search filters are optional.
    /// </summary>
    public static void CallVSR(ServiceCaller<ServiceJSONResponseVSR>.SignalOnServiceResponseHandler serviceCallback, int pageNum, int perPage, int? countryId = null, string searchQuery = null)
    {

        string url = "https://vsr.sailing-game.example/api/v1/users?page=%pageNum%&per_page=%perPage%&q=%searchQuery%&country_id=%countryId%";
        // For pageNum 3 and perPage 50 the query starts page=3&per_page=50.
        url = url.Replace("%pageNum%", pageNum.ToString());
        url = url.Replace("%perPage%", perPage.ToString());
        // A null countryId turns into an empty string through Nullable ToString, giving
        // country_id= with no value.
        url = url.Replace("%countryId%", countryId.ToString());
        // A null searchQuery removes the placeholder, leaving q= empty. The text is inserted
        // without escaping, after the other placeholders are already filled.
        url = url.Replace("%searchQuery%", searchQuery);
        // "VSR" is the call name; the reply is parsed as ServiceJSONResponseVSR.
        Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceJSONResponseVSR>("VSR", serviceCallback, url);
    }


    // PURCHASE RECEIPT VERIF

    /// <summary>
    /// Calls the verif purchase receipt.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    /// <param name="userId">User identifier.</param>
    /// <param name="userKey">User key.</param>
    /// <param name="receipt">Receipt.</param>
    /// <param name="signature">Signature.</param>
    public static void CallVerifPurchaseReceipt(ServiceCaller<ServiceResponseBase>.SignalOnServiceResponseHandler serviceCallback, int userId, string userKey, string receipt, string signature = null)
    {

        // The service name is set to the Android verification service, and that name is used for
        // both the service argument and the call name.
        string serviceVerif = string.Empty;
        serviceVerif = VERIF_PURCHASE_RECEIPT_ANDROID;

        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, serviceVerif, false, true);
        ServiceArgument userIdArg = new ServiceArgument(VAR_USER_ID, userId, true, true);
        ServiceArgument receiptArg = new ServiceArgument(VERIF_PURCHASE_RECEIPT_VAR_RECEIPT, receipt, true, true);
        ServiceArgument signatureArg = null;
        // The signature argument is added even when signature is null, its default.
        signatureArg = new ServiceArgument(VERIF_PURCHASE_RECEIPT_VAR_SIGNATURE, signature, true, true);
        ServiceArgument localKeyArg = new ServiceArgument(KEY_USER_KEY, userKey, false, true);
        // The p-key is Constants.IMG_STR(1).
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(1), false, true);

        // Sent through Call to the default endpoint; the reply is the base type.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseBase>(serviceVerif, serviceCallback, serviceArg, userIdArg, receiptArg, signatureArg, localKeyArg, pKeyArg);
    }

    /// <summary>
    /// Calls the get inapp purchases.
    /// </summary>
    /// <param name="serviceCallback">Service callback.</param>
    public static void CallGetInappPurchases(ServiceCaller<ServiceResponseGetIAP>.SignalOnServiceResponseHandler serviceCallback)
    {
        // Fetches the in-app purchase list with only the service name and the IMG_STR(1) p-key,
        // with no user id or key.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_INAPP_PURCHASES, false, true);
        ServiceArgument pKeyArg = new ServiceArgument(KEY_P_KEY, Constants.IMG_STR(1), false, true);

        // The reply is typed as ServiceResponseGetIAP.
        Singleton<ServiceManager>.Instance.Call<ServiceResponseGetIAP>(GET_INAPP_PURCHASES, serviceCallback, serviceArg, pKeyArg);
    }

    /// <summary>
    /// Fetches the top entries of one challenge's ranking; numMax defaults to 20 and is sent as
    /// "length".
    /// </summary>
    public static void CallGetChallengeTopRanking(ServiceCaller<ServiceResponseGetChallengeTopRanking>.SignalOnServiceResponseHandler serviceCallback, int idChallenge, int numMax = 20)
    {
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_CHALLENGE_TOP_RANKING, false, true);
        ServiceArgument challengeIdArg = new ServiceArgument(VAR_CHALLENGE_ID, idChallenge, true, true);
        ServiceArgument numMaxArg = new ServiceArgument(VAR_LENGTH, numMax, true, true);
        // Goes through the cached variant with the value 120 and the game-service URL chosen by
        // GameManager.IsProduction, so repeated calls may get an answer without a new request.
        Singleton<ServiceManager>.Instance.CallOverrideUrlCached<ServiceResponseGetChallengeTopRanking>(GET_CHALLENGE_TOP_RANKING, serviceCallback, 120, Constants.GetGameServiceURL( GameManager.IsProduction), serviceArg, challengeIdArg, numMaxArg);
    }

    /// <summary>
    /// Fetches one user's place in a challenge ranking; no key is sent.
    /// </summary>
    public static void CallGetChallengeUserRanking(ServiceCaller<ServiceResponseGetChallengeUserRanking>.SignalOnServiceResponseHandler serviceCallback, int idUser, int idChallenge)
    {
        // The argument order is service, user id, then challenge id.
        ServiceArgument serviceArg = new ServiceArgument(KEY_SERVICE, GET_CHALLENGE_USER_RANKING, false, true);
        ServiceArgument idUserArg = new ServiceArgument(VAR_USER_ID, idUser, true, true);
        ServiceArgument challengeIdArg = new ServiceArgument(VAR_CHALLENGE_ID, idChallenge, true, true);
		// Same game-service URL as the top ranking but not cached, so each call makes a new
		// request.
		Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseGetChallengeUserRanking>(GET_CHALLENGE_USER_RANKING, serviceCallback, Constants.GetGameServiceURL(GameManager.IsProduction), serviceArg, idUserArg, challengeIdArg);
    }
}
