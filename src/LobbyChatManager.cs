/*
 * Connects the client to a global lobby chat carried over a GameSparks real-time session, and
 * relays messages in and out. When server settings arrive and panic mode is off, it waits four
 * seconds and sends a matchmaking request for the chat short code. On MatchFoundMessage it
 * configures and connects GameSparksRTUnity with the match host, port and token. Packets whose
 * slot 1 holds the lobby key become ChatMessage values. Received and successfully sent messages
 * are raised through OnChatMessageReceived and kept in a bounded history queue that displays read.
 */
using System.Linq;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;

[System.Serializable]
public struct ChatMessage
{
    public string text;
    public string author;
    public long timeSent;
    public string authorId;
    public int isCertified;

    /// <summary>
    /// timeSent holds milliseconds, so integer division gives whole seconds; for example, 1500
    /// gives 1.
    /// </summary>
    public long timeSentInSec { get { return timeSent / 1000L; } }

    public bool IsValid { get { return !string.IsNullOrEmpty(text); } }

    /// <summary>
    /// Reads slots 2 to 6. Slot 6 is optional, so when it is absent isCertified keeps its current
    /// value, which is 0 for a new struct. As a struct method it fills the copy it is called on and
    /// returns that copy.
    /// </summary>
    public ChatMessage FromRTData(RTData data)
    {
        text = data.GetString(2);
        author = data.GetString(3);
        timeSent = (long)data.GetLong(4);
        authorId = data.GetString(5);
        if (data.GetInt(6) != null)
        {
            isCertified = (int)data.GetInt(6);
        }
        return this;
    }

    /// <summary>
    /// Slot 1 carries the routing key that OnPacketReceived filters on. The certified flag comes
    /// from the local player's details, not from the isCertified field. The caller disposes the
    /// returned RTData.
    /// </summary>
    public RTData ToRTData(string key)
    {
        var data = RTData.Get();
        data.SetString(1, key);
        data.SetString(2, text);
        data.SetString(3, author);
        data.SetLong(4, timeSent);
        data.SetString(5, authorId);

        var gameSparksManager = Singleton<GameSparksManager>.Instance;
        var playerDetail = gameSparksManager != null ? gameSparksManager.playerDetails : null;
        data.SetInt(6, 
            playerDetail != null && playerDetail.isCertified ? 1 : 0);
        return data;
    }

    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }
}

public class LobbyChatManager : Singleton<LobbyChatManager>
{
    private const string lobbyChatShortCode = "LobbyChat"; // Must match shortCode of GameSparks matchmaking configuration

    private const string lobbyChatKey = "LobbyGlobal";

    private ChatRTSession chatRTSession;

    public System.Action<ChatMessage> OnChatMessageReceived;
    public bool IsChatAvailable { get; private set; }

    private System.Action chatConnectionCallback;

    [SerializeField] private int chatLogSize = 100;

    /// <summary>
    /// SaveMessageInHistory keeps this within chatLogSize; ChatHistory returns a copy ordered
    /// oldest first.
    /// </summary>
    private Queue<ChatMessage> chatHistory = new Queue<ChatMessage>();
    
    public ChatMessage[] ChatHistory { get { return chatHistory.ToArray(); } }

