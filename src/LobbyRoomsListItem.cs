/*
 * Displays one networked room as a row in the lobby list, driven by the custom properties of its
 * RoomInfo. Init reads the room's race state, its last state-change timestamp and its challenge
 * level, then fills the texts, icons and buttons. Update then calls SetTimer every frame to
 * refresh the elapsed time or the countdown from that stored timestamp. SetAsFinished switches the
 * row to a finished look, and it can destroy the row when the row is already marked Finished and
 * the stored state is earlier than Warning. The challenge resolved during Init is later passed on
 * by ShowActiveUsers and WatchRoomButtonClick, so those calls depend on Init having found one.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MsgPack.Serialization;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Config;
using CielaSpike;
using ExitGames.Client.Photon;

public class LobbyRoomsListItem : MonoBehaviour
{
    /// <summary>
    /// Room name taken from RoomInfo and used for join, watch and user lookups. The label on screen
    /// can differ from it.
    /// </summary>
    private string                      roomName;
    public  TextMeshProUGUI             RoomNameText;
    public  RaceStateIDs                RoomStateID = RaceStateIDs.Pending;
    /// <summary>
    /// Last state the row showed. GetRoomState sets it to the room's reported state and
    /// SetAsFinished sets it to Finished. While it is Finished the timer stays hidden, and it also
    /// drives the self-destroy check.
    /// </summary>
    private RaceStateIDs                PreviousRoomStateID = RaceStateIDs.Pending;
    public  int       SecondsElapsedSinceLastStateChange = 0;
    /// <summary>
    /// Timestamp read from the room's "T" property. SetTimer measures elapsed time against
    /// RoomConfig.UtcNowTimestamp from this value, and it stays 0 when the property is missing or
    /// not positive.
    /// </summary>
    public  double    RoomTimeWhenLastStateChange = 0;
    public  TextMeshProUGUI             PlayerAmountText;
    public  Button                      JoinButton;
    public  Button                      InfoButton;
    public  Button                      WatchButton;
    public  TextTimeHelper              TimeElapsed;
    private Services.GameSparks.Challenge   currentChallenge;
    /// <summary>
    /// Lookup from state to icon object, filled once from stateIcons by InitIcons.
    /// </summary>
    private Dictionary<RaceStateIDs, GameObject> raceStateIcons = new Dictionary<RaceStateIDs, GameObject>();
    /// <summary>
    /// Room capacity captured in Init, so SetAsFinished can print "0 / max" without a RoomInfo.
    /// </summary>
    private byte                        storedMaxPlayer;

    [Serializable]
    public struct RaceStateIcon
    {
        public RaceStateIDs stateId;
        public GameObject   stateObject;
    }
    
    [SerializeField]
    public RaceStateIcon[] stateIcons;
    /// <summary>
    /// Player count captured in Init, clamped to capacity, and passed on to the players panel.
    /// </summary>
    private int             storedPlayerCount;

    /// <summary>
    /// Builds the lookup only while it is empty, so repeated Init calls register nothing twice.
    /// When stateId values repeat, the first entry wins, and each registered icon starts hidden.
    /// </summary>
    private void InitIcons()
    {
        if (stateIcons != null && raceStateIcons.Count == 0)
        {
            foreach (RaceStateIcon icon in stateIcons)
            {
                if (!raceStateIcons.ContainsKey(icon.stateId))
                {
                    icon.stateObject.SetActive(false);
                    raceStateIcons.Add(icon.stateId, icon.stateObject);
                }
            }
        }
    }

    public void SetDisplayName(string roomLabel)
    {
        RoomNameText.text = roomLabel;
    }

    public string GetIdName()
    {
        return roomName;
    }

    public void SetAsFinished()
    {
        // Set icon state as finished
        if (raceStateIcons != null)
        {
            // Shows the Finished icon and hides every other one.
            foreach (KeyValuePair<RaceStateIDs, GameObject> icon in raceStateIcons)
            {
                if (icon.Value != null)
                {
                    icon.Value.SetActive(icon.Key == RaceStateIDs.Finished);
                }
            }
        }

        // Player count reads as zero, for example "0 / 8" for an eight-seat room.
        PlayerAmountText.text = "0" + " / " +  storedMaxPlayer;

        // Do not allow user to interact with room
        if (InfoButton != null)
        {
            // The info button is dimmed to half alpha as well as made non-interactable; Init
            // restores alpha 1.
            Color col = InfoButton.targetGraphic.color;
            col.a = 0.5f;
            InfoButton.targetGraphic.color = col;
            InfoButton.interactable = false;
        }

        // When this row was already Finished and the room now reports a state before Warning, the
        // row removes itself instead of showing the room again.
        if (PreviousRoomStateID == RaceStateIDs.Finished &&
            RoomStateID < RaceStateIDs.Warning)
        {
            Destroy(gameObject);
            return;
        }
        // Set only after the check, so a single call never destroys a row that was not already
        // marked Finished.
        PreviousRoomStateID = RaceStateIDs.Finished;
    }

    /// <summary>
    /// Fills the row from a room snapshot. GetRoomState must run before the button rules below
    /// because they read RoomStateID, and GetRoomTimeElapsed resolves the challenge that the info
    /// and watch actions use later.
    /// </summary>
    public void Init(RoomInfo ri, Color challengeColor, string roomLabel = null, bool canJoin = false, bool isArena = false)
    {
        roomName = ri.name;

        GetRoomState(ri);
        // GetRoomTimeElapsed returns 0 on every path, so this resets the counter. Its side effects
        // store the timestamp and the challenge.
        SecondsElapsedSinceLastStateChange = GetRoomTimeElapsed(ri);

        this.RoomNameText.text = (roomLabel != null) ? roomLabel : ri.name;
        // The count is clamped to capacity, so 9 players in an 8-seat room show "8 / 8".
        this.PlayerAmountText.text = Mathf.Min(ri.playerCount, ri.maxPlayers) + " / " + ri.maxPlayers;
        storedPlayerCount = Mathf.Min(ri.playerCount, ri.maxPlayers);
        storedMaxPlayer = ri.maxPlayers;

        // When canJoin is false, the join button's interactable flag is left untouched.
        if (JoinButton != null && canJoin)
            JoinButton.interactable = RoomStateID == RaceStateIDs.Pending && ri.playerCount < ri.maxPlayers;

        if (InfoButton != null)
        {
            InfoButton.enabled = true;
            Color col = InfoButton.targetGraphic.color;
            col.a = 1f;
            InfoButton.targetGraphic.color = col;
            // Info opens from Warning onward, or at any state for an arena room.
            InfoButton.interactable = RoomStateID >= RaceStateIDs.Warning || isArena;
        }

        if (WatchButton != null)
        {
            // Watching stays possible in any state before Finished. Comparisons like this rely on
            // the numeric order of RaceStateIDs.
            WatchButton.interactable = RoomStateID < RaceStateIDs.Finished;
            Image strokeImage = WatchButton.GetComponent<Image>();
            if (strokeImage != null)
            {
                // The watch button's image is tinted with the challenge colour.
                strokeImage.color = challengeColor;
            }
        }

        gameObject.SetActive(true);
    }

    public void ShowActiveUsers()
    {
        // Does nothing until Init has stored a room name. The result arrives in
        // OnActiveUsersRetrieved.
        if (!string.IsNullOrEmpty(roomName))
        {
            Singleton<GameSparksManager>.Instance.GetUsersInRoom(OnActiveUsersRetrieved, roomName);
        }
    }

    private void OnActiveUsersRetrieved(Services.GameSparks.ResponseGetUsersInRoom response)
    {
        PlayersInRoom singleton = Singleton<PlayersInRoom>.Instance;
        if (singleton != null)
        {
            singleton.gameObject.SetActive(true);
            // The players panel is told whether this row was marked Finished and which challenge
            // it belongs to.
            singleton.UpdateDisplay(response, RoomNameText.text, storedPlayerCount, PreviousRoomStateID == RaceStateIDs.Finished, currentChallenge._id);
        }
    }

    /// <summary>
    /// Reads the "R" property as the room state and syncs PreviousRoomStateID and the icon set to
    /// it. Without that property, the state fields and icons keep their earlier values and null is
    /// returned.
    /// </summary>
    private string GetRoomState(RoomInfo ri)
    {
        InitIcons();
        if (ri.customProperties.ContainsKey("R"))
        {
            RoomStateID = (RaceStateIDs)ri.customProperties["R"];
            PreviousRoomStateID = RoomStateID;

            // Update displayed state
            foreach (KeyValuePair<RaceStateIDs, GameObject> icon in raceStateIcons)
            {
                if (icon.Value != null)
                {
                    icon.Value.SetActive(icon.Key == RoomStateID);
                }
            }

            return Enum.GetName(typeof(RaceStateIDs), ri.customProperties["R"]);
        }
        else
        {
            return null;
        }
    }

    private int GetRoomTimeElapsed(RoomInfo ri)
    {
        // The challenge is looked up only while none is valid, so once one is stored, later Init
        // calls skip the "C" lookup. The level must be positive and PlayerManager must exist, or
        // the challenge stays unresolved.
        if (!currentChallenge.IsValid)
        {
            int challengePlayerLevel = -1;
            if (ri.customProperties.ContainsKey("C"))
            {
                challengePlayerLevel = (int)ri.customProperties["C"];

                if (challengePlayerLevel > 0 && Singleton<PlayerManager>.Instance != null)
                {
                    currentChallenge = Singleton<PlayerManager>.Instance.GetChallenge(challengePlayerLevel);
                }
            }
        }

        if (ri.customProperties.ContainsKey("T"))
        {
            int roomTimestampWhenSateIsCP = (int)ri.customProperties["T"];
            // Only a positive timestamp is stored. SetTimer runs at once so the row shows a time
            // before the next Update.
            if (roomTimestampWhenSateIsCP > 0)
            {
                RoomTimeWhenLastStateChange = roomTimestampWhenSateIsCP;
                SetTimer();
            }
        }

        return 0;
    }

    void Update()
    {
        SetTimer();
    }

    /// <summary>
    /// Shows the time since the last state change while the room is between Warning and Finished and has
    /// not been marked Finished. In any other case the timer is hidden.
    /// </summary>
    private void SetTimer()
    {
        double roomTimestampWhenSateIsCP = RoomTimeWhenLastStateChange;
        // With no timestamp stored, the span equals the whole current timestamp; in that case the
        // timer object is kept hidden below.
        double timeSpan = (RoomConfig.UtcNowTimestamp - roomTimestampWhenSateIsCP);

        if (TimeElapsed != null &&
            timeSpan > 0 &&
            RoomStateID >= RaceStateIDs.Warning &&
            RoomStateID < RaceStateIDs.Finished &&
            PreviousRoomStateID != RaceStateIDs.Finished)
        {
            // In the OneMinute state the display turns into a negative countdown, with warningTime
            // being the course countdown capped at 60 s. Example: countdown 90 s with 15 s elapsed
            // gives warningTime 60 and timeSpan -45, and from 60 s onward it stays at 0.
            if (RoomStateID == RaceStateIDs.OneMinute)
            {
                int warningTime = currentChallenge.course.countdown_sec > 60 ? 60 : currentChallenge.course.countdown_sec;
                timeSpan = -Mathf.Max(warningTime - (int)timeSpan, 0);
            }

            TimeElapsed.FormatTime((int)timeSpan);
            // The text is formatted, but the timer is shown only when a timestamp was stored.
            TimeElapsed.gameObject.SetActive(roomTimestampWhenSateIsCP > 0);
        }
        else if (TimeElapsed != null && TimeElapsed.gameObject.activeInHierarchy)
        {
            TimeElapsed.gameObject.SetActive(false);
        }
    }

    public void JoinRoomButtonClick()
    {
        Singleton<NetworkManager>.Instance.JoinRoom(roomName);
    }

    public void WatchRoomButtonClick()
    {
        // Observation uses the challenge id resolved during Init.
        Singleton<NetworkManager>.Instance.CreateOrJoinObservationRoom(roomName, currentChallenge._id);
    }
}
