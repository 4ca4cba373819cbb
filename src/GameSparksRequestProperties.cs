/// <summary>
/// Collects, as string constants, the event names and attribute keys used to build requests,
/// grouped by operation: each group pairs an _eventName constant with the keys sent alongside it.
/// Leaderboard short codes are built in two ways: by appending an id to a prefix, or by passing
/// arguments to string.Format with one of the ...Format strings. Several constants share the same
/// text, for example "password", "boatId" and "code", so two equal keys do not imply the same
/// operation. Because they are const, the values are embedded in the referencing code at compile
/// time.
/// </summary>
public struct GameSparksRequestProperties
{
    // LeaderBoards
    public const string LeaderBoardShortCodePrefix = "LDB_Challenge.challengeId.";
    /// <summary>
    /// A complete short code, with no placeholder and no trailing dot. By contrast, appending a
    /// challenge id such as 42 to LeaderBoardShortCodePrefix gives "LDB_Challenge.challengeId.42".
    /// </summary>
    public const string LeaderBoardEloShortCodePrefix = "LDB_elo";
    /// <summary>
    /// Format strings are used with string.Format; {0} is the season, e.g. season 3 gives
    /// "LDB_talririx.season.3".
    /// </summary>
    public const string LeaderBoardTalririxShortCodePrefixFormat = "LDB_talririx.season.{0}";
    /// <summary>
    /// Takes two arguments in order: {0} fills the cntry segment and {1} the season. So
    /// string.Format with "FR" and 3 gives "LDB_mna_country.cntry.FR.season.3".
    /// </summary>
    public const string LeaderBoardTalririxCountryShortCodePrefixFormat = "LDB_mna_country.cntry.{0}.season.{1}";
    /// <summary>
    /// The placeholders are out of order: {1} lands in the challengeId segment and {0} in cntry, so
    /// the country goes first. Passing "FR" and 42 gives
    /// "LDB_Challenge_country.challengeId.42.cntry.FR", and passing them the other way round
    /// silently swaps the segments.
    /// </summary>
    public const string LeaderBoardCountryShortCodeFormat = "LDB_Challenge_country.challengeId.{1}.cntry.{0}";
    /// <summary>
    /// One placeholder; string.Format with 42 gives "LDB_Challenge_match.challengeId.42".
    /// </summary>
    public const string LeaderBoardMatchShortCodePrefixFormat = "LDB_Challenge_match.challengeId.{0}";
    

    // Request attributes (common)
    public const string Common_userId = "userId";
    public const string Common_challengeId = "challengeId";
    public const string Common_leaderboardShortCode = "leaderboardShortCode";
    /// <summary>
    /// Same text as SetUserInfos_email, so both constants produce an identical key.
    /// </summary>
    public const string Common_email = "email";
    /// <summary>
    /// The key text "languageCode" differs from Common_lang ("lang"); the two name different
    /// attributes.
    /// </summary>
    public const string Common_langCode = "languageCode";
    public const string Common_serverRoomName = "serverRoomName";
    public const string Common_schoolLevel = "schoolLevel";
    public const string Common_pageNum = "pageNum";
    public const string Common_pageSize = "pageSize";
    public const string Common_action = "action";
    /// <summary>
    /// Leaderboard paging uses entryCount and offset, which are separate keys from pageNum and
    /// pageSize.
    /// </summary>
    public const string Common_leaderboard_entryCount = "entryCount";
    public const string Common_leaderboard_offset = "offset";
    public const string Common_friendId = "friendId";
    public const string Common_message = "message";
    public const string Common_lang = "lang";
    
    // CreateAccount
    public const string SignupWithMail_eventName = "User_SendPasswordEmail";  // user createAccount event name
    public const string   GetNews_eventName = "Social_getVRmsg";
    /// <summary>
    /// Same text as Common_lang, so both constants produce the single key "lang".
    /// </summary>
    public const string   GetNews_lang = "lang";
    

    // login
    public const string AuthenticateUser_eventName          = "User_SignIn";
    /// <summary>
    /// One of several keys whose text is "password"; UserChangeEmail, UserDeleteAccount,
    /// GetRoomAccessConfirmation and SetUserInfos each have one as well.
    /// </summary>
    public const string AuthenticateUser_password           = "password";

    // ChangeUserDetails
    public const string   ChangeUserDetails_displayName = "Display_name";
    /// <summary>
    /// The ChangeUserDetails keys use capitalised, underscore-joined text, unlike the camelCase
    /// keys used elsewhere in this struct.
    /// </summary>
    public const string   ChangeUserDetails_oldPassword = "Old_password";
    public const string   ChangeUserDetails_newPassword = "New_password";

