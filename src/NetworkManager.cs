using System.Collections;
using System.Collections.Generic;
using Services.GameSparks;
using ExitGames.Client.Photon;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common;
using AlvaRen.Common.Computing;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Serialization;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Manages communication with the game server
/// </summary>
public class NetworkManager : Singleton<NetworkManager>
{
    [HideInInspector]
    public BoatConfig CurrentBoatConfig;
    public GameConfig CurrentGameConfig;
    public System.Action<BoatConfig> OnBoatConfigReceived;

    public RaceStateIDs LastRaceStateId;
    public bool LastStateIdSetuped = false;

    private System.Action actionAfterLobbyJoin;

    #region ==== SERIALIZERS ====
    private BoatStateUpdateCollectionDeserializer updateCollectionSerializer = new BoatStateUpdateCollectionDeserializer();
    private GameConfigSerializer gameConfigSerializer = new GameConfigSerializer();
    private RaceSummarySerializer raceSummarySerializer = new RaceSummarySerializer();
    private PersonalSummarySerializer personalSummarySerializer = new PersonalSummarySerializer();

    #endregion
    #region ==== DATAS ====
    const string observerPrefix = "observe_";

    public enum Mode
    {
        Game,
        Observation
    }

    private enum ServerType
    {
        Production,
        Staging,
        Localhost
    }

    private class ServerConfig
    {
        public readonly string Address;
        public readonly int PortTCP;
        public readonly int PortWS;
        public readonly int PortWSS;
        public readonly int PortUDP;
        public ServerConfig(string address, int portTCP, int portUDP, int portWS, int portWSS)
        {
            Address = address;
            PortTCP = portTCP;
            PortWS = portWS;
            PortUDP = portUDP;
            PortWSS = portWSS;
        }
    }

    private Dictionary<ServerType, ServerConfig> Servers = new Dictionary<ServerType, ServerConfig>
    {
        { ServerType.Production, new ServerConfig("prod.game-server.example", 4530, 5055, 19090, 19092) },
        { ServerType.Staging, new ServerConfig("staging.game-server.example", 4530, 5055, 19090, 19092) },
        { ServerType.Localhost, new ServerConfig("127.0.0.1", 4530, 5055, 19090, 19092) },
    };
    [SerializeField]
    private ServerType Server = ServerType.Staging;
    
    private BoatStateUpdateCollection updateCollection;
    private UnityEventRaceSummary onRaceSummaryReceived = new UnityEventRaceSummary();
    private int observedBoatCount = -1;

    [SerializeField]
    private UnityEvent onReceivedMessage = new UnityEvent();

    public event UnityAction OnReceivedMessage
    {
        add { onReceivedMessage.AddListener(value); }
        remove { onReceivedMessage.RemoveListener(value); }
    }

    #endregion
    #region ==== DISCONNECTS HANDLING ====
    /// <summary>
    /// How long should the game wait after we return to the app to allow disconnect?
    /// </summary>
    [Header("Disconnection on Focus out")]
    private const float maxPauseOutGameplay = 60f;

    private const float maxPauseOutDefault = 600f;

    private float lastPauseOut = float.MaxValue;
    #endregion
    #region ==== DEBUG ====
    /// <summary>
    /// Total number of rooms on server (closed, opened, visible or not)
    /// </summary>
    [Header("Rooms")]
    [SerializeField]
    private int totalRooms;

    /// <summary>
    /// Total number of players in rooms on server (using GameSparks challenges)
    /// </summary>
    [SerializeField]
    private int totalPlayersInRooms;

    /// <summary>
    /// Average of players per GS Challenge on server
    /// </summary>
    [SerializeField]
    private float avgPlayersPerRoom;

    [Header("Photon status")]
    private PhotonStatsGui photonStats;
    private PhotonLagSimulationGui photonLag;
    
    [SerializeField]
    [Multiline]
    private string lastError;
    #endregion
    #region ==== OBSERVATION MODE ====
    private Dictionary<byte, object> _observedPlayersNicknames;
    private Dictionary<int, BoatModification> _observedBoatMods;
    #endregion

    #region ==== ON PROPERTIES CHANGED ====
    public System.Action<int> OnChallengeJoined;
    public System.Action<int> OnChallengeLeftBeforeFinish;
    public System.Action<bool> OnLobbyJoined;
    public System.Action<Dictionary<int, List<RoomInfo>>> OnRoomListUpdated;
    #endregion

    #region FOR RECONNECT PURPOSE
    public int LastTimeToTransition = -1;
    private Challenge? savedChallenge = null;
    private Mode savedMode = Mode.Game;
    private bool isTryingToRejoin = false;
    private bool rejoinRunning = false;
    private int rejoinTry = 0;
    private const int rejoinTryMax = 10;
    private bool cancelJoin = false;
    private string savedLastRoomName = string.Empty;
    #endregion

    const int PlayerTTL = 30000;// Milliseconds until an inactive player is removed from the room. When rejoining user within the interval the user takes back the place of the disconnected 1. 

    private static readonly RaiseEventOptions defaultRaiseEventOptions = new RaiseEventOptions();

    private System.Action actionWhenConnected;
    private DisconnectCause connectionFailCause;

    private Dictionary<int, List<RoomInfo>> sortedRooms;
    
    #region Mirroring Clients count
    /// <summary>
    /// The number of fake clients to create 
    /// </summary>
    private int mirroredClients = 0;
    
    public int MirroredClients
    {
        get { return mirroredClients; }
        set
        {
            if (value >= 0)
            {
                mirroredClients = value;
                Debug.Log("Changed number of fake clients to "+mirroredClients);
            }
        }
    }
    #endregion

    #region TMP DEBUG
    private int timesLobbyJoined;
    
    /// <summary>
    /// TMP : 
    /// Circumvent Photon lack of sync in user ghosting
    /// </summary>
    private float _timer;
    #endregion
    #region Public vars
    [HideInInspector]
    public bool networkCheckStatus = false;
    public static float lastCustomEventTimeDiff = 0;
    public static float lastCustomEventTimeDiffMin = 0;
    public static float lastCustomEventTimeDiffMax = 0;

    #endregion



    private float lastCustomEventTS;
    private float currentCustomEventTS;
    public static bool IsSpectatorMode { get {return Singleton<NetworkManager>.Instance != null ? Singleton<NetworkManager>.Instance.GameMode == Mode.Observation : false; } }

    #region PUBLIC MEMBERS
    private List<string> pendingResultsRoom = new List<string>();

    public string PendingRooms
    {
        get { return string.Join(";", pendingResultsRoom.ToArray()); }
    }

    public int RoundTripTimeMs { get { return PhotonNetwork.networkingPeer.RoundTripTime; } }

    public int RoundTripVarianceTimeMs { get { return PhotonNetwork.networkingPeer.RoundTripTimeVariance; } }

    public bool InRoom { get { return PhotonNetwork.room != null; } }

    public string PlayerName { get { return PhotonNetwork.playerName; } }

    public RoomInfo[] RoomsList { get { return PhotonNetwork.GetRoomList(); } }
    
    public bool IsSetup { get; private set; }

    #endregion

    #region PUBLIC METHODS
    public RoomInfo GetRoomWithName(string name)
    {
        foreach (RoomInfo room in RoomsList)
        {
            if (room.name == name)
            {
                return room;
            }
        }
        return null;
    }

