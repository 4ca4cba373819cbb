/*
 * Shows the live rooms of one race in the lobby, for spectating or, in play mode, for joining,
 * with a button that creates a new room. Init stores the race, picks the virtual or real race
 * menu, sets the title, price and panic-mode blocks, then fills the list. OnEnable tints images
 * and starts a coroutine that waits for NetworkManager before subscribing to its room-list event,
 * which refreshes the list through UpdateRoomList. OnDisable unsubscribes, destroys spawned items
 * and scrolls back to the top. The slider and the scroll rect are kept in step by two handlers
 * that each invert the vertical axis.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameSparks.Api.Requests;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Config;

public class LobbyMenuSpectator : MonoBehaviour
{
    [SerializeField]
    LobbyMenuRace virtualRaceMenu;

    [SerializeField]
    LobbyMenuRace realRaceMenu;

    [SerializeField]
    private RectTransform roomListRoot;

    [SerializeField]
    private LobbyRoomsListItem roomListItem;

    [SerializeField]
    private UnityEngine.UI.Image[] coloredImages;

    [SerializeField]
    private ScrollRect m_listScrollRect;

    [SerializeField]
    private Slider m_listSlider;

    [SerializeField]
    private TextMeshProUGUI panelTitle;

    [SerializeField]
    private UnityEngine.UI.Button createRoomButton;

    [SerializeField, Header("Panic Mode")]
    private GameObject PanicModeSpectatorUnavailableMessage;

    [SerializeField]
    private GameObject PanicModeSpectatorUnavailableHideBloc;

    /// <summary>
    /// Set by Init. While it is null, RaceDisplayer returns null, OnEnable skips tinting, and
    /// UpdateRoomList returns after marking every item finished.
    /// </summary>
    private LobbyMenuScreen.RaceInfo raceInfo;

    private bool isPlayMode;

    /// <summary>
    /// Returns null before Init. It prefers the virtual menu when that is active; otherwise it
    /// refreshes realRaceMenu from the public event displayer and returns it only if its object is
    /// active.
    /// </summary>
    public LobbyMenuRace RaceDisplayer
    {
        get
        {
            if (raceInfo == null)
            {
                return null;
            }

            if (virtualRaceMenu && virtualRaceMenu.gameObject.activeSelf)
            {
                return virtualRaceMenu;
            }
            else if(LobbyMenuInfoManager.GetPublicEventDisplayer())
            {
                realRaceMenu = LobbyMenuInfoManager.GetPublicEventDisplayer();
            }

            return realRaceMenu && realRaceMenu.gameObject.activeSelf ? realRaceMenu : null;
        }
    }

#region Price Button
    [SerializeField, Header("PriceButton")]
    private GameObject priceButton;
    [SerializeField]
    private TextMeshProUGUI priceButtonText;
#endregion PriceButton

#region EventManagement
    [SerializeField, Header("Buttons")]
    private Button playButton;
    [SerializeField]
    private Button podiumButton;
    [SerializeField]
    private Button myHistoryButton;
    [SerializeField]
    private Button cameraButton;
    [SerializeField]
    private Button infoButton;
    #endregion EventManagement

    /// <summary>
    /// Age limit in seconds, compared with the difference between now and a room's "T" timestamp.
    /// </summary>
    [SerializeField]
    private int hideRoomAfterS = 600;

    public void Init(LobbyMenuScreen.RaceInfo ri, bool playMode = false)
    {
        raceInfo = ri;
        isPlayMode = playMode;

        // A public event displayer from LobbyMenuInfoManager replaces the serialized real menu.
        if (LobbyMenuInfoManager.GetPublicEventDisplayer())
        {
            realRaceMenu = LobbyMenuInfoManager.GetPublicEventDisplayer();
        }

        // realRaceMenu is dereferenced without a check, so it must come from the inspector or from
        // the public event displayer. Its buttons are assigned before its Init runs.
        realRaceMenu.CameraButton = cameraButton;
        realRaceMenu.InfoButton = infoButton;
        realRaceMenu.MyHistoryButton = myHistoryButton;
        realRaceMenu.PlayButton = playButton;
        realRaceMenu.PodiumButton = podiumButton;

        // virtualRaceMenu is used here without a null check, so a virtual race needs it to be
        // assigned.
        if (ri.isVirtualRace)
        {
            virtualRaceMenu.Init(ri);
            virtualRaceMenu.gameObject.SetActive(true);
            realRaceMenu.gameObject.SetActive(false);
        }
        else
        {
            realRaceMenu.Init(ri);
            realRaceMenu.gameObject.SetActive(true);
            if (virtualRaceMenu)
            {
                virtualRaceMenu.gameObject.SetActive(false);
            }
        }

        if(createRoomButton != null)
        {
            createRoomButton.gameObject.SetActive(playMode);
            // Clearing the listeners first stops repeated Init calls from stacking handlers. The
            // lambda captures ri, so the room is created for the race of the latest Init.
            createRoomButton.onClick.RemoveAllListeners();
            createRoomButton.onClick.AddListener(() =>{
                Services.GameSparks.Challenge challenge = PlayerManager.Instance.GetChallenge(ri.challengeId);
                NetworkManager.Instance.CreateRoom(null, challenge);
            });
        }

        if (panelTitle != null)
        {
            panelTitle.text = TranslationManager.Instance.Get(isPlayMode ? "lobby_roomList_mode_title" : "lobby_spectator_mode_title", string.Empty, "Current races");
        }

        if(priceButton && priceButtonText)
        {
            if (ri.nextRacePrice > 0)
            {
                this.priceButton.SetActive(true);
                // The price is shown negated, for example 5 gives "-5"; zero or a negative price
                // hides the button.
                this.priceButtonText.text = "-" + ri.nextRacePrice;
            }
            else
            {
                this.priceButton.SetActive(false);
            }
           
        }

        // Display Panic Mode information
        GameManager gm = GameManager.Instance;
        // Each link of the chain may be null; any missing link counts as panic mode being off.
        Services.GameSparks.ResponseServerSettings resp = gm != null ? gm.ServerSettingsResponse : null;
        SerializableServerSettings serverSettings = resp != null ? resp.serverSettings : null;

        // Panic mode hides the list only for public races and skips the room refresh. Private
        // races still list their rooms.
        if (serverSettings != null && serverSettings.panicModeEnabled && !ri.isPrivate)
        {
            this.PanicModeSpectatorUnavailableHideBloc.SetActive(false);
            this.PanicModeSpectatorUnavailableMessage.SetActive(true);;
        }
        else
        {
            this.PanicModeSpectatorUnavailableHideBloc.SetActive(true);
            this.PanicModeSpectatorUnavailableMessage.SetActive(false);
            UpdateRoomList();
        }
    }

    private void OnEnable()
    {
        if (raceInfo != null)
        {
            if (coloredImages != null)
            {
                SpriteSwapButton sb;
                for (int i = 0; i < coloredImages.Length; i++)
                {
                    if (coloredImages[i] == null)
                    {
                        continue;
                    }

                    // Images that carry a SpriteSwapButton get the race colour through MainColor
                    // instead of a direct tint.
                    if ((sb = coloredImages[i].GetComponent<SpriteSwapButton>()) != null)
                    {
                        sb.MainColor = raceInfo.color;
                    }
                    else
                    {
                        coloredImages[i].color = raceInfo.color;
                    }
                }
            }
        }

        StartCoroutine(_InitRoomList());
        // roomListItem is the template. UpdateRoomList expects it as the first LobbyRoomsListItem
        // under roomListRoot and skips index 0.
        roomListItem.gameObject.SetActive(false);

    }

    private IEnumerator _InitRoomList()
    {
        // Polls once per frame until NetworkManager exists.
        yield return new WaitUntil(() => NetworkManager.Instance != null);

        // Removing before adding keeps a single subscription across repeated enables.
        NetworkManager.Instance.OnRoomListUpdated -= OnRoomListUpdated;
        NetworkManager.Instance.OnRoomListUpdated += OnRoomListUpdated;

        // The first pass forces non-play mode on items; later updates use the mode given to Init.
        UpdateRoomList(false);
    }


    private void OnRoomListUpdated(Dictionary<int, List<RoomInfo>> roomInfos)
    {
        UpdateRoomList();
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        // Refreshes only when focus is regained.
        if(focusStatus)
        {
            UpdateRoomList();
        }
    }

    private void UpdateRoomList(bool active = true)
    {
        if (roomListItem == null)
        {
            return;
        }

        int totalPlayers = 0;
        int currentPlayers = 0;
        int roomCount = 0;
        // active false overrides the stored mode with false for this pass.
        bool isPlayMode = active ? this.isPlayMode : false;

        LobbyRoomsListItem[] itemList = roomListRoot.GetComponentsInChildren<LobbyRoomsListItem>(true);
        // Counts existing items, template excluded; new items are placed after them in the grid.
        roomCount = itemList.Length - 1;

        // hide all
        for (int i = 1; i < itemList.Length; ++i)
        {
            // Every item starts marked finished; items whose rooms are still live are initialised
            // again further down.
            itemList[i].SetDisplayName("Terminée");
            itemList[i].SetAsFinished();
        }

        if (NetworkManager.Instance == null || raceInfo == null)
        {
            return;
        }

        var rooms = NetworkManager.Instance.GetSortedRoomListByChallengeId(raceInfo.challengeId);


        int total = rooms.Count;
        if (total == 0)
        {
            return;
        }

        RoomInfo roomInfo = null;

        for (int i = 0; i < total; ++i)
        {
            roomInfo = rooms[i];
            // Skips null rooms and rooms with fewer than two seats.
            if (roomInfo == null ||
                roomInfo.maxPlayers < 2)
            {
                continue;
            }

            // A room without an "R" property gets RaceStateIDs.Removed and goes through the same
            // Finished comparison.
            RaceStateIDs raceState = roomInfo.customProperties.ContainsKey("R") ? (RaceStateIDs)roomInfo.customProperties["R"] : RaceStateIDs.Removed;
            if (raceState >= RaceStateIDs.Finished)
            {
                continue;
            }

            // hide room after x min
            int timestamp = roomInfo.customProperties.ContainsKey("T") ? (int)roomInfo.customProperties["T"] : 0;

            // A missing "T" reads as 0, so such a room is never aged out. Example: T 1000 and now
            // 1700 give 700, which exceeds 600, so the room is skipped.
            if (timestamp > 0)
            {
                int now = RoomConfig.UtcNowTimestamp;

                int diff = now - timestamp;

                if (diff > hideRoomAfterS)
                {
                    // Do not display this room,
                    // Room is too old
                    continue;
                }
            }

            // The player count is added to the total before empty rooms are skipped.
            totalPlayers += currentPlayers = roomInfo.playerCount;

            if (currentPlayers < 1)
            {
                continue;
            }

            bool found = false;

            // Try to find the room
            foreach (var el in itemList)
            {
                // An existing item matched by room name is initialised again in place, so no
                // duplicate is created.
                if (el.GetIdName() == roomInfo.name)
                {
                    el.Init(roomInfo, raceInfo.color, roomInfo.name, isPlayMode, raceInfo.isArena);
                    found = true;
                    break;
                }
            }

            // Didn't found a proper room, instantiate a new room item
            if (!found)
            {
                var newRoomItem = Instantiate(roomListItem, roomListRoot);
                newRoomItem.Init(roomInfo, raceInfo.color, roomInfo.name, isPlayMode, raceInfo.isArena);

                int maxItemLine = 3;

                // roomCount mod 3 gives the column and roomCount / 3, an integer division, gives
                // the row. Each column is 320 wide and 45 lower, each row 225 down. Example:
                // roomCount 4 gives column 1, row 1, so x 360 and y -160-225+45 = -340.
                newRoomItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(40 + 320 * Mathf.Repeat(roomCount, maxItemLine), -160 - 225 * (roomCount / maxItemLine) + 45 * Mathf.Repeat(roomCount, maxItemLine));
                // The content height grows by 225 per row from the fourth row on: roomCount 9 (row
                // 3) gives 160 and roomCount 12 gives 385.
                roomListRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(roomListRoot.GetComponent<RectTransform>().sizeDelta.x, (roomCount / maxItemLine < 3 ? 0 : 160) + 225 * (roomCount / maxItemLine - 3));

                roomCount++;
            }
        }
    }

    private void OnDisable()
    {
        // Stops _InitRoomList if it is still waiting for NetworkManager.
        StopAllCoroutines();
        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.OnRoomListUpdated -= OnRoomListUpdated;
        }


        HideList();

        // Resetting the slider to 0 and applying it puts the scroll rect back at the top.
        m_listSlider.normalizedValue = 0;
        OnSliderValueChanged();
    }

    private void HideList()
    {
        LobbyRoomsListItem[] itemList = roomListRoot.GetComponentsInChildren<LobbyRoomsListItem>(true);

        // Hide all
        for (int i = 1; i < itemList.Length; ++i)
        {
            // Index 0 is the template and is kept; all spawned items are destroyed.
            Destroy(itemList[i].gameObject);
        }
    }

    public void OnSliderValueChanged()
    {
        Vector2 r = m_listScrollRect.normalizedPosition;
        // The slider runs top to bottom while the scroll rect's vertical position runs bottom to
        // top, so slider 0 maps to position 1. Only y is used.
        r.y = 1 - m_listSlider.normalizedValue;

        if (r.y < 0)
            r.y = 0;
        else if (r.y > 1)
            r.y = 1;

        m_listScrollRect.verticalNormalizedPosition = r.y;
    }

    public void OnScrollRectValueChanged()
    {
        Vector2 r = m_listScrollRect.normalizedPosition;
        // Mirror of OnSliderValueChanged: position 1 (top) gives slider 0.
        r.y = 1 - m_listScrollRect.verticalNormalizedPosition;

        if (r.y < 0)
            r.y = 0;
        else if (r.y > 1)
            r.y = 1;

        m_listSlider.normalizedValue = r.y;
    }
}