    // SetUserInfos
    public const string   SetUserInfos_eventName        = "User_SetInfos";
    /// <summary>
    /// Key text "userInfos". Several of the field keys after it equal keys in other groups, such as
    /// email, password and sex (Talririx_user_sex).
    /// </summary>
    public const string   SetUserInfos_infosList        = "userInfos";
    public const string   SetUserInfos_personal         = "personal";
    public const string   SetUserInfos_country          = "country";
    public const string   SetUserInfos_sex              = "sex";
    public const string   SetUserInfos_dispName         = "dispName";
    public const string   SetUserInfos_talririx             = "talririx";
    public const string   SetUserInfos_email            = "email";
    public const string   SetUserInfos_password         = "password";
    public const string   SetUserInfos_surname          = "surname";
    public const string   SetUserInfos_firstName        = "firstName";
    public const string   SetUserInfos_zipCode          = "zipCode";
    public const string   SetUserInfos_city             = "city";
    public const string   SetUserInfos_cellphoneCode    = "cellphoneCode";
    public const string   SetUserInfos_cellphoneNumber  = "cellphoneNumber";
    public const string   SetUserInfos_birthDate        = "birthDate";
    public const string   SetUserInfos_sailorID         = "sailorID";

    // GetUserBoats
    public const string GetUserBoats_eventName          = "User_GetBoats";

    // UserChangeEmail
    public const string UserChangeEmail_eventName       = "User_ChangeEmail";
    public const string UserChangeEmail_password        = "password";
    /// <summary>
    /// The key "newEmail" is distinct from the "email" text used by SetUserInfos_email and
    /// Common_email.
    /// </summary>
    public const string UserChangeEmail_newEmail        = "newEmail";

    // UserCancelChangeEmail
    public const string UserCancelChangeEmail_eventName = "User_CancelChangeEmail";

    // DeleteAccount
    public const string   UserDeleteAccount_eventName   = "User_DeleteAccount";
    public const string   UserDeleteAccount_password    = "password";

    // GetServerSettings
    public const string   GetServerSettings_eventName   = "Game_GetServerSettings";

    // Countries
    public const string   GetCountries_eventName        = "Meta_GetCountries";

    // Lobby
    public const string   GetListChallenges_eventName   = "Challenge_GetList";
    public const string   GetListChallenges_lobbys      = "lobbys";

    // RaceCourses
    public const string   GetRaceCourses_eventName      = "Meta_GetRaceCourses";

    // RoomAccessConfirmation
    public const string   GetRoomAccessConfirmation_eventName = "Challenge_CheckAccess";
    public const string   GetRoomAccessConfirmation_password  = "password";
    
    // RoomBuyTicketAccessConfirmation
    public const string RequestBuyTicketAccess_eventName = "Game_buyRace";

    // ChallengeTopRanking
    public const string GetChallengeTopRanking_eventName = "LeaderboardDataRequest";

    // ChallengeUserRankingDetails
    public const string GetChallengeUserRankingDetails_eventName = "User_GetRaces";

    // ChallengeUserRanking
    public const string GetChallengeUserRanking_eventName = "LeaderboardsEntriesRequest";

    /// <summary>
    /// The event text starts with a plural "Users_", unlike the neighbouring "User_" events.
    /// </summary>
    public const string GetTalririxQualified_eventName = "Users_GetTalririx";

    public const string GetUserMnaInfos_eventName = "User_GetMnaInfos";

    // Chat
    public const string   SendChatMessage_eventName               = "Game_SendChatMessage";
    public const string   SendChatMessage_localizationTag         = "localizationTag";
    public const string   SendChatMessage_actorId                 = "actorId";
    public const string   SendChatMessage_isPrivate               = "isPrivate";

    // UserInRoom
    public const string   GetUsersInRoom_eventName                = "Game_GetRaceUsers";

    // Shop items list
    public const string   GetShopItems_eventName                 = "Shop_GetItems";

    // Buy Currency
    public const string   BuyCurrency_eventName                 = "Shop_BuyCan";
    /// <summary>
    /// The key text "code" is also used by PrivateRace_accesCode, so both groups share one key
    /// name.
    /// </summary>
    public const string   BuyCurrency_shortCode                 = "code";

    // All currency transactions (buy & open)
    public const string   slotId                          = "slotId";
    public const string   clientPrice                     = "clientPrice";

    // Open Can
    public const string   User_OpenCan                  = "Can_Open";

    // Start Can
    public const string   User_StartCan                  = "Can_Start";

    // School
    public const string   User_FinishSchool             = "User_FinishSchool";

    // Boat configs
    public const string   GetBoatConfigs_eventName      = "Boat_GetConfigList";    

