/*
 * Lists private rooms for spectating as a grid of LobbyRoomsListItem entries under roomListRoot.
 * Awake gathers one private challenge id per boat. OnEnable either shows the panic-mode message or
 * starts a coroutine that waits for NetworkManager, subscribes to room-list updates and builds the
 * list. UpdateRoomList marks existing entries finished, then re-initializes or instantiates
 * entries for rooms passing several filters. OnDisable unsubscribes, destroys generated entries
 * and resets the slider, which stays mirrored with the scroll rect.
 */
using System.Collections;
using System.Collections.Generic; // List
using UnityEngine;
using UnityEngine.UI;

public class PrivateMenuSpectator : MonoBehaviour
{
    /// <summary>
    /// Hide rooms updated more than this amount of time ago, if current time is known.
    /// </summary>
    [SerializeField] private int hideRoomAfterS = 600;  // 10 min

    //
    // State
    //

    /// <summary>
    /// Contain all the challenge ids for pvee private rooms.
    /// </summary>
    private int[] challengeIds;

    /// <summary>
    /// Loops over this root's entries start at index 1, so the first LobbyRoomsListItem found there
    /// is never marked finished or destroyed.
    /// </summary>
    [SerializeField] private RectTransform roomListRoot;
    [SerializeField] private LobbyRoomsListItem roomListItem;
    [SerializeField] private Image[] coloredImages;
    [SerializeField] private ScrollRect m_listScrollRect;
    [SerializeField] private Slider m_listSlider;



    [Header("Panic Mode")]
    [SerializeField] private GameObject PanicModeSpectatorUnavailableMessage;
    [SerializeField] private GameObject PanicModeSpectatorUnavailableHideBloc;

    //
    // Unity
    //

    private void Awake()
    {
        // Load up challengeIds for pvee private rooms only
        if (BoatsListManager.Instance == null)
        {
            Debug.LogError("Boats list manager not found".ColorTo("ff4411"), this);
            return;
        }

        List<BoatSetupData> boatSetupDatas = BoatsListManager.Instance.Boats;
        int count = boatSetupDatas != null ? boatSetupDatas.Count : 0;
        // Sized to the boat count, holding one id per boat in list order; a null boat list gives
        // an empty array. If the manager is missing, the early return leaves the array null.
        challengeIds = new int[count];
        // Because i starts at -1 and is pre-incremented, the loop covers 0 to count-1.
        for (int i = -1; ++i < count;)
            challengeIds[i] = boatSetupDatas[i].PrivateChallengeId;
    }

    private void OnEnable()
    {
        //Panic Mode
        Services.GameSparks.ResponseServerSettings serverSettingsResponse =
                  GameManager.Instance != null ?
                  GameManager.Instance.ServerSettingsResponse : null;
        SerializableServerSettings serverSettings = serverSettingsResponse != null ? serverSettingsResponse.serverSettings : null;
        // In panic mode no list is built and no room-list subscription is made.
        if (serverSettings != null && serverSettings.panicModeEnabled)
        {
            PanicModeSpectatorUnavailableHideBloc.SetActive(false);
            PanicModeSpectatorUnavailableMessage.SetActive(true);
        }
        else
        {
            PanicModeSpectatorUnavailableHideBloc.SetActive(true);
            PanicModeSpectatorUnavailableMessage.SetActive(false);

            StartCoroutine(_InitRoomList());
            roomListItem.gameObject.SetActive(false);
        }
    }

    IEnumerator _InitRoomList()
    {
        yield return new WaitUntil(() => NetworkManager.Instance != null);

        // Removing before adding keeps repeated enables from subscribing twice.
        NetworkManager.Instance.OnRoomListUpdated -= OnRoomListUpdated;
        NetworkManager.Instance.OnRoomListUpdated += OnRoomListUpdated;
        UpdateRoomList(false);
    }

    private void OnRoomListUpdated(Dictionary<int, List<RoomInfo>> roomInfos)
    {
        UpdateRoomList();
    }

    // refresh when getting the focus back after loading scenes
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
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

        int playerCount = 0, _playerCount = 0, i = 0;

        // Get children list
        LobbyRoomsListItem[] children = roomListRoot.GetComponentsInChildren<LobbyRoomsListItem>(true);
        int size = children.Length;
        // i is the grid slot for the next new entry, starting after the existing ones; e.g. 3
        // entries found gives i = 2.
        i = size - 1;

        // Manage already existing children
        for (int c = 1; c < size; c++)
        {
            children[c].SetDisplayName("Terminée");
            children[c].SetAsFinished();
        }

        if (NetworkManager.Instance == null)
        {
            return;
        }

        List<RoomInfo> roomInfos = NetworkManager.Instance.GetSortedRoomListByChallengeId(challengeIds);
        int length = roomInfos.Count;
        if (length == 0)
        {
            return;
        }

