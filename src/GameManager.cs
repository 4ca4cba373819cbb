/*
 * Tunes the app to the device on wake, then boots the game's other singleton managers and keeps
 * the server settings cached. On wake it picks a frame rate and render scale from the device model
 * or GPU name, seeds Unity's random generator and forces the invariant culture. Start then runs a
 * coroutine chain: create managers, wait for the loading background, the languages, the lobby
 * scene and the bundle manager, and finally set up networking and GameSparks in _EndInit.
 * GetServerSettings reuses a cached copy whose timestamp matches, or else fetches from GameSparks.
 * SetServerSettings turns each accepted input shape into one response and passes it on to the
 * boat, bundle and player managers.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.Threading;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Services.GameSparks;
using System.Text.RegularExpressions;
using System;
using UnityEngine.Events;

[RequireComponent(typeof(DontDestroyOnLoad))]
public class GameManager : Singleton<GameManager> {

    //**************************************************************
    // Scenes names
    public const string GameplaySceneName = "Gameplay";
    public const string LobbySceneName = "Lobby";
    public const string LoadingSceneName = "Loading";
    //**************************************************************
    // Events
    public static Action OnSetServerSettings;
    //**************************************************************
    // Public
    public static bool IsProduction
    {
        get
        {
            // The backing field starts true and Start assigns true again. Logging, the clipboard
            // copy, the GameSparks preview/debug flags, the ServiceManager and NetworkManager
            // setup and the asset bundle URL all branch on this value.
            return _IsProduction;
        }
    }

    /// <summary>
    /// Holds the settings applied last by SetServerSettings. It is cleared at the start of every
    /// SetServerSettings call and again in _EndInit, so it is null after a failed parse and after
    /// init completes, until settings are applied again.
    /// </summary>
    public Services.GameSparks.ResponseServerSettings ServerSettingsResponse
    {
        get; 
        private set;
    }

    public bool IsPanicModeEnabled
    {
        get
        {
            // Falls back to false whenever no settings are held, including the stretch after
            // _EndInit clears the response.
            if (ServerSettingsResponse != null && ServerSettingsResponse.serverSettings != null)
            {
                return ServerSettingsResponse.serverSettings.panicModeEnabled;
            }
            return false;
        }
	}

    public SceneController SceneController { get { return sceneController; } }
    /// <summary>
    /// Becomes true inside _InitManagers once the managers exist, which is before the languages,
    /// lobby scene and bundles are ready, so it does not mean _EndInit has run.
    /// </summary>
    public bool IsInit { get; private set; }
    //**************************************************************
    // Private
    [SerializeField]
    private SceneController sceneController;
    [SerializeField]
    private bool m_shouldDeletePlayerPrefsAtLaunch = false;
    //**************************************************************
    // Public attributes
	public LocalStorage LocalStorage;
    public long lastChallengeRemoveDate = -1L;
    //**************************************************************
    // Private attributes
    private long serverSettingsTS;
    //**************************************************************
    // Public methods
    //**************************************************************
    // Unity callbacks
    protected override void OnAwake()
    {
        // Stays false until _InitManagers has created the managers.
        IsInit = false;
        var resolution = Screen.currentResolution;
        var deviceModel = SystemInfo.deviceModel.ToLower();
        Debug.LogFormat("Device model : {0}".ColorTo("7a92ff"), deviceModel);
        // These defaults stay in force whenever the model or GPU is not recognised. For example, a
        // 1920x1080 screen is rendered at 1280x720 and capped to 30 fps.
        float resolutionRatio = 1f / 1.5f; // default for low devices
        int targetFrameRate = 30; // default for low devices
        // An empty model string skips all detection and keeps the defaults.
        if (!string.IsNullOrEmpty(deviceModel))
        {
            string deviceModelAfterSubStr;
            int indexComa;
            int deviceNumber;
            // IndexOf == 0 means the model string starts with the prefix. Example: "iphone10,3"
            // yields "10", which is greater than 9 and greater than 8, so the result is 60 fps at
            // full resolution. "iphone9,1" yields 9, so it gets full resolution but stays at 30
            // fps.
            if (deviceModel.IndexOf("iphone") == 0) // for iphone
            {
                deviceModelAfterSubStr = deviceModel.Substring("iphone".Length);
                indexComa = deviceModelAfterSubStr.IndexOf(",");
                // Without a comma the number text becomes empty, TryParse fails and the defaults
                // remain.
                deviceModelAfterSubStr = indexComa > -1 ? deviceModelAfterSubStr.Substring(0, indexComa) : string.Empty;
                if (int.TryParse(deviceModelAfterSubStr, out deviceNumber))
                {
                    if (deviceNumber > 9) // iPhone X and later
                    {
                        targetFrameRate = 60;
                    }
                    if (deviceNumber > 8) // iPhone X
                    {
                        resolutionRatio = 1f;
                    }
                }
            }
            else if (deviceModel.IndexOf("ipad") == 0) // for iPad
            {
                deviceModelAfterSubStr = deviceModel.Substring("ipad".Length);
                indexComa = deviceModelAfterSubStr.IndexOf(",");
                deviceModelAfterSubStr = indexComa > -1 ? deviceModelAfterSubStr.Substring(0, indexComa) : string.Empty;
                // Example: "ipad7,5" gives 7, which is above 5, so the iPad gets 60 fps. Unlike
                // the iPhone branch, it uses the computed optimal ratio rather than 1.
                if (int.TryParse(deviceModelAfterSubStr, out deviceNumber) && deviceNumber > 5)
                {
                    resolutionRatio = _GetOptimalResolutionRatio();
                    targetFrameRate = 60;
                }
            }
            else
            {
                // Devices other than iPhone or iPad are judged by GPU name only for Adreno and
                // Mali. Any other GPU keeps the defaults.
                var graphicDeviceName = SystemInfo.graphicsDeviceName.ToLower();
                Debug.LogFormat("Graphic device name : {0}".ColorTo("7a92ff"), graphicDeviceName);
                if (graphicDeviceName.Contains("adreno"))
                {
                    var match = Regex.Match(graphicDeviceName, @"[^\d]?(\d{3})[^\d]?");
                    // The last group is the three-digit capture. If nothing matches, its value is
                    // empty, TryParse fails and the defaults stay.
                    deviceModelAfterSubStr = match != null && match.Groups != null && match.Groups.Count > 0 ? match.Groups[match.Groups.Count - 1].Value : string.Empty;
                    if (int.TryParse(deviceModelAfterSubStr, out deviceNumber))
                    {
                        var generation = Mathf.Floor((float)deviceNumber / 100);
                        if (generation >= 5f)  // for the 5XX adreno series
						{
                            // Worked values: 530 gives generation 5 and model 3, so both the
                            // optimal ratio and 60 fps apply. 512 gives model 1.2, so nothing
                            // changes. 640 gives generation 6 and model 4, so both apply. 610
                            // gives model 1, so nothing changes.
                            var model = (deviceNumber - generation * 100f) / 10f;
                            if (model >= 2f) // 520 and later
                                resolutionRatio = _GetOptimalResolutionRatio();
                            if (model >= 3f) // 530 and later
                                targetFrameRate = 60;
                        }
                    }
                }
                else if (graphicDeviceName.Contains("mali"))
                {
                    // Captures the two digits after "g". Example: "mali-g72" yields 72.
                    var match = Regex.Match(graphicDeviceName, @"[^\d]?g(\d{2})[^\d]?");
                    deviceModelAfterSubStr = match != null && match.Groups != null && match.Groups.Count > 0 ? match.Groups[match.Groups.Count - 1].Value : string.Empty;
                    if (int.TryParse(deviceModelAfterSubStr, out deviceNumber))
                    {
                        var generation = Mathf.Floor((float)deviceNumber / 10);
                        // With 72, generation is 7 and model is 2. With 76, model is 6 and the
                        // device goes straight to 60 fps. Any generation below 7, such as 52,
                        // keeps the defaults.
                        var model = deviceNumber - generation * 10;
                        if (generation >= 7) // 7X and later
                        {
                            resolutionRatio = _GetOptimalResolutionRatio(); // mali-g71 included
                            if (model < 6)
                            {
                                // For Mali models below 6 the frame rate depends on the device
                                // model string. The "sm-g9" pattern is tried first and "sm-n9" is
                                // the fallback. Both patterns need one more character after the
                                // two digits.
                                match = Regex.Match(deviceModel, @"[^\d]?sm-g9(\d{2}).[^\d]?");
                                deviceModelAfterSubStr = match != null && match.Groups != null && match.Groups.Count > 0 ? match.Groups[match.Groups.Count - 1].Value : string.Empty;
                                if (string.IsNullOrEmpty(deviceModelAfterSubStr))
                                {
                                    match = Regex.Match(deviceModel, @"[^\d]?sm-n9(\d{2}).[^\d]?");
                                    deviceModelAfterSubStr = match != null && match.Groups != null && match.Groups.Count > 0 ? match.Groups[match.Groups.Count - 1].Value : string.Empty;
                                }
                                if (int.TryParse(deviceModelAfterSubStr, out deviceNumber))
                                {
                                    generation = Mathf.Floor((float)deviceNumber / 10);
                                    // Example: "sm-g950f" gives 50, so generation is 5 with
                                    // remainder 0 and the device stays at 30 fps. "sm-g955f" gives
                                    // 55, remainder 5, so 60 fps. "sm-n960f" gives 60, generation
                                    // 6, so 60 fps.
                                    if (generation > 5 || generation == 5 && deviceNumber - generation * 10 > 0) // S6 Edge and later
                                    {
                                        targetFrameRate = 60;
                                    }
                                }
                            }
                            else
                            {
                                targetFrameRate = 60;
                            }
                        }
                    }
                }
            }
        }
        Debug.LogFormat("Resolution ratio : {0}, target framerate : {1}", resolutionRatio, targetFrameRate);
        Application.targetFrameRate = targetFrameRate;
        // Rescaling is skipped only when the ratio is exactly 1. Otherwise the new size is
        // computed from Screen.currentResolution, floored, and set fullscreen.
        if (resolutionRatio != 1f)
        {
            Screen.SetResolution(Mathf.FloorToInt(resolution.width * resolutionRatio), Mathf.FloorToInt(resolution.height * resolutionRatio), true);
        }
        // Builds the seed from the current UTC date and time fields, so launches in different
        // seconds get different random sequences.
        var randSeed = DateTime.UtcNow.Second + DateTime.UtcNow.Minute * 100 + DateTime.UtcNow.Day * 10000 + DateTime.UtcNow.Month * 1000000 + DateTime.UtcNow.Year * 100000000;
        UnityEngine.Random.InitState(randSeed);
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; // force US culture to avoid issue with "," thousand separators

        Init();
    }

    /// <summary>
    /// Caps the render height at 1200 for screens narrower than 16:9 and at 1080 for 16:9 or wider.
    /// Screens at or below the cap get a ratio of 1.
    /// </summary>
    private float _GetOptimalResolutionRatio()
    {
        // Every branch below overwrites this starting value.
        float resolutionRatio = 2f / 3f;
        var resolution = Screen.currentResolution;
        var height = (float)resolution.height;
        var resolutionScreen = (float)resolution.width / height;
        // Example: 2048x1536 is about 1.33, narrower than 16:9, and 1536 is above 1200, so the
        // ratio is 1200/1536 = 0.78125. 2560x1440 is exactly 16:9, so the else branch gives
        // 1080/1440 = 0.75.
        if (resolutionScreen < 16f / 9f)
        {
            if (height > 1200)
            {
                resolutionRatio = 1200f / height;
            }
            else
            {
                resolutionRatio = 1f;
            }
        }
        else
        {
            if (height > 1080)
            {
                resolutionRatio = 1080f / height;
            }
            else
            {
                resolutionRatio = 1f;
            }
        }
        return resolutionRatio;
    }

    IEnumerator Start() {

        // Start runs after Awake, so OnAwake's device tuning is already applied when managers are
        // created.
        _IsProduction = true;
        if (!IsProduction && m_shouldDeletePlayerPrefsAtLaunch)
        {
            // remove all save after started so we have a fresh start
            PlayerPrefs.DeleteAll();
        }

        Debug.LogFormat("GameManager.IsProduction : {0}".ColorTo("ffeecc"), IsProduction);

        // Waiting on _InitManagers ends Start, but the rest of init continues in the separate
        // _TryEndInit coroutine that it launches.
        yield return _InitManagers();
    }
    //**************************************************************
    public void GetServerSettings(long ts)
    {
        serverSettingsTS = ts;

        SerializableServerSettings serverSettings = null;
        bool hasServerSettings = false;
        // The in-memory response wins. The copy saved in LocalStorage under
        // "SerializableServerSettings" is only read when nothing is held, for example after
        // _EndInit cleared it.
        if (ServerSettingsResponse != null && ServerSettingsResponse.serverSettings != null)
        {
            serverSettings = ServerSettingsResponse.serverSettings;
            hasServerSettings = true;
        }
        if (!hasServerSettings)
        {
            serverSettings = Singleton<GameManager>.Instance.LocalStorage.LoadObject<SerializableServerSettings>("SerializableServerSettings");
            if (serverSettings != null)
            {
                hasServerSettings = true;
            }
        }

        if (hasServerSettings)
        {
            // A matching timestamp means the cached settings are current, so they are applied
            // without a network call and without forcing logs.
            if (serverSettings.timeStamp == serverSettingsTS)
            {
                SetServerSettings(serverSettings, false);
            }
            else
            {
                // A missing or stale cache triggers a GameSparks fetch, and the result arrives in
                // OnGetServerSettings.
                Singleton<GameSparksManager>.Instance.GetServerSettings(OnGetServerSettings);
            }
        }
        else
        {
            Singleton<GameSparksManager>.Instance.GetServerSettings(OnGetServerSettings);
        }
    }
    //**************************************************************
    private void OnGetServerSettings(Services.GameSparks.ResponseServerSettings response)
    {
        // A null or invalid response is dropped here, and the previous settings state is left as
        // it was.
        if (response != null && response.IsValid)
        {
            // Stamping before SetServerSettings matters because SetServerSettings persists these
            // settings. The saved copy then carries the timestamp that GetServerSettings compares
            // against.
            response.serverSettings.timeStamp = serverSettingsTS;
            SetServerSettings(response);
        }
    }
    //**************************************************************
    public bool SetServerSettings(object obj, bool shouldLogServerSettings = false, bool isTutorial = false)
    {
        // Cleared first so that any failure below leaves no settings held.
        ServerSettingsResponse = null;
        if (!shouldLogServerSettings)
        {
            // Outside production every call logs, whatever the caller passed.
            shouldLogServerSettings = !IsProduction;
        }

        // It might be two different and the last one is because we are loading the 
        // server settings locally as json from the LocalStorage
        if (obj is Services.GameSparks.ResponseServerSettings)
        {
            if (shouldLogServerSettings)
            {
                Debug.Log("Deserializing server settings as a ResponseServerSettings".ColorTo("ffee44"));
            }
            ServerSettingsResponse = obj as Services.GameSparks.ResponseServerSettings;
        }
        else if (obj is GSTypedResponse)
        {
            if (shouldLogServerSettings)
            {
                Debug.Log("Deserializing server settings as a GTypedResponse".ColorTo("ffee44"));
            }
            ServerSettingsResponse = Services.GameSparks.ResponseServerSettings.MakeFromEventResponse(obj as GSTypedResponse);
        }
        else if (obj is string)
        {
            if (shouldLogServerSettings)
            {
                Debug.Log("Deserializing server settings as json string".ColorTo("ffee44"));
            }
            ServerSettingsResponse = new Services.GameSparks.ResponseServerSettings().WithJSONDictRoot(null).WithRCErrorsCheck(false).FromJSonString(obj.ToString()) as Services.GameSparks.ResponseServerSettings;
        }
        else if (obj is GSData)
        {
            if (shouldLogServerSettings)
            {
                Debug.Log("Deserializing server settings as GSData".ColorTo("ffee44"));
            }
            ServerSettingsResponse = Services.GameSparks.ResponseServerSettings.MakeFromGSData(obj as GSData);
        }
        else if (obj is SerializableServerSettings)
        {
            if (shouldLogServerSettings)
            {
                Debug.Log("Deserializing server settings as serializableServerSettings".ColorTo("ffee44"));
            }
            ServerSettingsResponse = new Services.GameSparks.ResponseServerSettings();
            ServerSettingsResponse.serverSettings = obj as SerializableServerSettings;
        }
        // Any other argument type, including null, leaves the response null and reaches this exit.
        // So does a parse that yields no serverSettings. The method returns false without
        // notifying anyone.
        if (ServerSettingsResponse == null || ServerSettingsResponse.serverSettings == null)
        {
            Debug.LogError("Couldn't set proper server settings".ColorTo("ff2244"));
            return false;
        }
        // Must update player details with server settings as this function is also called in case of tutorial
        if (Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null) // check if gamesparks manager is not null for tutorial playing
        {
            Singleton<PlayerManager>.Instance.UpdatePlayerDetails(Singleton<GameSparksManager>.Instance.playerDetails);
        }

        // BOATS
        var bm = Singleton<BoatsListManager>.Instance;
        // Boat and decoration managers receive their data only if their singletons already exist;
        // missing ones are skipped silently.
        if (bm != null)
        {
            bm.OnServerSettings(ServerSettingsResponse.serverSettings.boatAssets);
        }
        var bdm = Singleton<BoatsDecorationsManager>.Instance;
        if (bdm != null)
        {
            bdm.OnServerSettings(ServerSettingsResponse.serverSettings.boatDecorations);
        }
        if (isTutorial)
        {
            var tm = TutorialManager.Instance;
            if (tm != null)
            {
                // Tutorial settings are not saved to LocalStorage. Instead, the tutorial's
                // preferred asset bundle version is inserted into them.
                ServerSettingsResponse.serverSettings.InsertAssetBundleVersion(tm.PreferedAssetBundlesVersion, false);
            }
        }
        else
        {
            // Same key that GetServerSettings reads, so this saved copy is what a later timestamp
            // check compares against.
            Singleton<GameManager>.Instance.LocalStorage.SaveObject(ServerSettingsResponse.serverSettings, "SerializableServerSettings");
        }
        // ASSET BUNDLE
        var bundleManagerSettingsUrl = ServerSettingsResponse.serverSettings.currentAssetBundleUrl(IsProduction);
        // If BundleManager hasn't been instantiated yet, the player didn't not reach the lobby scene yet
        // so the bundle manager will check if we need the local version or the online version
        Singleton<BundleManager>.Init(transform);
        // BundleManager is created here if needed and pointed at the environment's bundle URL.
        // _WaitForBundleManager later waits on it only if it exists.
        Singleton<BundleManager>.Instance.Setup(bundleManagerSettingsUrl);
        // Set the boats models name
        if (ServerSettingsResponse.serverSettings.boatAssets != null)
        {
            foreach (var boat in ServerSettingsResponse.serverSettings.boatAssets)
            {
                // A boat entry needs both a tag and a prefab name. If bm is null, each such entry
                // logs its own error.
                if (!string.IsNullOrEmpty(boat.unityTag) && !string.IsNullOrEmpty(boat.prefabName))
                {
                    if (bm != null)
                    {
                        if (!bm.SetBoatPrefabName(boat.unityTag, boat.prefabName))
                        {
                            Debug.LogErrorFormat(this, "Could not set prefab name {0} as boat with tag {1} could not be found", boat.prefabName, boat.unityTag);
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat(this, "Could not set prefab name {0} for boat with tag {1} as the boats list manager could not be found", boat.prefabName, boat.unityTag);
                    }
                }
            }
        }
        // The update prompt is suppressed during the tutorial.
        if (!isTutorial && ServerSettingsResponse.serverSettings.IsAppVersionObsolete)
        {
            if (Singleton<UpdateAppPopupDialog>.Instance != null)
            {
                Singleton<UpdateAppPopupDialog>.Instance.Show();
            }
        }
        if (shouldLogServerSettings)
        {
            Debug.Log("Server settings =>\n" + ServerSettingsResponse);
        }

        // Subscribers are notified only after a successful apply, once every manager above has
        // been updated.
        if (OnSetServerSettings != null)
        {
            OnSetServerSettings();
        }
        return true;
    }
    //**************************************************************
    public void ForceSaveManagers()
    {
        // Accesses the four singletons without null checks, so they must already exist.
        // _InitManagers creates all four.
        Singleton<SoundsManager>.Instance.ForceSave();
        Singleton<InputManager>.Instance.ForceSave();
        Singleton<QualityManager>.Instance.ForceSave();
        Singleton<TranslationManager>.Instance.ForceSave();
    }
    //**************************************************************
    // Private methods
    private IEnumerator _InitManagers()
    {
		// Created first because GetServerSettings and SetServerSettings read and write through it.
		this.LocalStorage = new LocalStorage();

        Singleton<LineRendererManager>.Init(transform);
        Singleton<QualityManager>.Init(transform);
        Singleton<InputManager>.Init(transform);
        Singleton<SpritesManager>.Init(transform);
        Singleton<ServiceManager>.Init(transform);
        // ServiceManager needs the environment flag, so it is initialised right after it is
        // created.
        Singleton<ServiceManager>.Instance.Init(isInProd: IsProduction);
        Singleton<SoundsManager>.Init(transform);
        Singleton<TranslationManager>.Init(transform);
        Singleton<LoggedTwicePopupDialog>.Init();
        Singleton<SimpleTextPopupDialog>.Init();
        Singleton<SimpleTextFieldPopupDialog>.Init();
        Singleton<UpdateAppPopupDialog>.Init();
        Singleton<Purchaser>.Init(transform);
        Singleton<CreditsShopManager>.Init(transform);

        // Init sync settings with current build settings. (see GameSparksReceiverManager.ReceiveServerEvent)
        GameSparksSettings.PreviewBuild = !IsProduction; // Test build (for API / DLL tests; etc.)
        GameSparksSettings.DebugBuild = !IsProduction; // Debug build (more verbose logs)

        Singleton<PlayerInfoHelper>.Init(transform);
        Singleton<NavigationHelpManager>.Init(transform);

        Singleton<GameSparks.ScriptMessagesManager>.Init(transform);

        if (LoadingBackground.Instance != null)
        {
            // Waits only if a loading background exists. The wait ends when it reports IsInit or
            // is destroyed.
            yield return new WaitUntil(() => LoadingBackground.Instance == null || LoadingBackground.Instance.IsInit == true);
        }

        Singleton<AnalyticsManager>.Init(transform);
        Singleton<FirebaseManager>.Init(transform);

        // Set before yielding a frame and before _TryEndInit starts, so other code can see the
        // managers as ready early.
        IsInit = true;
        yield return null;

        // Apparently adding this next part does not bug when we are catching cached version in main thread.
        // So i keep it like this to see the loading splashscreen, instead of not having one while loading language words.
        // If it freezes we will have to figure what was wrong, but i'm pretty sure this coroutine is time efficient.
        StartCoroutine(_TryEndInit());
    }

    private IEnumerator _TryEndInit()
    {
        // Need translation supported languages to be instantiated
        Singleton<TranslationManager>.Instance.InitSupportedLang();
        // Needs a non-null list with at least one entry. There is no timeout, so init does not go
        // on until languages arrive.
        yield return new WaitUntil(() => Singleton<TranslationManager>.Instance.SupportedLanguages != null && Singleton<TranslationManager>.Instance.SupportedLanguages.Count > 0);

        // Load Lobby then wait for bundle to be instantiated, then call _EndInit
        if (!sceneController.IsInLobbyScene)
        {
            // Loads the lobby only if it is not already shown, then waits until the scene
            // controller reports being in it.
            sceneController.LoadLobbyScene();
        }
        yield return new WaitUntil(() => sceneController.IsInLobbyScene);

        // _EndInit runs only after the bundle manager, if one was created, reports that it is
        // initialized.
        yield return _WaitForBundleManager();

        _EndInit();
    }

    private IEnumerator _WaitForBundleManager()
    {
        // When no server settings have been applied, no BundleManager exists and the wait is
        // skipped.
        if (BundleManager.Instance == null)
        {
            yield break;
        }
        yield return new WaitUntil(() => BundleManager.Instance.IsInitialized);
    }

    private void _OnLobbySceneLoadedAfterTutorial()
    {
        // Unsubscribes first so that this handler runs once per subscription.
        sceneController.OnLobbySceneLoaded -= _OnLobbySceneLoadedAfterTutorial;
        LobbyPopupsOverlayManager.Show(UI.PopupOverlay.PopupType.Welcome);
        // Have to init NetworkManager after tutorialbecause It will messed up GS authentication
        _EndInit();
	}

	/// <summary>
	/// Finishes startup. It creates and sets up NetworkManager, creates GameSparksManager,
	/// registers the session-terminated listener and then lets PlayerManager set up GameSparks.
	/// Both init paths end here.
	/// </summary>
	private void _EndInit()
    {
        // GC ServerSettingsResponse
        ServerSettingsResponse = null;
        // OnGetServerSettings will not init NetworkManager so call it here after Server settings received
        Singleton<NetworkManager>.Init(transform);
        Singleton<NetworkManager>.Instance.Setup(IsProduction);

        Singleton<GameSparksManager>.Init();

        // The listener is registered before PlayerManager starts GameSparks, so a termination
        // during that setup is still handled.
        SessionTerminatedMessage.Listener = _OnSessionTerminated;
        Singleton<PlayerManager>.Instance.SetupGameSparks();
	}

    private void _OnSessionTerminated(SessionTerminatedMessage message)
    {
        Debug.Log("Session Terminated");
        // During gameplay the session is restored by re-authenticating from stored PlayerPrefs
        // rather than by leaving the match.
        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
        {
            Singleton<GameSparksManager>.Instance.AuthenticateUserFromPlayerPrefs();
        }
        else
        {
            if (SettingsScreen.Instance != null)
            {
                SettingsScreen.Instance.HideChangeEmailPopups();
                SettingsScreen.Instance.HideDeleteAccountPopup();
                SettingsScreen.Instance.Hide();
            }

            // Close gameplay lobby
            LobbyRaceAssistances lra = FindObjectOfType<LobbyRaceAssistances>();
            if (lra != null)
            {
                lra.Close();
            }

            // In the lobby, the open settings popups and the race assistance panel are closed
            // before the user is disconnected.
            Singleton<GameSparksManager>.Instance.DisconnectUser();
        }
    }
    //**************************************************************
    private IEnumerator _LoadLobbySceneInTimeS(float delayS = 2f)
    {
        yield return new WaitForSeconds(delayS);
        // Waits delayS seconds (2 by default), then loads the lobby with false as the argument.
        sceneController.LoadLobbyScene(false);
    }
    //**************************************************************
    public void OnPuskTokenReceived(string pushToken)
    {
        // A null or empty token is only logged and never registered.
        if (string.IsNullOrEmpty(pushToken))
        {
            Debug.Log("Push token received : null".ColorTo("7a92ff"));
            return;
        }
        Debug.LogFormat("Push token received : {0}".ColorTo("7a92ff"), pushToken);
        if (!IsProduction)
        {
            // Non-production builds copy the token to the clipboard.
            UniClipboard.SetText(pushToken);
        }
        StartCoroutine(_RegisterForPushInGS(pushToken));
    }
    //**************************************************************
    private IEnumerator _RegisterForPushInGS(string pushToken)
    {
        // The request is held back until GameSparks is both available and authenticated, so a
        // token that arrives before login is sent afterwards.
        yield return new WaitUntil(() => GS.Available && GS.Authenticated);
        PushRegistrationRequest request = new PushRegistrationRequest();
        if (request == null)
        {
            Debug.LogWarning("Push not registered in GS as request is null");
            yield break;
        }
        // The outcome is only logged. A failed registration is not retried here.
        request.SetPushId(pushToken).Send((response) => 
        {
            if (response != null)
            {
                var registrationId = response.RegistrationId;
                Debug.LogFormat("Received push registration id : {0}".ColorTo("00ff00"), registrationId);
            }
            else
            {
                Debug.LogWarning("Error on push registration".ColorTo("f2ad24"));
            }
        });
    }
    //**************************************************************
    private static bool _IsProduction = true;
    //**************************************************************
}