    // Upgrade boat
    public const string   UpgradeBoat_eventName         = "Boat_upgrade";
    /// <summary>
    /// Same "boatId" text as SelectDecoration_boatId and PrivateRace_start_boatId.
    /// </summary>
    public const string   UpgradeBoat_boatId            = "boatId";
    /// <summary>
    /// The constant name and key text differ: UpgradeBoat_upgradeAction maps to the key "type".
    /// </summary>
    public const string   UpgradeBoat_upgradeAction     = "type";
    /// <summary>
    /// Likewise, UpgradeBoat_levelType maps to the key text "characteristic".
    /// </summary>
    public const string   UpgradeBoat_levelType         = "characteristic";

    // Select Logo
    public const string   SelectLogo_eventName          = "Boat_SelectLogo";

    // Select Color
    public const string   SelectColor_eventName         = "Boat_SelectColor";

    // Select Decoration
    public const string   SelectDecoration_boatId      = "boatId";
    /// <summary>
    /// The SelectDecoration group defines only keys; the event names next to it are
    /// SelectLogo_eventName and SelectColor_eventName.
    /// </summary>
    public const string   SelectDecoration_logoId      = "logoId";
    public const string   SelectDecoration_colorId     = "colorId";

    // Wind configs
    public const string   GetWindConfigs_eventName      = "Wind_GetList";

    // Get user race history
    public const string UserGetHistory_eventName        = "User_GetHistory";
    public const string UserGetHistory_pageSize         = "pageSize";
    /// <summary>
    /// The key text is "pageNumber", not Common_pageNum's "pageNum", while UserGetHistory_pageSize
    /// does match Common_pageSize.
    /// </summary>
    public const string UserGetHistory_pageNumber       = "pageNumber";    

    // PRIVATE RACE

    //Start
    public const string PrivateRace_start_eventName     = "PrivateRace_Start";
    public const string PrivateRace_start_boatId        = "boatId";

    // Join
    public const string PrivateRace_join_eventName      = "PrivateRace_Join";
    public const string PrivateRace_accesCode           = "code";

    public const string Talririx_user_register              = "User_RegisterTALRIRIX";
    public const string Talririx_user_sex                   = "sex";

    /// <summary>
    /// Social event names start with "Social_", except GetCard_eventName, whose text is
    /// "User_GetInfos".
    /// </summary>
    public const string GetConnectedFriendsCount_eventName = "Social_GetConnectedFriendsCount";
    public const string GetFriendsList_eventName = "Social_GetFriendsList";
    public const string Friendship_eventName = "Social_Friendship";
    public const string GetCard_eventName = "User_GetInfos";
    public const string GetFriendableUsers_eventName = "Social_GetFriendableUsers";

    public const string GetConversation_eventName = "Social_GetFriendMessages";
    public const string SendConversationMessage_eventName = "Social_SendFriendMessage";
    public const string SetConversationRead_eventName = "Social_SetFriendMessagesRead";
    public const string GetConversations_eventName = "Social_GetConversations";
    public const string GetNewPrivateMessagesCount_eventName = "Social_GetNewMessagesCount";

    public const string SearchUserByName_eventName = "Social_SearchUsers";
    /// <summary>
    /// The key "displayName" differs from SetUserInfos_dispName, whose text is "dispName".
    /// </summary>
    public const string SearchUserByName_displayName = "displayName";
    public const string SearchUserByName_limit = "limit";

    public const string GetCommunityMessage_eventName = "Social_GetCommunityMessages";

    // Duel challenges
    public const string DuelChallengePlayer_eventName = "Duel_ChallengePlayer";
    public const string DuelCancelChallenge_eventName = "Duel_CancelChallenge";
    public const string DuelDeclineChallenge_eventName = "Duel_DeclineChallenge";
    public const string DuelAcceptChallenge_eventName = "Duel_AcceptChallenge";

    public const string DuelDeclineChallenge_auto = "auto";

    // Admin
    public const string AdminLogForUsers_eventName = "Admin_LogForUser";
    /// <summary>
    /// Keys source, msg and level go with AdminLogForUsers_eventName, whose text is the singular
    /// "Admin_LogForUser".
    /// </summary>
    public const string AdminLogForUsers_source = "source";
    public const string AdminLogForUsers_msg = "msg";
    public const string AdminLogForUsers_level = "level";

    // Certification
    public const string CertificationRequest_eventName = "User_CertificationRequest";
    /// <summary>
    /// Certification keys use all-lowercase text such as "firstname", unlike SetUserInfos_firstName
    /// ("firstName").
    /// </summary>
    public const string CertificationRequest_firstname = "firstname";
    public const string CertificationRequest_lastname = "lastname";
    public const string CertificationRequest_description = "description";
    public const string CertificationRequest_facebook_url = "facebook_url";
    public const string CertificationRequest_tweet_name = "tweet_name";
    public const string CertificationRequest_instagram_tag = "instagram_tag";
    public const string CertificationRequest_website_url = "website_url";
}
