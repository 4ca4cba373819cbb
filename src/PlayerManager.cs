/*
 * PlayerManager caches the player's identity, the challenge list, shop packs and matchmaking
 * settings once GameSparks authentication and server settings are available, and it drives the
 * lobby's loading screen. SetupGameSparks subscribes to scene, authentication, language and
 * network events, then replays whatever state already exists so that events fired earlier are not
 * missed. Lobby loading is tracked in a dictionary of request keys, set true when a request starts
 * and false when it completes. The lobby counts as loaded when no key is pending and the login
 * main screen is hidden; the first such check hides the login menu and then either starts the
 * tutorial or fades out. Coroutines poll IsLobbyLoaded, so that getter also triggers this
 * transition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameSparks.Core;
using Services.GameSparks;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PlayerManager : PlayerPrefsManager<PlayerManager> {
    // CACHES SPECIFIC INFORMATIONS
    // USED FOR LOBBIES AND MULTIPLAYER AND LOOTBOXES DISPLAYER AND LIVE
    
    private Dictionary<string, bool> m_toLoad;
    private UnityEvent onSignIn = new UnityEvent();
    private UnityEvent onInshoreServerSignIn = new UnityEvent();
    private UnityEvent onSignInError = new UnityEvent();
    private UnityEvent onInshoreServerSignInError = new UnityEvent();
    private UnityEvent onFriendsDownloaded = new UnityEvent();
    private List<DataGetFriend> friends = new List<DataGetFriend>();
    private UnityEventString onNicknameChanged = new UnityEventString();
    private UnityEventString onCountryChanged = new UnityEventString();
    private UnityEventBool onisGuestChanged = new UnityEventBool();
    private UnityEvent onChallengesListChanged = new UnityEvent();
    private List<Challenge> challenges = new List<Challenge>();
    
    private const string AppVersionKey = "AppVersion";
    public ResponseGetListChallenges.Location? LastLocation;
    public MNAInfos MNAInfos;
    [NonSerialized] public CurrenciesBalance firstAuthLootboxGift;
    
    private MatchMakingInfos currentMatchMakingInfos;

    /// <summary>
    /// Set by the first successful _CheckIfLoaded so the hide-menu, tutorial and fade-out step runs
    /// once per load; cleared by _StartLoading, by any pending key and by entering the Lobby scene.
    /// </summary>
    bool m_isLobbyLoaded = false;

    /// <summary>
    /// Without a GameManager the object was woken outside the normal boot path, so it destroys
    /// itself and loads the Loading scene instead of registering as the singleton.
    /// </summary>
    protected override void OnAwake()
    {
        //CHECKS IF WE'RE IN THE LOADING SCENE
        if (Singleton<GameManager>.Instance == null)
        {
            Destroy(gameObject);
            SceneManager.LoadScene("Loading");
            return;
        }
        base.OnAwake();

        Singleton<PlayerManager>.Init(Singleton<GameManager>.Instance.transform);
    }

    public void SetupGameSparks()
    {
        Singleton<GameManager>.Instance.SceneController.OnLobbySceneLoaded += _OnLobbyLoaded;
        Singleton<GameManager>.Instance.SceneController.OnSceneChange += _OnSceneChange;

        
        GameSparksManager.OnUserAuthenticated += OnUserAuthenticated;
        GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;
        GameSparksManager.OnUserAvailable += OnUserAvailable;

        Singleton<TranslationManager>.Instance.LanguageChanged += OnLanguageChanged;

        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.OnPersonalSummaryReceived += UpdatePlayerDetailsFromPersonalSummary;
        }

        // These replays cover lobby, authentication, player-details and availability state that
        // may already hold before this method ran; OnUserAuthenticated can lead to DownloadData,
        // which does nothing outside the lobby scene or while requests are pending.
        if (Singleton<GameManager>.Instance.SceneController.IsInLobbyScene) _OnLobbyLoaded();

        if (GS.Authenticated) OnUserAuthenticated(null);
        if (Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null)
            OnUserDetailsLoaded(Singleton<GameSparksManager>.Instance.playerDetails);
        if (GS.Available) OnUserAvailable(true);
    }
    /// <summary>
    /// Removes event subscriptions, null-checking singletons that may already be gone during
    /// teardown, and stops the coroutines that wait for the lobby to load.
    /// </summary>
    private void OnDestroy()
    {
        if(GameManager.Instance != null)
            Singleton<GameManager>.Instance.SceneController.OnLobbySceneLoaded -= _OnLobbyLoaded;
        
        GameSparksManager.OnUserAuthenticated -= OnUserAuthenticated;
        GameSparksManager.OnUserDetailsLoaded -= OnUserDetailsLoaded;
        GameSparksManager.OnUserAvailable -= OnUserAvailable;

        if (Singleton<TranslationManager>.Instance != null)
        {
            Singleton<TranslationManager>.Instance.LanguageChanged -= OnLanguageChanged;    
        }
        

        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.OnPersonalSummaryReceived -= UpdatePlayerDetailsFromPersonalSummary;
        }
        
        StopAllCoroutines();
    }

    /// <summary>
    /// Needs a non-empty challenge list, so an empty list from the server never reports loaded;
    /// reading it runs _CheckIfLoaded and its one-time transition.
    /// </summary>
    public bool IsLobbyLoaded
    {
        get
        {
            return GS.Authenticated && IsSettingsInit && challenges.Count > 0 && m_toLoad != null && _CheckIfLoaded();
        }
    }

    /// <summary>
    /// Resets the loaded flag without adding a key and fades in with zero duration.
    /// </summary>
    public void ForceStartLoading()
    {
        _StartLoading();
        Singleton<GameManager>.Instance.SceneController.FadeIn(0f);
    }

    /// <summary>
    /// A null or empty key only clears m_isLobbyLoaded; a key marks that request pending, creating
    /// the dictionary on first use, and a repeated key is simply set true again.
    /// </summary>
    private void _StartLoading(string key = null)
    {
        m_isLobbyLoaded = false;
        if (!string.IsNullOrEmpty(key))
        {
            Debug.LogFormat("Starting loading for {0}", key);
            if (m_toLoad == null)
            {
                m_toLoad = new Dictionary<string, bool>();
            }
            m_toLoad[key] = true;
        }
    }

    /// <summary>
    /// Marks one key finished, or clears every key when shouldForce is set; does nothing if no
    /// keyed load ever started. It then reruns _CheckIfLoaded, which is how the last finishing
    /// request triggers the lobby transition.
    /// </summary>
    private void _EndLoading(string key = null, bool shouldForce = false)
    {
        if (m_toLoad == null)
        {
            return;
        }
        if (shouldForce)
        {
            m_toLoad.Clear();
        }
        else
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            Debug.LogFormat("Ending loading for {0}", key);
            m_toLoad[key] = false;
        }
        var isLoaded = _CheckIfLoaded();
        if (isLoaded)
        {
            Debug.Log("Loaded");
        }
        else
        {
            // Pending keys are joined with commas and the Substring drops the last character, so
            // "Still loading : getShopPacks," is logged as "Still loading : getShopPacks".
            var builder = new System.Text.StringBuilder("Still loading : ");
            foreach (var k in m_toLoad.Keys)
            {
                if (m_toLoad[k])
                {
                    builder.AppendFormat("{0},", k);
                }
            }

            var text = builder.ToString();
            Debug.Log(text.Substring(0,text.Length - 1));
        }
    }

    /// <summary>
    /// Unlike _CheckIfLoaded this has no side effects and ignores the login menu; an absent or
    /// empty dictionary counts as not loading.
    /// </summary>
    public bool CheckIfLoading()
    {
        if (m_toLoad == null) return false;
        if (m_toLoad.Count == 0) return false;
        foreach (var key in m_toLoad.Keys)
        {
            if (m_toLoad[key])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false before any keyed load has started; an empty dictionary passes the pending-key
    /// check, so after a clear the result depends only on the login main screen.
    /// </summary>
    private bool _CheckIfLoaded()
    {
        if (m_toLoad == null) return false;
        if (m_toLoad.Count > 0)
        {
            foreach (var key in m_toLoad.Keys)
            {
                if (m_toLoad[key])
                {
                    m_isLobbyLoaded = false;
                    return false;
                }
            }
        }

        // While the login main screen is shown the lobby stays not loaded even with every request
        // done, and m_isLobbyLoaded keeps its value.
        if (Singleton<GSLoginMenuSingleton>.Instance.IsShowingMainScreen)
            return false;
        
        if (!m_isLobbyLoaded)
        {
            m_isLobbyLoaded = true;
            _HideLoginMenu();
            // On the first completion a player who has not done the tutorial is sent to school 1;
            // otherwise the scene fades out.
            if (TutorialManager.Instance != null && !TutorialManager.Instance.HasBeenDone)
            {
                TutorialManager.Instance.LaunchSchool(1);
            }
            else
            {
                Singleton<GameManager>.Instance.SceneController.FadeOut();
            }
        }
        return true;
    }

    /// <summary>
    /// Hides the menu only when an object tagged GSLoginMenu exists and carries a FadeInOnEnable
    /// component.
    /// </summary>
    void _HideLoginMenu()
    {
        GameObject loginMenu = GameObject.FindGameObjectWithTag("GSLoginMenu");
        if (loginMenu != null)
        {
            FadeInOnEnable fadeInOnEnable;
            if ((fadeInOnEnable = loginMenu.GetComponent<FadeInOnEnable>()) != null)
            {
                fadeInOnEnable.Hide();
            }
        }
    }
    
    /// <summary>
    /// The dictionary is cleared rather than nulled, and the keyless _StartLoading resets the flag
    /// so the transition can run again; DownloadData then adds the new keys.
    /// </summary>
    void _OnLobbyLoaded()
    {
        if (m_toLoad != null)
        {
            m_toLoad.Clear();
        }
        _StartLoading();
        DownloadData();
    }

    /// <summary>
    /// On entering the Lobby scene the dictionary is nulled, so IsLobbyLoaded and _CheckIfLoaded
    /// report false until a keyed _StartLoading recreates it.
    /// </summary>
    void _OnSceneChange()
    {
        var gameManager = Singleton<GameManager>.Instance;
        var sceneController = gameManager != null ? gameManager.SceneController : null;
        if (sceneController != null && sceneController.CurrentScene == "Lobby")
        {
            m_isLobbyLoaded = false;
            m_toLoad = null;
        }
    }

    /// <summary>
    /// Lobby-load, sign-in and setup paths all call this; it skips outside the lobby scene and
    /// while any request is pending, and requests nothing until the user is authenticated and
    /// server settings exist.
    /// </summary>
    public void DownloadData()
    {
        var gameManager = Singleton<GameManager>.Instance;
        var sceneController = gameManager != null ? gameManager.SceneController : null;
        
        if (sceneController == null || !sceneController.IsInLobbyScene) return;

        if (CheckIfLoading()) return;
        if (GS.Authenticated && IsSettingsInit)
        {
            _HideLoginMenu();
            GetFriends();
            GetChallengesList();
            GetShopPacks();
        }
    }

    #region Auth
    public bool IsGuest
    {
        get
        {
            return !IsRegistered;
        }
    }

    public bool IsRegistered
    {
        get
        {
            // With no GameSparksManager the player counts as unregistered, so IsGuest is true.
            return Singleton<GameSparksManager>.Instance != null ? Singleton<GameSparksManager>.Instance.IsPlayerRegistered : false;
        }
    }


    /// <summary>
    /// Does nothing while a load is pending; otherwise an unauthenticated user gets the default
    /// login screen and an authenticated one gets no action here.
    /// </summary>
    public void OnUserAvailable(bool isAuthenticated)
    {
        if (CheckIfLoading()) return;
        if (!isAuthenticated)
            Singleton<GSLoginMenuSingleton>.Instance.ShowDefaultScreen();
    }

    /// <summary>
    /// A null response is the replay from SetupGameSparks and takes the id from the GS platform; a
    /// response with errors is logged and stops the sign-in.
    /// </summary>
    void OnUserAuthenticated(GameSparks.Api.Responses.AuthenticationResponse authResponse)
    {
        string userId = null;
        if (authResponse != null)
        {
            bool hasError;
            if ((hasError = authResponse.HasErrors))
            {
                if(hasError) Debug.LogError("Error on auth :\n" + authResponse.Errors.JSON);
                return;
            }
            userId = authResponse.UserId;
        }
        else
        {
            userId = GS.GSPlatform.UserId;
        }

        LobbyMenuRanking.ClearCachedRequest();
        if (!_AuthChangeUserId(userId)) return;

        Singleton<GSLoginMenuSingleton>.Instance.FullCloseIfNotAuthentified();

        // Removing first keeps _OnSignIn subscribed at most once when authentication fires
        // repeatedly; with settings already present it runs at once, otherwise when GameManager
        // raises OnSetServerSettings.
        GameManager.OnSetServerSettings -= _OnSignIn;
        if (!IsSettingsInit) GameManager.OnSetServerSettings += _OnSignIn;
        else _OnSignIn();
    }
    /// <summary>
    /// Fails for a null id, and through ChangeUserId when NetworkManager is absent.
    /// </summary>
    bool _AuthChangeUserId(string userId)
    {
        if (userId == null)
        {
            Debug.LogError("[_AuthChangeUserId] No proper user id passed", this);
            return false;
        }
        Debug.Log("[_AuthChangeUserId] Trying to change user id to " + userId, this);
        return ChangeUserId(userId);
    }

    void OnUserDetailsLoaded(PlayerDetails detailsResponse)
    {
        // Ignored unless authenticated; both coroutines wait for the lobby to load before acting.
        if (!GS.Authenticated) return;
        StartCoroutine(_CheckRegisterInvite(detailsResponse));
        StartCoroutine(_RegisterForPushNotifications());
        RefreshPlayerDetails(detailsResponse);
    }

    /// <summary>
    /// The gift is stored before waiting so _ShowRegisterFreeCan can read it. After the lobby
    /// loads, any register invite is hidden and, 2.2 seconds later, a registered player on first
    /// authentication gets the free-can confirm while an unregistered one gets the invite if
    /// PopupConnectionInvite allows it.
    /// </summary>
    IEnumerator _CheckRegisterInvite(PlayerDetails detailsResponse)
    {

        if (detailsResponse.FirstAuthLootboxGift != null)
        {
            firstAuthLootboxGift = detailsResponse.FirstAuthLootboxGift;
        }
        
        yield return new WaitUntil(() => IsLobbyLoaded);
        LobbyPopupsOverlayManager popupManager = LobbyPopupsOverlayManager.Instance;
        if (popupManager == null) yield break;
        popupManager.Hide(UI.PopupOverlay.PopupType.RegisterInvite);
        yield return new WaitForSeconds(2.2f);
        // Checked again after the delay because the popup manager can be destroyed meanwhile;
        // Unity's overloaded == makes a destroyed object compare equal to null.
        if (popupManager == null) yield break;
        if (Singleton<GameSparksManager>.Instance.IsPlayerRegistered)
        {
            if (detailsResponse.SignInState == PlayerDetails.SignInStates.firstAuth)
            {
                yield return _ShowRegisterFreeCan();
            }
        }
        else if (PopupConnectionInvite.ShouldShow(detailsResponse.UserId))
        {
            popupManager.ShowPopupRegisterInvite(detailsResponse.UserId);
        }
    }
    
    /// <summary>
    /// Registration comes 5.2 seconds after the lobby loads, later than the 2.2 second wait before
    /// the register popups.
    /// </summary>
    IEnumerator _RegisterForPushNotifications()
    {
        yield return new WaitUntil(() => IsLobbyLoaded);
        yield return new WaitForSeconds(5.2f);
        
        if (FirebaseManager.Instance != null)
            FirebaseManager.Instance.RegisterForPushNotifications();
    }
    
    /// <summary>
    /// Shows the confirm only when a first-authentication gift was recorded and a popup manager
    /// exists, then waits until the currencies manager and loot box screen both exist.
    /// </summary>
    IEnumerator _ShowRegisterFreeCan()
    {
        if (firstAuthLootboxGift == null) yield break;
        LobbyPopupsOverlayManager popupManager = LobbyPopupsOverlayManager.Instance;

        if (popupManager == null) yield break;
        
        yield return new WaitUntil(() => CurrenciesManager.Instance != null);
        yield return new WaitUntil(() => LootBoxOpenScreen.Instance != null);
        
        popupManager.ShowPopupRegisterConfirm();
    }
    
    #endregion

    #region User Infos
    /// <summary>
    /// Pushes name, country and certification to NetworkManager, notifies listeners, clears the
    /// lobby's participation and password caches and resets the tutorial finished step to the
    /// server's SchoolLevel.
    /// </summary>
    public void RefreshPlayerDetails(PlayerDetails playerDetails)
    {
        ChangeNickname(playerDetails.DisplayName);
        ChangeCountry(playerDetails.DisplayedCountry);
        ChangeCertified(playerDetails.isCertified);
        UpdatePlayerDetails(playerDetails);
        LobbyMenuScreen.ClearAllParticipated();
        LobbyMenuScreen.ClearAllPassword();
        TutorialManager.Instance.ResetTutorialFinishedStep(playerDetails.SchoolLevel);
    }

    /// <summary>
    /// The system language code is sent unless the translation manager has its current language
    /// loaded, in which case that language's code is used.
    /// </summary>
    void OnLanguageChanged()
    {
        if (Singleton<GameSparksManager>.Instance != null && GS.Authenticated)
        {
            var lang = Languages._GetSystemLanguage();
            if (Singleton<TranslationManager>.Instance != null && Singleton<TranslationManager>.Instance.IsCurrentLanguageLoaded)
                lang = Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode();
            Singleton<GameSparksManager>.Instance.SetUserInfos(OnUserInfosSet, lang);
        }
    }

    void OnUserInfosSet(ResponseSetUserInfos response)
    {

    }

    /// <summary>
    /// Level progression is computed only once server settings supply XP settings; listeners
    /// receive false as the second argument and the loot box display is refreshed with false.
    /// </summary>
    public void UpdatePlayerDetails(PlayerDetails detailsResponse)
    {
        if(IsSettingsInit)
            detailsResponse.XP.GetCurrentLevelProgression(Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.xpSettings);
        if (OnPlayerDetailsUpdated != null)
            OnPlayerDetailsUpdated(detailsResponse, false);
        if (LootBoxesDisplayer.RefreshLootBoxDisplay != null)
            LootBoxesDisplayer.RefreshLootBoxDisplay(false);
        StartCoroutine(UpdateMnaInfos(detailsResponse));
    }

    /// <summary>
    /// After three seconds, a changed country replaces the cached infos with a placeholder holding
    /// only the new country until the server answers; an unchanged country sends no request.
    /// </summary>
    IEnumerator UpdateMnaInfos(PlayerDetails detailsResponse)
    {

        yield return new WaitForSeconds(3);

        if (MNAInfos.mine.country != detailsResponse.userInfos.country)
        {
            MNAInfos = new MNAInfos
            {
                mine = new MNAInfo
                {
                    country = detailsResponse.userInfos.country
                }
            };
            
            Singleton<GameSparksManager>.Instance.GetUserMnaInfos(OnMnaInfosReceived);
        }
        
    }

    /// <summary>
    /// Only a valid response with valid infos replaces the cache, so a failed request leaves the
    /// country-only placeholder.
    /// </summary>
    private void OnMnaInfosReceived(ResponseGetUserMnaInfos response)
    {
        if (response != null && response.IsValid && response.MNAInfos.IsValid)
        {
            MNAInfos = response.MNAInfos;
        }
    }
    
    public Action<PlayerDetails, bool> OnPlayerDetailsUpdated;
    public Action<int> OnPlayerLevelUp;
    /// <summary>
    /// Example: stored level 4 and merged level 5 fire OnPlayerLevelUp(5) before the stored details
    /// are replaced and OnPlayerDetailsUpdated fires. A null merge keeps the old details; nothing
    /// happens before player details exist.
    /// </summary>
    private void UpdatePlayerDetailsFromPersonalSummary(AlvaRen.Common.Protocol.PersonalSummary summary)
    {
        if (Singleton<GameSparksManager>.Instance.playerDetails != null)
        {
            int lvl = Singleton<GameSparksManager>.Instance.playerDetails.XP.level;
            PlayerDetails updatedSummary = Singleton<GameSparksManager>.Instance.playerDetails.MergeSummary(summary);
            if (updatedSummary == null) return;
            if (lvl < updatedSummary.XP.level && OnPlayerLevelUp != null)
                OnPlayerLevelUp(updatedSummary.XP.level);
            Singleton<GameSparksManager>.Instance.playerDetails = updatedSummary;
            if (OnPlayerDetailsUpdated != null)
                OnPlayerDetailsUpdated(updatedSummary, false);
        }
    }

    public bool IsSettingsInit
    {
        get
        {
            return Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.ServerSettingsResponse != null;
        }
    }

    public event UnityAction OnSignIn { add { onSignIn.AddListener(value); } remove { onSignIn.RemoveListener(value); } }
    public event UnityAction OnInshoreServerSignIn { add { onInshoreServerSignIn.AddListener(value); } remove { onInshoreServerSignIn.RemoveListener(value); } }
    public event UnityAction OnSignInError { add { onSignInError.AddListener(value); } remove { onSignInError.RemoveListener(value); } }
    public event UnityAction OnInshoreServerSignInError { add { onInshoreServerSignInError.AddListener(value); } remove { onInshoreServerSignInError.RemoveListener(value); } }

    #endregion
    #region RoomMatchmaking
    /// <summary>
    /// Reads StreamingAssets/MatchmakingInfos.json once and caches it; when the file is missing a
    /// default instance is returned uncached, so the file is checked again on the next call.
    /// </summary>
    public MatchMakingInfos CurrentMatchMakingInfos
    {
        get
        {
            var result = ScriptableObject.CreateInstance<MatchMakingInfos>();
            if (currentMatchMakingInfos != null)
            {
                return currentMatchMakingInfos;
            }
            var path = Path.Combine(Application.streamingAssetsPath, "MatchmakingInfos.json");
            if (File.Exists(path))
            {
                string dataAsJson = File.ReadAllText(path);
                JsonUtility.FromJsonOverwrite(dataAsJson, result);
                currentMatchMakingInfos = result;
                return currentMatchMakingInfos;
            }
            return result;
        }
    }
    #endregion

    #region Friends
    public List<DataGetFriend> Friends { get { return friends; } }
    public event UnityAction OnFriendsDownloaded { add { onFriendsDownloaded.AddListener(value); } remove { onFriendsDownloaded.RemoveListener(value); } }

    private void GetFriends()
    {

    }

    void OnGetFriendsResponse(ServiceResponseGetUserFriends response)
    {

    }
    #endregion

    #region Nickname / Country
    public event UnityAction<string> OnNicknameChanged { add { onNicknameChanged.AddListener(value); } remove { onNicknameChanged.RemoveListener(value); } }
    public event UnityAction<string> OnCountryChanged { add { onCountryChanged.AddListener(value); } remove { onCountryChanged.RemoveListener(value); } } 
    public event UnityAction<bool> onIsGuestChanged { add { onisGuestChanged.AddListener(value); } remove { onisGuestChanged.RemoveListener(value); } }
    public string Nickname { get; private set; }
    public string Country { get; private set; }

    /// <summary>
    /// True means the id was handed to NetworkManager; without it the id is not applied.
    /// </summary>
    private bool ChangeUserId(string userId)
    {
        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.SetLocalPlayerGlobalUserId(userId);
            return true;
        }
        else
        {
            Debug.LogError("[ChangeUserId] NetworkManager is not available", this);
        }
        return false;
    }

    /// <summary>
    /// A repeated nickname is a no-op; only a different one is pushed to NetworkManager and raised
    /// to listeners.
    /// </summary>
    public void ChangeNickname(string nickname)
    {
        if (nickname != Nickname)
        {
            Nickname = nickname;
            NetworkManager.Instance.SetLocalPlayerName(Nickname);
            onNicknameChanged.Invoke(nickname);
        }
    }
    
    /// <summary>
    /// Same rule as ChangeNickname, and a changed country also resets the formatting culture.
    /// </summary>
    void ChangeCountry(string country)
    {
        if (country != Country)
        {
            Country = country;
            NetworkManager.Instance.UpdateLocalPlayerCountry(Country);
            Languages.ResetCulture();
            onCountryChanged.Invoke(country);
        }
    }

    /// <summary>
    /// Unlike name and country, certification is pushed on every refresh.
    /// </summary>
    void ChangeCertified(bool isCertified)
    {
        NetworkManager.Instance.UpdateLocalPlayerCertified(isCertified);
    }

    #endregion
    #region Challenges
    public List<Challenge> Challenges { get { return challenges; } }
    public event UnityAction OnChallengesListChanged { add { onChallengesListChanged.AddListener(value); } remove { onChallengesListChanged.RemoveListener(value); } }
    public Challenge GetChallenge(int id)
    {
        return Challenges.Find(x => x._id == id);
    }
    
    int lastChallengeId;
    public int LastChallengeId { get { return lastChallengeId; } set { lastChallengeId = value; } }

    string lastLobbyPassword;
    public string LastLobbyPassword { get { return lastLobbyPassword; } set { lastLobbyPassword = value; } }
    
    [NonSerialized] public bool LastIsPrivateRace;
    [NonSerialized] public bool LastIsDuel;
    [NonSerialized] public bool LastIsPrivateRaceHost;


    bool checkingRoomAccess = false;
    Action<ResponseGetRoomAccessConfirmation> checkRoomCallback;
    
    [NonSerialized] public bool isMasterOfArena = false;

    /// <summary>
    /// One check runs at a time: while one is pending, further calls return without invoking their
    /// callback. A blank or whitespace password is sent as "__empty__", and isMasterOfArena is set
    /// when the current user's id appears in the challenge's mastersId.
    /// </summary>
    public void GetChallengeAccess(int challengeId, string password, Action<ResponseGetRoomAccessConfirmation> callback)
    {
        if (checkingRoomAccess) return;

        if (password == null || password.Trim().Length == 0) password = "__empty__";

        LastIsPrivateRace = false;
        LastIsDuel = false;
        LastIsPrivateRaceHost = false;
        checkingRoomAccess = true;
        checkRoomCallback = callback;
        isMasterOfArena = false;
        var challenge = GetChallenge(challengeId);
        var masterIds = challenge.mastersId;
        var myId = GS.GSPlatform.UserId;
        if (masterIds != null && masterIds.Length > 0)
        {
            int i = -1;
            while (++i < masterIds.Length)
            {
                if (masterIds[i] == myId)
                {
                    isMasterOfArena = true;
                    break;
                }
            }
        }
        LastChallengeId = challengeId;
        LastLobbyPassword = password;
        // The same handler serves success and both error callbacks, so the pending guard clears
        // whenever the server answers.
        Singleton<GameSparksManager>.Instance.GetRoomAccessConfirmation(OnChallengeAccessResponse, challengeId, password, OnChallengeAccessResponse, OnChallengeAccessResponse);
    }
    void OnChallengeAccessResponse(ResponseGetRoomAccessConfirmation response)
    {
        checkingRoomAccess = false;
        if (checkRoomCallback != null)
            checkRoomCallback(response);
    }

    /// <summary>
    /// The cache is emptied before the request, so Challenges stays empty and IsLobbyLoaded false
    /// until the response arrives; the lobby screen master's load is tracked only if one exists in
    /// the scene.
    /// </summary>
    void GetChallengesList()
    {
        Challenges.Clear();
        
        LobbyMenuScreenMaster lobbyScreenMaster = UnityEngine.Object.FindObjectOfType<LobbyMenuScreenMaster>();
        if (lobbyScreenMaster != null)
        {
            _StartLoading("lobbyScreenMaster");
            lobbyScreenMaster.Load(_OnLobbyScreenMasterLoaded);
        }
        
        _StartLoading("getListChallenges");

        // Example: lobby_ids {2, 5} gives "2,5"; missing or empty ids fall back to "1".
        var lobbyIds = "1";
        if (CurrentMatchMakingInfos.lobby_ids != null && CurrentMatchMakingInfos.lobby_ids.Length > 0)
        {
            lobbyIds = string.Join(",", CurrentMatchMakingInfos.lobby_ids);
        }
        Singleton<GameSparksManager>.Instance.GetListChallenges(_OnGetListChallenges, GS.GSPlatform.UserId, lobbyIds, _OnGetListChallengesError, _OnGetListChallengesError);
    }

    void _OnLobbyScreenMasterLoaded()
    {
        _EndLoading("lobbyScreenMaster");
    }
    /// <summary>
    /// The key ends before the null check, so a null response still completes loading and leaves
    /// the list empty.
    /// </summary>
    void _OnGetListChallenges(ResponseGetListChallenges response)
    {
        _EndLoading("getListChallenges");
        if (response == null) return;
        challenges.Clear();
        challenges.AddRange(response.challenges);
        onChallengesListChanged.Invoke();
    }

    void _OnGetListChallengesError(ResponseGetListChallenges response)
    {
        _EndLoading("getListChallenges");
    }
    #endregion

    #region Shop
    void GetShopPacks()
    {
        _StartLoading("getShopPacks");
        Singleton<GameSparksManager>.Instance.GetPacks(_OnGetPacks, null, null);
    }

    /// <summary>
    /// Every path ends the "getShopPacks" key: failure through the setup callback with false, a
    /// missing shop manager directly, and success once SetInApps calls back.
    /// </summary>
    void _OnGetPacks(ResponseGetPacks response)
    {
        if (response == null || !response.IsValid || response.HasError)
        {
            _onCreditsShopManagerSetup(false);
            return;
        }
        CreditsShopManager creditsShopManager = CreditsShopManager.Instance;
        if (creditsShopManager == null)
        {
            Debug.LogError("[PlayerManager][_OnGetPacks] Could not find credits shop manager");
            _EndLoading("getShopPacks");
            return;
        }
        Pack[] inApps = response.AllPacks;
        creditsShopManager.SetInApps(inApps, _onCreditsShopManagerSetup);
    }

    void _onCreditsShopManagerSetup(bool success)
    {
        _EndLoading("getShopPacks");
    }
    #endregion

    #region Loading
    /// <summary>
    /// Unsubscribes itself first so it runs once per subscription; without server settings it stops
    /// before DownloadData.
    /// </summary>
    void _OnSignIn()
    {
        GameManager.OnSetServerSettings -= _OnSignIn;
        GameManager gameManager = Singleton<GameManager>.Instance;
        ResponseServerSettings serverSettings = gameManager != null ? gameManager.ServerSettingsResponse : null;
        if (serverSettings == null) return;
        
        DownloadData();
    }
    #endregion
    
    [NonSerialized] public bool ReplayLastRace = false;

    protected override void OnLoad()
    {
        Debug.LogWarning("PlayerManager OnLoad");
    }

    protected override void OnSave()
    {

    }
}