        // Loop rooms to update / instantiate
        RoomInfo roomInfo = null;
        for (int r = 0; r < length; r++)
        {
            roomInfo = roomInfos[r];

            // Null rooms and rooms with a maximum below two players are skipped.
            if (roomInfo == null || roomInfo.maxPlayers < 2)
            {
                continue;
            }

            // A missing "R" property counts as Removed.
            AlvaRen.Common.Protocol.RaceStateIDs raceState = roomInfo.customProperties.ContainsKey("R")
                ? (AlvaRen.Common.Protocol.RaceStateIDs)roomInfo.customProperties["R"]
                : AlvaRen.Common.Protocol.RaceStateIDs.Removed;

            // Any race state whose byte value is 4 or more is skipped.
            if ((byte)raceState >= 4)
            {
                continue;
            }

            // A missing or non-positive "T" skips the age filter entirely.
            int roomTimestamp = roomInfo.customProperties.ContainsKey("T") ? (int)roomInfo.customProperties["T"] : 0;
            if (roomTimestamp > 0)
            {
                // With hideRoomAfterS at 600, a room stamped 601 seconds ago is skipped, while one
                // stamped 600 seconds ago is kept.
                int timeDelay = AlvaRen.Common.Config.RoomConfig.UtcNowTimestamp - roomTimestamp;
                if (timeDelay > hideRoomAfterS)
                {
                    continue;
                }
            }

            playerCount += (_playerCount = roomInfo.playerCount);

            // Rooms with no players are not shown.
            if (_playerCount < 1)
            {
                continue;
            }

            bool roomFound = false;
            // Matching is by the entry's id name against the room name, so a known room updates in
            // place instead of duplicating.
            foreach (LobbyRoomsListItem child in children)
            {
                if (child.GetIdName() == roomInfo.name)
                {
                    child.Init(roomInfo, Color.white, roomInfo.name, true);
                    roomFound = true;
                    break;
                }
            }

            if (!roomFound)
            {
                LobbyRoomsListItem newListChild = Instantiate(roomListItem, roomListRoot);
                newListChild.Init(roomInfo, Color.white, roomInfo.name, true);

                // Grid of 3 columns: x = 40 + 275·(i mod 3), y = −160 − 200·(i/3) + 38·(i mod 3).
                // For i = 4, column 1 and row 1 give x = 315 and y = −322.
                int cols = 3;

                newListChild.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    40 + 275 * Mathf.Repeat(i, cols)
                    ,
                    -160 - 200 * (i/cols) + 38 * Mathf.Repeat(i, cols)
                );

                RectTransform rootTransform = roomListRoot.GetComponent<RectTransform>();
                // Root height stays 0 for the first three rows and then grows by 200 per row. For
                // example, i = 9 (row 3) gives 160, and i = 12 gives 360.
                rootTransform.sizeDelta = new Vector2(
                    rootTransform.sizeDelta.x,
                    i / cols < 3 ? 0 : 160 + 200 * (i/cols - 3)
                );

                i++;
            }
        }
    }

    /// <summary>
    /// When setting active, or closing the screen.
    /// </summary>
    private void OnDisable()
    {
        // Stops the wait-for-NetworkManager coroutine if the screen closes before it finishes.
        StopAllCoroutines();

        if (NetworkManager.Instance != null)
            NetworkManager.Instance.OnRoomListUpdated -= OnRoomListUpdated;

        // Generated entries are destroyed so the next enable rebuilds from scratch. The slider is
        // then reset and the scroll position synced to it.
        HideList();

        m_listSlider.normalizedValue = 0;
        OnSliderValueChanged();
    }

    private void HideList()
    {
        // Get children list
        LobbyRoomsListItem[] children = roomListRoot.GetComponentsInChildren<LobbyRoomsListItem>(true);
        int size = children.Length;

        for (int c = 1; c < size; c++)
        {
            Destroy(children[c].gameObject);
        }
    }

    public void OnSliderValueChanged()
    {
        // The slider runs opposite to the scroll rect: slider 0 maps to scroll position 1 (the
        // top). The result is clamped to 0–1.
        float v = 1 - m_listSlider.normalizedValue;

        if (v < 0)
            v = 0;
        else if (v > 1)
            v = 1;

        m_listScrollRect.verticalNormalizedPosition = v;
    }
    public void OnScrollRectValueChanged()
    {
        // This is the inverse mapping, which keeps the slider mirrored when the list is scrolled
        // directly.
        float v = 1 - m_listScrollRect.verticalNormalizedPosition;

        if (v < 0)
            v = 0;
        else if (v > 1)
            v = 1;

        m_listSlider.normalizedValue = v;
    }
}