    protected override void OnAwake()
    {
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    // Use this for initialization
    void Start()
    {
        IsChatAvailable = false;

        GameManager.OnSetServerSettings += OnSetServerSettings;
        MatchFoundMessage.Listener += OnMatchFound;
        MatchNotFoundMessage.Listener += OnMatchNotFound;
    }

    private void OnSetServerSettings()
    {
        if (Singleton<GameManager>.Instance.IsPanicModeEnabled)
        {
            return;
        }
        
        // The connection is delayed four seconds through Invoke; OnDestroy cancels it if it is
        // still pending.
        Invoke("ConnectToLobbyChat", 4);
    }

    /// <summary> Connect to global chat </summary>
    private void ConnectToLobbyChat()
    {
        // An existing session means the match was already found, so only the callback runs.
        if (chatRTSession != null)
        {
            if (chatConnectionCallback != null)
                chatConnectionCallback();
            return;
        }

        // Without GameSparks authentication no request is sent, and nothing here schedules another
        // try.
        if (GS.Authenticated)
        {
            new GameSparks.Api.Requests.MatchmakingRequest()
                .SetMatchShortCode(lobbyChatShortCode)
                .SetSkill(0)
                .Send(delegate (GameSparks.Api.Responses.MatchmakingResponse response)
                {
                    if (response.HasErrors)
                    {
                        Debug.LogError("GSM| Chat connection Error \n" + response.Errors.JSON);
                    }
                    else if (chatConnectionCallback != null)
                    {
                        chatConnectionCallback();
                    }
                });
        }
    }

    /// <summary> Create Match with current session & settings </summary>
    private void OnMatchFound(GameSparks.Api.Messages.MatchFoundMessage message)
    {
        chatRTSession = new ChatRTSession(message);

        // The match's port, host and access token are wrapped in a FindMatchResponse because
        // Configure takes that type.
        var request = new GameSparks.Core.GSRequestData()
            .AddNumber("port", chatRTSession.GetPortID())
            .AddString("host", chatRTSession.GetHostURL())
            .AddString("accessToken", chatRTSession.GetAccessToken());

        var response = new GameSparks.Api.Responses.FindMatchResponse(request);

        // Configure and connect to match
        GameSparksRTUnity.Instance.Configure(response,
            (peerId) => OnPlayerConnectedToGame(peerId),
            (peerId) => OnPlayerDisconnected(peerId),
            (ready) => OnRTReady(ready),
            (packet) => OnPacketReceived(packet));

        GameSparksRTUnity.Instance.Connect();
    }

    private void OnPacketReceived(RTPacket packet)
    {
        var key = packet.Data.GetString(1);
        // Packets with any other key are ignored.
        if (key == lobbyChatKey)
        {
            ReceiveChatMessage(packet);
        }
    }

    private void OnRTReady(bool ready)
    {
        IsChatAvailable = true;

        PlayerCountUpdated();
        Debug.LogWarning("Connected to chat");
    }

    private void OnMatchNotFound(GameSparks.Api.Messages.MatchNotFoundMessage message)
    {
        Debug.LogWarning("Connection to chat failed");
    }

    private void OnMatchUpdated(GameSparks.Api.Messages.MatchUpdatedMessage message)
    {
        if (chatRTSession != null)
        {
            chatRTSession.UpdateSession(message);
        }
    }

    private void PlayerCountUpdated()
    {
    }

    private void OnPlayerDisconnected(int peerId)
    {
        PlayerCountUpdated();
    }

    private void OnPlayerConnectedToGame(int peerId)
    {
        PlayerCountUpdated();
    }

    public void SendChatMessage(ChatMessage chatMessage)
    {
        // The using block disposes the RTData taken from RTData.Get once the send returns.
        using(var data = chatMessage.ToRTData(lobbyChatKey))
        {
            // A negative SendData result drops the message: it is neither raised through
            // OnChatMessageReceived nor stored in history.
            if (GameSparksRTUnity.Instance.SendData(1, GameSparksRT.DeliveryIntent.RELIABLE, data) < 0)
            {
                return;
            }
        }

        if (OnChatMessageReceived != null)
        {
            OnChatMessageReceived(chatMessage);
        }

        SaveMessageInHistory(chatMessage);
    }

    /// <summary> Called whenever a message is received from any other player in the match </summary>
    private void ReceiveChatMessage(RTPacket message)
    {
        var chatMessage = new ChatMessage().FromRTData(message.Data);
        
        if (OnChatMessageReceived != null)
        {
            OnChatMessageReceived(chatMessage);
        }

        SaveMessageInHistory(chatMessage);
    }

    private void SaveMessageInHistory(ChatMessage chatMessage)
    {
        chatHistory.Enqueue(chatMessage);
        
        // With chatLogSize 100, the 101st message dequeues the oldest; a size of 0 or less empties
        // the queue on every call.
        while (chatHistory.Count > chatLogSize)
        {
            chatHistory.Dequeue();
        }
    }

    private void OnDestroy()
    {
        // Removes the static event handlers and cancels the pending delayed connect, so nothing
        // calls back into this destroyed object.
        GameManager.OnSetServerSettings -= OnSetServerSettings;
        MatchFoundMessage.Listener -= OnMatchFound;
        MatchNotFoundMessage.Listener -= OnMatchNotFound;
        CancelInvoke();
    }
}