    public void CancelJoinRoom()
    {
        cancelJoin = true;
    }
    public int TotalNumPlayers
    {
        get
        {
            int ret = 0;
            var roomsList = PhotonNetwork.GetRoomList();
            var roomsListCount = roomsList != null ? roomsList.Length : 0;
            for (int i = 0; i < roomsListCount; i++)
            {
                
                RoomInfo roomInfo = roomsList[i];
                if (roomInfo == null)
                {
                    continue;
                }
                ret += roomInfo.playerCount;
            }
            return ret;
        }
    }

    public Mode GameMode
    {
        get { return savedMode; }
    }

    #endregion

    #region SceneController
    private void SceneController_OnGameplaySceneLoaded()
    {
        if (!PhotonNetwork.connected)
        {
            return;
        }

        GetConfig((BoatConfig boatConfig) =>
        {
			if(savedMode == Mode.Game)
			{
	            foreach (PhotonPlayer otherPlayer in PhotonNetwork.playerList)
	            {
	                AddUser(otherPlayer, null);
	            }

	            if (PhotonNetwork.NetworkStatisticsEnabled)
	            {
	                PhotonNetwork.NetworkStatisticsReset();
	            }
			}
		});
    }
    #endregion

    #region Photon Connection
    private void ConnectToPhoton(bool force = false)
    {
        if (force || !PhotonNetwork.connected)
        {
            Debug.LogWarning("Connecting to Photon...", this);
            // Register our custom events
            PhotonNetwork.OnEventCall -= OnCustomEventReceived;
            PhotonNetwork.OnEventCall += OnCustomEventReceived;
            
            if (PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated)
            {
                PhotonNetwork.ConnectUsingSettings("0.9");
            }
            string nickName = PhotonNetwork.playerName;
            if (PlayerManager.Instance != null)
            {
                nickName = PlayerManager.Instance.Nickname;
            }
            if (string.IsNullOrEmpty(nickName))
            {
                nickName = "Boat" + Random.Range(1, 99999);
            }
            PhotonNetwork.playerName = nickName;
        }
    }

    public void SetLocalPlayerName(string name)
    {
		if(savedMode == Mode.Game)
		{
        	PhotonNetwork.playerName = name;
		}
    }

    public void SetLocalPlayerGlobalUserId(string userId)
    {
		PropertyUserPlatform platform = PropertyUserPlatform.WEB;
        
        #if UNITY_ANDROID
            platform = PropertyUserPlatform.ANDROID;
        #elif UNITY_IOS || UNITY_IPHONE
            platform = PropertyUserPlatform.IOS;
        #endif
		
		Hashtable propsToSet = new Hashtable() { {"GUID", userId},{"PLATFORM", platform}};
		PhotonNetwork.SetPlayerCustomProperties(propsToSet);
    }

    public void UpdateLocalPlayerCountry(object country)
    {
        Hashtable propsToSet = new Hashtable() { { "COUNTRY", country } };
        PhotonNetwork.SetPlayerCustomProperties(propsToSet);
    }

    public void UpdateLocalPlayerCertified(bool isCertified)
    {
        Hashtable propsToSet = new Hashtable() { { "CERTIFIED", isCertified } };
        PhotonNetwork.SetPlayerCustomProperties(propsToSet);
    }

    public void UpdateLocalPlayerBoatMods(BoatModification boatMods, int maxLevel)
    {
        if (boatMods == null)
        {
            return;
        }
        if (boatMods.CurrentLevel <= maxLevel)
        {
            Hashtable propsToSet = new Hashtable() { { "BOATMODS", boatMods.ToJson() } };
            PhotonNetwork.SetPlayerCustomProperties(propsToSet);
        }
        else
        {
            Debug.LogWarningFormat("Boat upgrades are exceeding the maxLevel: {0}", boatMods.ToString());
        }
    }


    public BoatModification LoadPlayerBoatMods(int actorID)
    {
        PhotonPlayer player = PhotonPlayer.Find(actorID);
        BoatModification boatMods = new BoatModification(0, 0, 0);
        if (IsSpectatorMode)
        {
            if (_observedBoatMods != null && _observedBoatMods.ContainsKey(actorID))
            {
                boatMods = _observedBoatMods[actorID];
            }
        }
        else if (player != null && player.customProperties.ContainsKey("BOATMODS"))
        {
            if (player.customProperties["BOATMODS"] is string)
            {
                boatMods = boatMods.FromJson((string)player.customProperties["BOATMODS"]);

            }
            else
            {
                Debug.LogWarningFormat("Can't load boatModifications for Actor {0}", actorID);
            }
        }
        return boatMods;
    }

    #endregion

    protected override void OnAwake()
    {
        base.OnAwake();
		IsSetup = false;
        GS.GameSparksAvailable += OnGameSparksAvailable;
    }

	private void Update()
	{
		// Periodically check the network state
		if (_timer > 1.0f)
		{
			_timer = 0;
			CheckNetwork();
		}
		_timer += Time.deltaTime;
	}

    private void OnGameSparksAvailable(bool available)
    {
        CheckNetwork();
    }

	public void Setup(bool isInProd)
    {
        CurrentGameConfig = null;
        CurrentBoatConfig = null;
        OnBoatConfigReceived = null;

        // As long as in my settings I did not specify which server to use
        // I can set it from flavor info
        if (Server == ServerType.Production || Server == ServerType.Staging)
        {
            Server = isInProd ? ServerType.Production : ServerType.Staging;
        }
        
        ConfigureServerSettings();

        PhotonNetwork.Disconnect();

        ConnectToPhoton(true);

        Singleton<GameManager>.Instance.SceneController.OnGameplaySceneLoaded += SceneController_OnGameplaySceneLoaded;
        Singleton<GameManager>.Instance.SceneController.OnLobbySceneLoaded += SceneController_OnLobbySceneLoaded;

        IsSetup = true;
        
        #region photonStats
        photonStats = gameObject.GetOrAddComponent<PhotonStatsGui>();
        if (photonStats != null)
        {
            photonStats.trafficStatsOn = true;
            photonStats.healthStatsVisible = true;
            photonStats.buttonsOn = true;
            photonStats.enabled = false;
        }

        photonLag = gameObject.GetOrAddComponent<PhotonLagSimulationGui>();
        if (photonLag != null)
        {
            photonLag.enabled = false;
        }
        #endregion
    }

    public void TogglePhotonStats()
    {
        if (photonStats != null)
        {
            photonStats.enabled = !photonStats.isActiveAndEnabled;
        }
        
        if (photonLag != null)
        {
            photonLag.enabled = !photonLag.isActiveAndEnabled;
        }
    }

    private void ConfigureServerSettings()
    {
        // Configure server address
        var config = Servers[Server];
        var address = config.Address;
        var portUDP = config.PortUDP;
        PhotonNetwork.PhotonServerSettings.Protocol = ExitGames.Client.Photon.ConnectionProtocol.Udp;
        Debug.LogWarning("ConfigureServerSettings address: " + address);
        PhotonNetwork.PhotonServerSettings.UseMyServer(address, portUDP, null);
    }

    #region RECONNECT
    public void CheckNetwork()
    {
        networkCheckStatus = true;
        if (ReconnectManager.Instance == null || !IsSetup)
        {
            return;
        }
        bool isInGameplayScene = Singleton<GameManager>.Instance.SceneController.IsInGameplayScene;

		if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ReconnectManager.Instance.Show(TranslationManager.Instance.Get("lost_connection_popup_title"), null);
            networkCheckStatus = false;
        }
        else if (!GS.Available && !isInGameplayScene)
        {
            // We may have no need for GameSparks. Only open that popup if we are going to need it later (not connecting locally).
            if (GameSparksManager.Instance == null)
            {
                ReconnectManager.Instance.Hide();
            }
            else
            {
                ReconnectManager.Instance.Show();
            }
        }
        else if (!isInGameplayScene && !GS.Authenticated && !string.IsNullOrEmpty(GS.GSPlatform.UserId))
        {
            ReconnectManager.Instance.Show();
            // To be used with custom auth only, it is useless for FB for example
            GS.Reconnect();
        }
        else
        {
            ReconnectManager.Instance.Hide();
            if (isTryingToRejoin)
            {
                ReconnectManager.Instance.Show(null, TranslationManager.Instance.Get("lost_connection_popup_desc"));
                if (!isInGameplayScene)
                {
                    isTryingToRejoin = false;
                }
            }
            else if (PhotonNetwork.connectionState == ConnectionState.Connected)
            {
                ReconnectManager.Instance.Hide();
            }
            else if (PhotonNetwork.connectionState == ConnectionState.Connecting || PhotonNetwork.connectionState == ConnectionState.InitializingApplication)
            {
                networkCheckStatus = false;
                if (isInGameplayScene)
                {
                    ReconnectManager.Instance.Show();
                }
                else
                {
                    ReconnectManager.Instance.Hide();
                }
            }
            else if (PhotonNetwork.connectionState == ConnectionState.Disconnecting)
            {
                if (isInGameplayScene)
                {
                    ReconnectManager.Instance.Show();
                }
                else
                {
                    ReconnectManager.Instance.Hide();
                }
            }
            else if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                if (isInGameplayScene)
                {
                    ReconnectManager.Instance.Show();
                }
                else
                {
                    ReconnectManager.Instance.Hide();
                }

                if (isInGameplayScene && !Singleton<GameManager>.Instance.SceneController.IsFading)
                {
                    isTryingToRejoin = true;
                    RejoinRoom();
                }
                else
                {
                    ConnectToPhoton();
                }
            }
        }
    }
    #endregion

    private Challenge PreCreateOrJoinRoom(int challengeID)
    {
        var challenge = Singleton<PlayerManager>.Instance.GetChallenge(challengeID);

        if (challenge.IsValid)
        {
            BoatSetupData boatData = challenge.boat.id > 0 ? Singleton<BoatsListManager>.Instance.GetBoatSetupData(challenge.boat.id) : null;
            BoatModification boatMod = boatData != null ? boatData.GetBoatModification() : null;
            if (boatMod != null)
            {
                var maxLevel = 1;
                // Since upgrade persistence is done on the server then no issue 
                if (GameManager.Instance.ServerSettingsResponse != null)
                {
                    maxLevel = GameManager.Instance.ServerSettingsResponse.serverSettings.Upgrades.MaxLevel;
                }
                UpdateLocalPlayerBoatMods(boatMod, maxLevel);
            }
        }
        savedMode = Mode.Game;
        savedChallenge = challenge;
        // A cancel made while no join was under way must not take the player out of this one.
        cancelJoin = false;
        if (OnChallengeJoined != null)
        {
            OnChallengeJoined(challenge._id);
        }
        return challenge;
    }

    public IEnumerator JoinDuelRoom(string roomName, int challengeId, bool isOwner, System.Action<bool> joinCallback = null, float timeoutTimeS = 120f)
    {
        Challenge challenge = new Challenge();
        challenge._id = challengeId;
        challenge.matchmaking.max_players = 2;
        savedMode = Mode.Game;
        savedChallenge = challenge;

        // By default we should be the room owner in this case
        if (isOwner)
        {
            CreateRoom(roomName, challenge);
            if (joinCallback != null)
            {
                joinCallback(true);
            }
            yield break;
        }

        if (timeoutTimeS > 0)
        {
            // Wait a little to see if our room is already created and open
            RoomInfo existingRoom;
            while (timeoutTimeS > 0 && ((existingRoom = GetRoomWithName(roomName)) == null || !existingRoom.open))
            {
                yield return new WaitForEndOfFrame();
                timeoutTimeS -= Time.deltaTime;
            }
            // The room could not be found in time
            if (timeoutTimeS <= 0) 
            {
                if (joinCallback != null)
                {
                    joinCallback(false);
                }
                yield break;
            }
        }
        else
        {
            // No timeout: wait until the room is available
            yield return new WaitUntil(() =>
            {
                RoomInfo room = GetRoomWithName(roomName);
                return room != null && room.open;
            });
        }

        // We should be able to join
        PhotonNetwork.JoinRoom(roomName);
        if (joinCallback != null)
        {
            joinCallback(true);
        }
    }

    /// <summary>
    /// <para>This should be used for private games creation only</para>
    /// Use when the room does not exist
    /// </summary>
    /// <param name="roomName">Name of the room</param>
    /// <param name="challengeId">GameSparks Challenge id</param>
    /// <returns>True on creation, false otherwise</returns>
    public bool CreatePrivateRoom(string roomName, int challengeId)
    {
        RoomInfo existingRoom = GetRoomWithName(roomName);

        if (existingRoom != null && existingRoom.open)
        {
            Debug.LogWarning("[CreatePrivateRoom] Trying to create a room that already exists".ColorTo("f2ad24"));
            return false;
        }

        Challenge challenge = PreCreateOrJoinRoom(challengeId);
        
        CreateRoom(roomName, challenge);

        return true;
    }

    /// <summary>
    /// <para>This should be used for private games creation AND joining</para>
    /// <para>If isOwner is true : this will only try to create a room : true, otherwise this will be waiting for the room to be available for joining</para>
    /// </summary>
    /// <param name="roomName">Name of the room</param>
    /// <param name="challengeId">GameSparks Challenge id</param>
    /// <param name="isOwner">Are we the one launching the game</param>
    public IEnumerator JoinPrivateRoom(string roomName, int challengeId, bool isOwner = false)
    {
        if (isOwner)
        {

            RoomInfo existingRoom = GetRoomWithName(roomName);

            if (existingRoom == null || !existingRoom.open)
            {
                CreatePrivateRoom(roomName, challengeId);
                yield break;
            }
        }
        else
        {
            while (GetRoomWithName(roomName) == null)
            {
                yield return null;
            }
        }

        PreCreateOrJoinRoom(challengeId);

        PeerState peerState = PhotonNetwork.networkingPeer.State;

        if (peerState == PeerState.Disconnected || peerState == PeerState.Disconnecting)
        {
            PhotonNetwork.ReconnectAndRejoin();
            yield break;
        }

        PhotonNetwork.JoinRoom(roomName);
    }

    public IEnumerator JoinCustomRoom(string roomName, int challengeId, int maxPlayers = 2, bool canCreateOrJoin = false)
    { 
        Challenge challenge = new Challenge();
        challenge._id = challengeId;
        challenge.matchmaking.max_players = maxPlayers;
        RoomInfo existingRoom = Singleton<NetworkManager>.Instance.GetRoomWithName(roomName);
        if (existingRoom == null || !existingRoom.open)
        {
            if (canCreateOrJoin && CreateOrJoinRoom(challengeId, maxPlayers, roomName))
            {
                yield break;
            }
            CreateRoom(roomName, challenge);
            yield break;
        }
        
        savedMode = Mode.Game;
        savedChallenge = challenge;
        
        if (OnChallengeJoined != null)
        {
            OnChallengeJoined(challengeId);
        }

        PeerState peerState = PhotonNetwork.networkingPeer.State;
        if (peerState == PeerState.Disconnected || peerState == PeerState.Disconnecting)
        {
            PhotonNetwork.ReconnectAndRejoin();
            yield break;
        }

        PhotonNetwork.JoinRoom(existingRoom.name);
    }

    public bool IsCurrentRoomCreator()
    {
        if (!IsSpectatorMode && PhotonNetwork.inRoom)
        {
            return PhotonNetwork.isMasterClient;
        }
        return false;
    }


    public void CreateRoom(string roomName, Challenge challenge)
    {
        Hashtable gsProp = new Hashtable() 
        {
            {(byte)254, true},
            {"C", challenge._id},
            {"R", RaceStateIDs.Pending},
            {"G", 0}, // Default is GROUP_0
            {"T", 0}
            };

        savedMode = Mode.Game;

        if (challenge._id == -1 && savedChallenge.HasValue)
        {
            challenge._id = savedChallenge.Value._id;
        }

        PhotonNetwork.CreateRoom(roomName, new RoomOptions()
        {
            maxPlayers = (byte) challenge.matchmaking.max_players,
            plugins = new string[] { "main" },
            PlayerTtl = PlayerTTL,
            customRoomPropertiesForLobby = new string[] { "C", "R", "G", "T" },
            customRoomProperties = gsProp
        }, null);
    }

    /// <summary>
    /// <para>This should be only used if there is a room to join</para>
    /// use JoinCustomRoom(string roomName, int challengeId, int maxPlayers, bool canCreateOrJoin) otherwise
    /// </summary>
    public bool JoinRandomRoom()
    {
        savedMode = Mode.Game;
        return PhotonNetwork.JoinRandomRoom();
    }

    public bool JoinRoom(string roomName)
    {
        savedMode = Mode.Game;
        return PhotonNetwork.JoinRoom(roomName);
    }

    #region RECONNECT : ExitGames.Client.Photon.LoadBalancingPeer

    public void RejoinRoom()
    {
        if (!rejoinRunning)
        {
            StartCoroutine(RejoinRoomEnumerator());
        }
    }

    private IEnumerator RejoinRoomEnumerator()
    {
        if (!isTryingToRejoin)
        {
            yield break;
        }
        rejoinRunning = true;
        if (rejoinTry > rejoinTryMax || LastRaceStateId >= RaceStateIDs.Finished)
        {
            rejoinRunning = false;
            ReturnToLobby();
            yield break;
        }
        yield return null;
        if (!PhotonNetwork.connected)
        {
            if(PhotonNetwork.connectionState == ConnectionState.Connecting || PhotonNetwork.connectionState == ConnectionState.InitializingApplication)
            {
                Debug.LogWarning("reconnect attempt is pending : " + PhotonNetwork.connectionState);
                yield return new WaitForSeconds(2);
                rejoinRunning = false;
                RejoinRoom();
                yield break;
            }
            Debug.LogWarning("calling reconnectAndRejoin");
            yield return new WaitForSeconds(2);
            
            if (savedMode == Mode.Game)
            {
                if (!PhotonNetwork.ReconnectAndRejoin() && !PhotonNetwork.Reconnect())
                {
                    ConnectToPhoton();
                }
            }
            else
            if (!PhotonNetwork.Reconnect())
            {
                ConnectToPhoton();
            }
            rejoinTry++;
            yield return new WaitForSeconds(2);
            rejoinRunning = false;
            RejoinRoom();
            yield break;
        }
        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene || Singleton<GameManager>.Instance.SceneController.IsFading)
        {
            if (!PhotonNetwork.inRoom)
            {
                bool success = false;
                if (savedMode == Mode.Observation)
                {
                    CreateOrJoinObservationRoom(savedLastRoomName, savedChallenge.Value._id);
                    success = true;
                }
                else
                {
                    success = PhotonNetwork.ReJoinRoom(savedLastRoomName);
                }
                rejoinTry++;
                Debug.LogWarning("success to reconnect room attempt is " + success);
                if (!success)
                {
                    yield return new WaitForSeconds(2);
                    rejoinRunning = false;
                    RejoinRoom();
                    yield break;
                }
            }
        }
        rejoinRunning = false;
    }
    #endregion
    
    public void CreateOrJoinObservationRoom(string observedRoomName, int challengeID)
    {
        if (!PhotonNetwork.connected)
        {
            return;
        }
        savedMode = Mode.Observation;

        Challenge challenge = Singleton<PlayerManager>.Instance.GetChallenge(challengeID);
        savedChallenge = challenge;
        Singleton<NavigationHelpManager>.Instance.InitHelpers(NavHelpType.ALL);

        if (observedRoomName != null)
        {
            Debug.LogFormat("JoinOrCreateRoom {0}{1}", observerPrefix, observedRoomName);

            PhotonNetwork.JoinOrCreateRoom(observerPrefix + observedRoomName, new RoomOptions()
            {
                maxPlayers = 100, // boat count server side : but should be higher to allow fake clients
                plugins = new string[] { "observer" }
            }, null);
        }
    }

    public bool CreateOrJoinRoom(int challengeID, int maxPlayers, string roomName = null, int group_id = 0)
    {
        if (!PhotonNetwork.connected)
        {
            return false;
        }

        PreCreateOrJoinRoom(challengeID);

        Hashtable gsProp = new Hashtable() {
            {"C", challengeID},
            {"R", RaceStateIDs.Pending},
            {"G", group_id} // Default is GROUP_0
            };
        savedMode = Mode.Game;
        if (string.IsNullOrEmpty(roomName))
        {
            return PhotonNetwork.JoinRandomRoom(gsProp, (byte)maxPlayers);
        }

        gsProp.Add("T", 0);

        return PhotonNetwork.JoinOrCreateRoom(roomName, new RoomOptions() {
            maxPlayers = (byte) maxPlayers,
            plugins = new string[] { "main" },
            PlayerTtl = PlayerTTL,
            customRoomPropertiesForLobby = new string[] { "C", "R", "G", "T" },
            customRoomProperties = gsProp
        }, null);
    }

    public bool JoinArenaRoom(int challengeID, int maxPlayers)
    {
        if (!PhotonNetwork.connected)
        {
            return false;
        }

        PreCreateOrJoinRoom(challengeID);

        Hashtable gsProp = new Hashtable()
        {
            {(byte)254, true},
            {"C", challengeID},
            {"R", RaceStateIDs.Pending},
            {"G", 0}, // Default is GROUP_0
            {"T", 0}
        };

        return PhotonNetwork.JoinOrCreateRoom("" + challengeID, new RoomOptions()
        {
            maxPlayers = (byte) maxPlayers,
			plugins = new string[] { "main" },
            PlayerTtl = PlayerTTL,
            customRoomPropertiesForLobby = new string[] { "C", "R", "G", "T" },
            customRoomProperties = gsProp
        }, null);
    }

    #region Results

    public void Replay()
    {
        ReturnToLobby();
    }
    #endregion

    /// <summary>
    /// Changes current room status : close to new entrances and starts the race
    /// </summary>
    public void StartArena()
    {
        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
        {
            ForceStartRoom();
        }
        else
        {
            Debug.LogWarning("StartArena should be done in Gameplay Scene");
        }
    }

    public void ForceStartRoom(string roomName = null)
    {
        bool isInRoom = PhotonNetwork.inRoom && PhotonNetwork.room != null;

        if (roomName == null && isInRoom)
        {
            roomName = PhotonNetwork.room.name;
        }

        PhotonNetwork.RaiseEvent((byte)EventCodes.ForceRaceStart, null, false, defaultRaiseEventOptions);

        AnalyticsManager amInstance = AnalyticsManager.Instance;
        if (amInstance == null)
        {
            Debug.LogWarningFormat("Could not send '{0}' analytics event as analytics manager could not be found".ColorTo("f2ad24"), AnalyticsManager.AnalyticsEventNames.PrivateGame);
        }

        if (!isInRoom)
        {
            Debug.LogWarningFormat("Could not send '{0}' analytics event as no player count can be found".ColorTo("f2ad24"), AnalyticsManager.AnalyticsEventNames.PrivateGame);
            return;
        }

        var playerCount = PhotonNetwork.room.playerCount;

        var usersManager = Singleton<UsersManager>.Instance;
        User localUser = usersManager != null ? usersManager.LocalUser : null;

        BoatData boatData = localUser != null ? localUser.BoatData : null;
        BoatConfig boatConfig = boatData != null ? boatData.Setup : null;
        int boatId = boatConfig != null ? boatConfig.General.BoatId : -1;

        if (boatId < 0)
        {
            Debug.LogWarningFormat("Could not send '{0}' analytics event as no proper boat id could be found".ColorTo("f2ad24"), AnalyticsManager.AnalyticsEventNames.PrivateGame);
            return;
        }

        amInstance.OnPrivateRaceStarted(boatId, playerCount);

        Debug.Log("ForceStartRoom " + roomName + " done");
    }

    #region Connection handling

    private void ConnectionFailLogic()
    {
        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene && !Singleton<GameManager>.Instance.SceneController.IsFading)
        {
            if (rejoinTry <= rejoinTryMax)
            {
                isTryingToRejoin = true;
            }
            if (isTryingToRejoin)
            {
                RejoinRoom();
            } else
            {
                ReturnToLobby();
            }
        }
        else
        {
            isTryingToRejoin = false;
            ReturnToLobby();
            if (Singleton<GameManager>.Instance.SceneController.IsInLobbyScene)
            {
                LobbyRaceAssistances lobbyRaceAssitances = GameObject.FindObjectOfType<LobbyRaceAssistances>();
                if (lobbyRaceAssitances != null)
                {
                    lobbyRaceAssitances.Close();
                }
            }
        }
    }

    private void OnConnectionFail(DisconnectCause cause)
    {
        Debug.LogError("OnConnectionFail");
        lastError = "OnConnectionFail: " + cause.ToString();
        Debug.LogWarning(lastError, this);
        connectionFailCause = cause;

        ConnectionFailLogic();
    }

    private void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.LogError("OnFailedToConnectToPhoton");
        lastError = "OnFailedToConnectToPhoton: " + cause.ToString();
        Debug.LogWarning(lastError, this);
        connectionFailCause = cause;
        ConnectionFailLogic();
    }
    #endregion
    #region UPDATERS & GETTERS

    private void AddSortedRoom(int challengeID, RoomInfo info)
    {
        if (sortedRooms.ContainsKey(challengeID))
        {
            foreach (RoomInfo i in sortedRooms[challengeID])
            {
                if (i.name == info.name)
                {
                    return;
                }
            }

            sortedRooms[challengeID].Add(info);
        }
        else
        {
            sortedRooms[challengeID] = new List<RoomInfo>() { info };
        }
    }

    public void OnReceivedRoomListUpdate()
    {
		sortedRooms = new Dictionary<int, List<RoomInfo>>();
        int challengeID;
        bool roomHasClosed = false;
        List<string> currentRoomList = new List<string>();

        totalRooms = RoomsList.Length;
        totalPlayersInRooms = 0;

        foreach (RoomInfo info in RoomsList)
        {
            challengeID = 0;
            if (info.customProperties.ContainsKey("C") && int.TryParse(info.customProperties["C"].ToString(), out challengeID))
            {
                AddSortedRoom(challengeID, info);
            }

            currentRoomList.Add(info.name);
            totalPlayersInRooms += info.playerCount;
        }

        avgPlayersPerRoom = 0;

        if (totalPlayersInRooms > 0 && totalRooms > 0)
        {
            avgPlayersPerRoom = (float)totalPlayersInRooms / totalRooms;
        }

        if (OnRoomListUpdated != null)
        {
            OnRoomListUpdated(sortedRooms);
        }

        //ROOM CLOSED (Race should be over)
        string[] pendingDuplicate = pendingResultsRoom.ToArray();
        foreach (string pendingRoom in pendingDuplicate)
        {
            if (!currentRoomList.Contains(pendingRoom))
            {
                roomHasClosed = true;
                pendingResultsRoom.Remove(pendingRoom);
                Debug.Log("Pending Room " + pendingRoom + " just closed: Update user");
            }
        }
        //GHOSTING:
        if (roomHasClosed)
        {
            Singleton<PlayerInfoHelper>.Instance.UpdateFromRanking();
        }
    }

    public List<RoomInfo> GetRoomListByChallengeId(int challengeID)
    {
        List<RoomInfo> roomList = new List<RoomInfo>();
        if (sortedRooms != null && sortedRooms.Count > 0 && sortedRooms.ContainsKey(challengeID))
        {
            return sortedRooms [challengeID];
        }
        return roomList;
    }

    public List<RoomInfo> GetSortedRoomListByChallengeId(int challengeID)
    {
        List<RoomInfo> roomList = GetRoomListByChallengeId(challengeID);
        RoomSorter roomSorter = new RoomSorter();
        roomList.Sort(roomSorter);
        return roomList;
    }
    #endregion

    #region Duplication for race selector UI
    public List<RoomInfo> GetRoomListByChallengeId(int[] challengeIDs)
    {
        List<RoomInfo> roomList = new List<RoomInfo>();
        int challengeIndex = -1;
        while (++challengeIndex < challengeIDs.Length)
        {
            if (sortedRooms != null && sortedRooms.Count > 0 && sortedRooms.ContainsKey(challengeIDs [challengeIndex]))
            {
                roomList.AddRange( sortedRooms [challengeIDs [challengeIndex]]);
            }
        }
        return roomList;
    }

    public List<RoomInfo> GetSortedRoomListByChallengeId(int[] challengeIDs)
    {
        List<RoomInfo> roomList = GetRoomListByChallengeId(challengeIDs);
        RoomSorter roomSorter = new RoomSorter();
        roomList.Sort(roomSorter);
        return roomList;
    }
    #endregion


    #region Events handling

    private void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (savedMode == Mode.Game)
        {
            GetConfig((BoatConfig boatConfig) =>
            {
                AddUser(player, boatConfig, true);
                AddAllUsers(player);
				// Fixes rankings issues on iOS
				if (PhotonNetwork.NetworkStatisticsEnabled)
				{
					PhotonNetwork.NetworkStatisticsReset();
				}
            });
        }
    }

    private void AddAllUsers(PhotonPlayer playerToExclude = null)
    {
        foreach (PhotonPlayer otherPlayer in PhotonNetwork.playerList)
		{
			if (otherPlayer != null)
			{
				if (playerToExclude == null || otherPlayer.ID != playerToExclude.ID)
                {
                    AddUser(otherPlayer, null);
                }
			}
		}
    }


    public void OnEnterLobby()
    {
        LastStateIdSetuped = false;
        CurrentGameConfig = null;
        CurrentBoatConfig = null;
        OnBoatConfigReceived = null;
    }

    public void ReceiveGameState(BoatStateUpdateCollection updateCollection)
    {
        int timeToTransition = -1;
        if (updateCollection.HasRuleRaceStateTimeToTransition)
        {
            timeToTransition = updateCollection.RaceStateTimeToTransitionMs;
        }

        LastRaceStateId = updateCollection.RaceStateID;
        LastTimeToTransition = timeToTransition;
        LastStateIdSetuped = true;
        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
        {
            bool stateHasChanged = Singleton<GameplayManager>.Instance.SetupRaceState(LastRaceStateId, timeToTransition);
            if (stateHasChanged && LastRaceStateId < RaceStateIDs.Finished)
            {
                AddAllUsers();
            }
            if (updateCollection.HasRuleRaceStartTimeMs)
            {
                Singleton<GameplayManager>.Instance.RaceStartTimeMs = updateCollection.RaceStartTimeMs;
            }
        }
    }


    private void GetConfig(System.Action<BoatConfig> callback)
    {
        Debug.LogFormat("Trying to get config (already set? {0}, in room ? {1})".ColorTo("7a92ff"), CurrentBoatConfig != null, PhotonNetwork.inRoom);
        if (CurrentBoatConfig != null && OnBoatConfigReceived != null)
        {
            callback(CurrentBoatConfig);
            return;
        }
        OnBoatConfigReceived += callback;
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.RaiseEvent((byte)EventCodes.RequestLevelConfigXML, new Dictionary<byte, object>(), false, defaultRaiseEventOptions);
        }
    }

    private void AddUser(PhotonPlayer player, BoatConfig boatConfig, bool sound = false)
    {
        if (player == null || UsersManager.Instance == null || TutorialManager.Instance.IsRunning)
        {
            return;
        }

        BoatState boatState = new BoatState();
        boatState.Advance.Position = new Vector3D(500,0,500);
        var user = UsersManager.Instance.AddUser(player.ID, boatState, player.name, 1000, boatConfig, player.isLocal, player.customProperties);

        if (!user.IsLocal && sound)
        {
            SoundsManager.Instance.PlaySound(SoundAction.PlayerJoined);
        }
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (savedMode == Mode.Game)
        {
            UsersManager.Instance.RemoveUserById(otherPlayer.ID, true, UserStateIDs.Removed);
        }
    }

	public void OnCustomEventReceived(byte eventCode, object content, int senderId)
	{
		lastCustomEventTS = currentCustomEventTS;
		currentCustomEventTS = Time.time;
		lastCustomEventTimeDiff = currentCustomEventTS - lastCustomEventTS;
		if (lastCustomEventTimeDiff > lastCustomEventTimeDiffMax)
		{
			lastCustomEventTimeDiffMax = lastCustomEventTimeDiff;
		} else if ((lastCustomEventTimeDiff < lastCustomEventTimeDiffMin && lastCustomEventTimeDiff > 0) || lastCustomEventTimeDiffMin == 0)
		{
			lastCustomEventTimeDiffMin = lastCustomEventTimeDiff;
		}

        switch ((EventCodes)eventCode)
        {
            case EventCodes.BoatStateUpdate:
                var boatActionDictionary = content as Dictionary<byte, object>;
                updateCollection = updateCollectionSerializer.Deserialize(boatActionDictionary);

                if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene && Singleton<GameplayManager>.Instance.LevelConfigLoaded)
                {
                    if (savedMode == Mode.Observation)
                    {
                        if (updateCollection.Size != observedBoatCount || (updateCollection.Size > 0 && Singleton<UsersManager>.Instance.AllUsersCount == 0))
                        {                            
                            var focusedUserName = Singleton<UsersManager>.Instance.FocusedUser != null ? Singleton<UsersManager>.Instance.FocusedUser.Name : null;
                            Singleton<UsersManager>.Instance.RemoveAllUsers(false);
                            for (int i = 0; i < updateCollection.Size; i++)
                            {
                                int actorID = updateCollection.GetActorIDByIndex(i);
                                string nickname = _observedPlayersNicknames != null && _observedPlayersNicknames.ContainsKey((byte)actorID) ? (string)_observedPlayersNicknames[(byte)actorID] : i.ToString();
                                Singleton<UsersManager>.Instance.AddUser(actorID, new BoatState(), nickname, 1000, CurrentBoatConfig, false, null);
                            }
                            observedBoatCount = updateCollection.Size;
                            StartCoroutine(ResetObservedBoats(focusedUserName));
                        }
                    }
                    Singleton<BoatStatesManager>.Instance.OnBoatStateUpdate(updateCollection);
                }
                onReceivedMessage.Invoke();
                if (updateCollection.HasRuleRaceStateID)
                {
                    ReceiveGameState(updateCollection);
                }
                break;

            case EventCodes.RankingUpdate:
                var rankingDico = content as Dictionary<byte, object>;
                foreach (KeyValuePair<byte, object> i in rankingDico)
                {
                    var actorID = i.Key;
                    var boost = (int) i.Value;
                    Singleton<BoatStatesManager>.Instance.SetBoost(actorID, boost);
                }
                break;

            case EventCodes.LevelConfigXMLResponse:
                var levelConfigDictionary = content as Dictionary<byte, object>;

                CurrentGameConfig = gameConfigSerializer.Deserialize(levelConfigDictionary);
                CurrentBoatConfig = CurrentGameConfig.Boat;
                Debug.Log("Config received".ColorTo("7a92ff"));
                if (OnBoatConfigReceived != null) OnBoatConfigReceived(CurrentGameConfig.Boat);
                if(Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
                {
                    Singleton<GameplayManager>.Instance.SetupGameConfig(CurrentGameConfig);
                }
                break;
            case EventCodes.RaceSummaryUpdate:
                OnRaceSummaryReceivedEvent(content);
                break;
            case EventCodes.PersonalSummaryUpdate:
                if (savedMode == Mode.Game)
                {
                    OnPersonalSummaryReceivedEvent(content);
                }
                break;
            case EventCodes.NicknamesUpdate:
                OnNicknamesUpdateReceivedEvent(content);
                break;
            case EventCodes.BoatModsUpdate:
                OnBoatModsUpdateReceivedEvent(content);
                break;
            case EventCodes.KickStart:
                Debug.Log("Race unavailable: KS");
                ReturnToLobby();
                break;
        }
    }

    IEnumerator ResetObservedBoats(string focusedUserName)
    {
        yield return new WaitForSeconds(1);
        Singleton<RankingManager>.Instance.Reset();
        if (!string.IsNullOrEmpty(focusedUserName))
        {
            Singleton<UsersManager>.Instance.FocusOnUser(focusedUserName);
        }

        yield return UpdateObserveredUsers();

        if (BoatStatesManager.Instance != null)
        {
            BoatStatesManager.Instance.OnRaceStateChanged();
        }
    }

    private void OnBoatModsUpdateReceivedEvent(object content)
    {
        var boatModsUpdateDico = content as Dictionary<byte, object>;
        _observedBoatMods = new Dictionary<int, BoatModification>();
        foreach (KeyValuePair<byte, object> item in boatModsUpdateDico)
        {
            var actorId = item.Key;
            var boatMod = new BoatModification(0, 0, 0);
            if (item.Value is string)
            {
                boatMod = boatMod.FromJson(item.Value as string);
            }
            _observedBoatMods.Add(actorId, boatMod);
        }
    }

    private void OnNicknamesUpdateReceivedEvent(object content)
    {
        _observedPlayersNicknames = content as Dictionary<byte, object>;
        StopCoroutine(UpdateObserveredUsers());
        StartCoroutine(UpdateObserveredUsers());
    }

    private IEnumerator UpdateObserveredUsers()
    {
        // Wait for the other user data to be setup first
        yield return new WaitUntil(() => UsersManager.Instance != null && UsersManager.Instance.AllUsersCount > 0);
        if (_observedPlayersNicknames != null)
        {
            foreach (KeyValuePair<byte, object> item in _observedPlayersNicknames)
            {
                var actorID = item.Key;
                User user;
                Singleton<UsersManager>.Instance.TryGetUserByIdIncludingDisconnected(actorID, out user);
                if (user == null)
                {
                    continue;
                }
            }
        }
    }
    #endregion

    #region Connection steps

    public void OnJoinedRoom()
    {
        Debug.LogWarning("OnJoinedRoom "+savedMode+", <color=#ff0000ff>"+ PhotonNetwork.room.name +"</color>");
        
		if (cancelJoin)
        {
            Debug.LogWarning("OnJoinedRoom cancelled");
            PhotonNetwork.LeaveRoom();
            cancelJoin = false;
            return;
        }
		isTryingToRejoin = false;
		rejoinTry = 0;

        // We shouldn't have to reset here but on iPhone, observer at least, we do not receive client connection if we do not refresh scene
        Singleton<GameManager>.Instance.SceneController.LoadGameplayScene();
		
        savedLastRoomName = PhotonNetwork.room.name;

        if (savedMode == Mode.Game)
        {
            pendingResultsRoom.Add(PhotonNetwork.room.name);
            
            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                AddUser(player, null);
            }
        }

        LoggedTwicePopupDialog.Instance.Hide();
        
        CouldNotJoinRacePopupDialog.Instance.Hide();

        if (PhotonNetwork.NetworkStatisticsEnabled)
        {
            PhotonNetwork.NetworkStatisticsReset();
        }
        // After Finish time, server can resend a first sector, so reset latency info
        Invoke("PhotonStatsReset", 1);
    }

    void PhotonStatsReset()
    {
        if (photonStats != null)
        {
            photonStats.Reset();
        }
    }

    public void OnPhotonCreateRoomFailed()
    {
        lastError = "OnPhotonCreateRoomFailed got called. This can happen if the room exists (even if not visible). Try another room name.";
        Debug.Log(lastError);
        ConnectionFailLogic();
    }

    public void OnPhotonJoinRoomFailed(object[] cause)
    {
        const int activeJoinerErrorCode = 32746;
        lastError = "OnPhotonJoinRoomFailed got called. This can happen if the room is not existing or full or closed.";
        Debug.Log(lastError);
        foreach (var e in cause)
        {
            var errorCode = -1;
            if (int.TryParse(e.ToString(), out errorCode))
            {
                if (errorCode == activeJoinerErrorCode)
                {
                    Debug.LogWarning("Error "+errorCode);
                }
            }
            if (errorCode == activeJoinerErrorCode)
            {
                if (isTryingToRejoin)
                {
                    Invoke("RejoinRoom", 2f);
                    return;
                }
            }
            else
            {
                rejoinTry = rejoinTryMax + 1;
            }
        }
        isTryingToRejoin = false;
        ConnectionFailLogic();
    }

    public void OnPhotonRandomJoinFailed()
    {
        lastError = "OnPhotonRandomJoinFailed got called. Happens if no room is available (or all full or invisible or closed). JoinrRandom filter-options can limit available rooms.";
        Debug.Log(lastError);

        //Making sure a room is not joined accidentally. (UI Artifact)
        if (savedChallenge.HasValue)
        {
            Debug.LogFormat("Trying to call PhotonNetwork.CreateRoom, challengeID: {0}, maxPlayers: {1}", savedChallenge.Value._id, savedChallenge.Value.matchmaking.max_players);
            // Create a room (null means random room_name)
            CreateRoom(null, savedChallenge.Value);
        }
    }

    public void OnCreatedRoom()
    {
        Debug.Log("OnCreatedRoom");
    }

    private void OnConnectedToPhoton ()
    {
        Debug.LogWarning ("Connected to Photon.");
    }

    public void OnDisconnectedFromPhoton()
    {
        Debug.LogWarning("OnDisconnectedFromPhoton");
        if (connectionFailCause == DisconnectCause.InternalReceiveException)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.networkingPeer.IsInitialConnect = false;
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // App suspended : always return lobby
            if (GameManager.Instance != null)
            {
                // In race => needs a longer delay
                if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene)
                {
                    if (Time.realtimeSinceStartup > lastPauseOut + maxPauseOutGameplay)
                    {
                        ReturnToLobby();
                        return;
                    }
                }
                // Out of race => shorter delay
                else if (Time.realtimeSinceStartup > lastPauseOut + maxPauseOutDefault)
                {
                    Singleton<GameManager>.Instance.SceneController.ReloadScene();
                    return;
                }
            }
            // Out of GM or after "potential return to lobby" delay we can check network (is there a better way to done it without GM?)
            CheckNetwork();

        }
        else
        {
            lastPauseOut = Time.realtimeSinceStartup;
        }
    }

    public void OnFailedToConnectToPhoton(object parameters)
    {
        Debug.LogError("OnFailedToConnectToPhoton");
        Debug.Log("OnFailedToConnectToPhoton. StatusCode: " + parameters + " ServerAddress: " + PhotonNetwork.ServerAddress);            
    }

    public void OnJoinedLobby()
    {
        if (actionWhenConnected != null)
        {
            actionWhenConnected();
            actionWhenConnected = null;
            return;
        }

        if (OnLobbyJoined != null)
        {
            OnLobbyJoined(timesLobbyJoined > 0 && actionAfterLobbyJoin == null);
        }

        // Do nothing if we're joining the lobby before the tutorial
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
        {
            LastStateIdSetuped = false;
            CurrentGameConfig = null;
            CurrentBoatConfig = null;
            OnBoatConfigReceived = null;
            return; 
        }

        timesLobbyJoined++;

        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene && Singleton<GameManager>.Instance.SceneController.IsPreviousSceneMarina)
        {
            if (!isTryingToRejoin)
            {
                Debug.LogWarning("LoadMarinaScene");
                LastStateIdSetuped = false;
                CurrentGameConfig = null;
                CurrentBoatConfig = null;
                OnBoatConfigReceived = null;

                Singleton<GameManager>.Instance.SceneController.LoadMarinaSceneWithLastBoat(false);
            }
        }
        else if (!Singleton<GameManager>.Instance.SceneController.IsInRaceEditorScene && !isTryingToRejoin)
        {
            OnEnterLobby();
            Singleton<GameManager>.Instance.SceneController.LoadLobbyScene();
        }
    }

    public void ReturnToLobby()
    {
        ReturnToLobby(null);
    }

    public void ReturnToLobby(System.Action lobbyAction = null)
    {
        Debug.Log("Returning To Lobby");
        isTryingToRejoin = false;

        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene &&
            Singleton<UsersManager>.Instance.LocalUser != null && Singleton<UsersManager>.Instance.LocalUser.IsInRace &&
            OnChallengeLeftBeforeFinish != null && savedChallenge != null)
        {
            OnChallengeLeftBeforeFinish(savedChallenge.Value._id);
        }

        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }

        this.actionAfterLobbyJoin = lobbyAction;

        if (!PhotonNetwork.JoinLobby())
        {
            // JoinLobby did not get send as we are already in lobby, therefor the result of a JoinLobby (OnJoinedLobby) does not happen.
            OnJoinedLobby();
        }
    }

    private void SceneController_OnLobbySceneLoaded()
    {
        if (this.actionAfterLobbyJoin != null)
        {
            this.actionAfterLobbyJoin();
        }
    }
    #endregion

    public void UpdateBoatStateOnServer(Dictionary<byte, object> boatActionDictionary)
    {
        if (!PhotonNetwork.connected || !PhotonNetwork.inRoom || PhotonNetwork.networkingPeer.State != PeerState.Joined ||
            boatActionDictionary.Count == 0)
        {
            return;
        }
        PhotonNetwork.RaiseEvent((byte)EventCodes.BoatStateUpdate, boatActionDictionary, false, defaultRaiseEventOptions);
    }

    public bool NicknamesReceived
    {
        get { return _observedPlayersNicknames != null; }
    }

    public bool BoatModsReceived
    {
        get { return _observedBoatMods != null; }
    }

    private UnityEventPersonalSummary onPersonalSummaryReceived = new UnityEventPersonalSummary();
    public event UnityAction<PersonalSummary> OnPersonalSummaryReceived
    {
        add { onPersonalSummaryReceived.AddListener(value); }
        remove { onPersonalSummaryReceived.RemoveListener(value); }
    }

    private void OnPersonalSummaryReceivedEvent(object content)
    {
        var personalSummaryDictionary = content as Dictionary<byte, object>;

        var personalSummary = personalSummarySerializer.Deserialize(personalSummaryDictionary);
        if (personalSummary != null)
        {
            ReceivePersonalSummary(personalSummary);
        }
    }

    private void ReceivePersonalSummary(PersonalSummary personalSummary)
    {
        onPersonalSummaryReceived.Invoke(personalSummary);
    }

    [ContextMenu("Debug-ShowTestRaceSummaryPopup")]
    public void ShowTestRaceSummaryPopup()
    {
        var raceSummary = new RaceSummary();
        raceSummary.ActorRankings = new RaceSummary.ActorRanking[]
        {
            new RaceSummary.ActorRanking() { ActorID = 1, Ranks = " 1, 2, 3, 4",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 2, Ranks = " 2, 3, 4, 5",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 3, Ranks = " 3, 4, 5, 6",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 4, Ranks = " 4, 5, 6, 7",    Status = 'Q' }, 
            new RaceSummary.ActorRanking() { ActorID = 5, Ranks = " 5, 5, 7, 8",    Status = 'N' },
            new RaceSummary.ActorRanking() { ActorID = 6, Ranks = " 6, 7, 8, 9",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 7, Ranks = " 7, 8, 9,10",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 8, Ranks = " 8, 9,10,11",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 9, Ranks = " 9,10,11,12",    Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 10, Ranks = "10,11,12, 1",   Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 11, Ranks = "11,12, 1, 2",   Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 12, Ranks = "12, 1, 2, 3",   Status = 'F' },
        };
        raceSummary.Statistics = new RaceSummary.RaceStatistics();
        ReceiveRaceSummary(raceSummary);
    }

    [ContextMenu("Debug-ShowTestRaceSummaryPopup2")]
    public void ShowTestRaceSummaryPopup2()
    {
        var raceSummary = new RaceSummary();
        raceSummary.ActorRankings = new RaceSummary.ActorRanking[]
        {
            new RaceSummary.ActorRanking() { ActorID = 1, Ranks = "1,1,1,1,1,2,2,2", Status = 'F' },
            new RaceSummary.ActorRanking() { ActorID = 2, Ranks = "2,2,2,2,2,1,1,1", Status = 'F' },
        };
        raceSummary.Statistics = new RaceSummary.RaceStatistics();
        ReceiveRaceSummary(raceSummary);
    }

    public event UnityAction<RaceSummary> OnRaceSummaryReceived
    {
        add { onRaceSummaryReceived.AddListener(value); }
        remove { onRaceSummaryReceived.RemoveListener(value); }
    }

    private void OnRaceSummaryReceivedEvent(object content)
    {
        var raceSummaryDictionary = content as Dictionary<byte, object>;
        var raceSummary = raceSummarySerializer.Deserialize(raceSummaryDictionary);
        if (raceSummary != null)
        {
            ReceiveRaceSummary(raceSummary);
        }
    }

    private void ReceiveRaceSummary(RaceSummary raceSummary)
    {
        // If we are in room : the race is event processed for this user
        if (PhotonNetwork.inRoom)
        {
            var actorRanking = raceSummary.GetActorRankingById(PhotonNetwork.player.ID);
            if (actorRanking != null && actorRanking.IsUpToDate())
            {
                if (pendingResultsRoom.Contains(PhotonNetwork.room.name))
                {
                    pendingResultsRoom.Remove(PhotonNetwork.room.name);
                }
            }
        }

        onRaceSummaryReceived.Invoke(raceSummary);
    }

    internal void OnServerPluginReportedError(OperationResponse operationResponse, float delayS = 1)
    {
        this.StopAndStartCoroutine(_OnServerPluginReportedErrorDiffered(operationResponse, delayS));
    }

    private IEnumerator _OnServerPluginReportedErrorDiffered(OperationResponse operationResponse, float delayS)
    {
        if (delayS > 0)
        {
            yield return new WaitForSeconds(delayS);
        }
        
        var debugMessage = operationResponse.DebugMessage;
        if (debugMessage != null)
        {
            if (debugMessage.Contains("USER_ALREADY_PLAYING"))
            {
                LoggedTwicePopupDialog.Instance.Show();
                yield break;
            }

            if (debugMessage.Contains("WRONG_RACE_STATE"))
            {
                var lastColIdx = debugMessage.LastIndexOf(":");
                string rawState = null;
                if (lastColIdx > -1 && lastColIdx < debugMessage.Length - 1)
                {
                    rawState = debugMessage.Substring(lastColIdx + 1).Trim();
                }
                RaceStateIDs? actualState = null;
                if (!string.IsNullOrEmpty(rawState))
                {
                    RaceStateIDs tmpState = RaceStateIDs.Pending;
                    if (System.Enum.TryParse<RaceStateIDs>(rawState, out tmpState))
                    {
                        actualState = tmpState;
                    }
                }
                var challengeId = PlayerManager.Instance != null ? PlayerManager.Instance.LastChallengeId : 0;
                CouldNotJoinRacePopupDialog.Instance.Show(actualState, challengeId);
                yield break;
            }
            
            {
                var challengeId = PlayerManager.Instance != null ? PlayerManager.Instance.LastChallengeId : 0;
                CouldNotJoinRacePopupDialog.Instance.Show(null, challengeId);
            }
        }
    }
}
