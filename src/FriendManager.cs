/*
 * Drives a paged social panel that shows either friends with pending invitations or a list of
 * friendable users, and offers a debounced user search with a result dropdown. Each load clears
 * the FriendLine rows, shows a loading indicator and asks the GameSparksManager singleton for
 * data. The response callback builds one row per user, and UpdateListDisplay then sorts the rows,
 * parents each one under its group label, and refreshes the connected count and pagination. The
 * static Action fields work as a shared event channel: this component subscribes in Start and
 * unsubscribes in OnDestroy. Each friendship request stores its target row in
 * _selectedFriendForFrienship, and OnFriendship reads that row when the response arrives.
 */
using UnityEngine;
using TMPro;
using GameSparks.Core;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Cinemachine;
using Services;
using Services.GameSparks;
using UnityEngine.UI.Extensions;

public class FriendManager : MonoBehaviour {
    [SerializeField]
    private SocialManager socialManager;

    [SerializeField]
    private Transform friendContainer;

    [SerializeField]
    private TMP_InputField addFriendInputField;

    [SerializeField]
    private GameObject addFriendListResultRootGameObject;

    [SerializeField]
    private GameObject addFriendListResultContent;

    [SerializeField]
    private GameObject addFriendListResultItem;

    [SerializeField]
    private SpriteSwapButton addFriendButton;

    [SerializeField]
    private GameObject paginationObject;

    [SerializeField]
    private TextMeshProUGUI pageNumberDisplay;

    [SerializeField]
    private SpriteSwapButton pageNextButton;

    [SerializeField]
    private SpriteSwapButton pagePreviousButton;

    [SerializeField]
    private FriendGroupLabel invitationLabel;

    [SerializeField]
    private FriendGroupLabel friendsLabel;

    [SerializeField]
    private TextMeshProUGUI friendsCountLabel;

    [SerializeField]
    private FriendGroupLabel lastSeenLabel;

    [SerializeField]
    private Bubble bubble;

    [SerializeField]
    private SpriteSwapToggle lastSeenToggle;

    [SerializeField]
    private SpriteSwapToggle deleteFriendToggle;

    /// <summary>
    /// Rows currently on screen. The list is created in OnEnable, which runs before Start, so push
    /// handlers and ClearList can rely on it being non-null.
    /// </summary>
    private List<FriendLine> friendLines;
    /// <summary>
    /// Row the bubble was last opened for; ClickOnBubble compares against it to decide between
    /// hiding and moving the bubble.
    /// </summary>
    private FriendLine selectedFriend;
    /// <summary>
    /// These are static so other components can raise or listen without a reference;
    /// OnInvitationCountUpdate is raised here after an accept or reject.
    /// </summary>
    public static Action<int> OnConnectedFriendsCountUpdate;
    public static Action<int> OnInvitationCountUpdate;
    public static Action<string, string, string, string> OnFriendshipPush;
    public static Action<string, bool>   OnFriendConnectionPush;
    public static Action<string, string, string> OnFriendMessagePush;

    // Pagination
    private const int pageSize = 50;
    /// <summary>
    /// Copied from each friends-list response; pageNum is 1-based and reset to 1 in OnEnable.
    /// </summary>
    private bool hasNextPage, hasPreviousPage;
    private int pageNum, pagesCount;

    // STATES
    private bool lastSeenListDisplayed;
    private bool deleteFriendMode;
    /// <summary>
    /// Shared by all instances. OnFriendship adjusts them locally after accept, reject or stop
    /// instead of reloading them.
    /// </summary>
    public  static int connectedFriendsCount = -1;
    public  static int invitationCount = -1;

    /// <summary>
    /// Target of the last friendship request or bubble click. OnFriendship reads it when the
    /// response arrives, so a later request started before that response replaces the target.
    /// </summary>
    private FriendLine _selectedFriendForFrienship;

    // SEND REQUEST AFTER THE X MS
    private bool sendRequestOnChangeInputfieldResearched = true;
    /// <summary>
    /// Id of the chosen search result. It is cleared on every input change and set when a result is
    /// picked or when a single exact match comes back; SearchFriend hands it to the player card.
    /// </summary>
    private string IdUserResearchedSelected = string.Empty;

    /// <summary>
    /// Action strings sent with friendship requests and compared with response.action and with the
    /// push type in _OnFriendshipPush.
    /// </summary>
    public const string friendship_invite = "invite";
    public const string friendship_reject = "reject";
    public const string friendship_accept = "accept";
    public const string friendship_stop = "stop";

    /// <summary>
    /// The events are static, so the handlers added here must be removed in OnDestroy. Hiding the
    /// search item keeps it only as a template for the clones made in OnSearchUserByName.
    /// </summary>
    private void Start() {
        OnFriendshipPush += _OnFriendshipPush;
        OnConnectedFriendsCountUpdate += _OnGetConnectedFriendsCount;
        OnFriendConnectionPush += _OnFriendConnectionPush;
        addFriendListResultItem.SetActive(false);
    }

    private void OnDestroy() {
        OnFriendshipPush -= _OnFriendshipPush;
        OnConnectedFriendsCountUpdate -= _OnGetConnectedFriendsCount;
        OnFriendConnectionPush -= _OnFriendConnectionPush;
    }

    /// <summary>
    /// Runs every time the panel opens: resets pagination and both toggles, reloads page 1 of the
    /// friend list and hides the search dropdown.
    /// </summary>
    private void OnEnable() {
        if(friendLines == null) {
            friendLines = new List<FriendLine>();
        }
        pageNum = 1;
        hasNextPage = true;
        hasPreviousPage = false;
        pagesCount = 1;
        lastSeenListDisplayed = false;
        deleteFriendMode = false;
        lastSeenToggle.Set(false, false);
        deleteFriendToggle.Set(false, false);
        LoadFriendList();
        UpdateFriendsCountDisplay();
        addFriendListResultRootGameObject.SetActive(false);
        // SET UPDATE EVERY MINUTE TO UPDATE OTHERS LAST CONNECTION
        CancelInvoke("UpdateListDisplay");
        // CancelInvoke first so that reopening the panel does not stack a second repeating call;
        // every 60 s the rows are re-sorted and redrawn.
        InvokeRepeating("UpdateListDisplay", 60, 60);
    }

    /// <summary>
    /// The count argument is ignored; the label reads the static connectedFriendsCount, so whoever
    /// raises the event must update that field first.
    /// </summary>
    private void _OnGetConnectedFriendsCount(int count) {
        UpdateFriendsCountDisplay();
    }

    private  void UpdateFriendsCountDisplay() {
        // The count is passed as the first argument of the translated "social_connectedCount"
        // text.
        friendsCountLabel.text = Singleton<TranslationManager>.Instance.Get("social_connectedCount", connectedFriendsCount.ToString(), string.Empty);
    }

    /// <summary>
    /// Pushes are ignored while the friendable-users list is shown, because reloading would replace
    /// it with the friend list. A reject push triggers no reload.
    /// </summary>
    private void _OnFriendshipPush(string _userId, string _title, string _text, string _type) {
        if(lastSeenListDisplayed) {
            return;
        }
        if(_type == friendship_invite || _type == friendship_accept || _type == friendship_stop) {
            LoadFriendList();
        }
    }

    /// <summary>
    /// Updates only the first row with this userId; the redraw then re-sorts, so a friend who just
    /// connected moves above disconnected ones. OnFriendship also raises this event after stop and
    /// accept to get the same redraw.
    /// </summary>
    private void _OnFriendConnectionPush(string _userId, bool _connected) {
        for (int i = 0; i < friendLines.Count; i++) {
            if (friendLines[i].friend.userId == _userId) {
                friendLines[i].friend.isConnected = _connected;
                break;
            }
        }
        UpdateListDisplay();
    }

    /// <summary>
    /// Debounces the search. Only trimmed text of at least 2 characters schedules
    /// TemporiseResearch; each keystroke cancels the pending call and schedules it again, so the
    /// request goes out only after typing pauses. The delay defaults to 0.5 s or comes from the
    /// server setting in ms, e.g. 300 gives 0.3 s. Every change disables the add button and clears
    /// the selected id.
    /// </summary>
    public void OnInputFieldValueChanged() {
        // SelectUserInList clears this flag while it writes the input text, so that change returns
        // here without starting a search or clearing the selection.
        if (!sendRequestOnChangeInputfieldResearched) return;
        bool btnIsEnabled = false;
        if (!string.IsNullOrEmpty(addFriendInputField.text)) {
            if(addFriendInputField.text.Trim().Length >= 2) { 
                float delay = 0.5f;
                GameManager gameManager = Singleton<GameManager>.Instance;
                ResponseServerSettings settingsResponse = gameManager != null ? gameManager.ServerSettingsResponse : null;
                SerializableServerSettings settings = settingsResponse != null ? settingsResponse.serverSettings : null;
                if(settings != null) {
                    delay = settings.usersSearchDelay / 1000f;
                }
                CancelInvoke("TemporiseResearch");
                Invoke("TemporiseResearch", delay);
            }

            else { 
                addFriendListResultRootGameObject.SetActive(false);
            }
        } else { 
            addFriendListResultRootGameObject.SetActive(false);
        }
        IdUserResearchedSelected = string.Empty;
        addFriendButton.IsEnabled = btnIsEnabled;
    }

    /// <summary>
    /// Sends the untrimmed text; OnSearchUserByName is passed as both callbacks, so it also handles
    /// failures, where it shows the no-result item.
    /// </summary>
    private void TemporiseResearch() {
        if(!string.IsNullOrEmpty(addFriendInputField.text)) { 
            Singleton<GameSparksManager>.Instance.SearchUserByName(OnSearchUserByName, addFriendInputField.text, pageSize, OnSearchUserByName);
        }
    }

    /// <summary>
    /// Return while the field is focused opens the player card; a mouse release outside both the
    /// dropdown and the input field closes the dropdown.
    /// </summary>
    private void Update() {
        if(addFriendInputField.isFocused && Input.GetKeyUp(KeyCode.Return)) {
            SearchFriend();
        }

        if(Input.GetMouseButtonUp(0)) {
            if(addFriendListResultRootGameObject.activeSelf) { 
                if(!RectTransformUtility.RectangleContainsScreenPoint(addFriendListResultRootGameObject.GetComponent<RectTransform>(), Input.mousePosition)) { 
                    if(!RectTransformUtility.RectangleContainsScreenPoint(addFriendInputField.GetComponent<RectTransform>(), Input.mousePosition)) { 
                        addFriendListResultRootGameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Relies on the page buttons being disabled at the ends; the response then overwrites pageNum
    /// with the page number the server returns.
    /// </summary>
    public void OnNextPageClick() {
        pageNum += 1;
        LoadFriendList();
    }

    public void OnPreviousPageClick() {
        pageNum -= 1;
        LoadFriendList();
    }

    /// <summary>
    /// Rows are cleared before the request so stale rows never mix with the new page; the delete
    /// toggle stays hidden until the response shows there are friends.
    /// </summary>
    private void LoadFriendList() {
        ClearList();
        socialManager.ShowLoading();
        deleteFriendToggle.gameObject.SetActive(false);
        Singleton<GameSparksManager>.Instance.GetFriendsList(_OnGetFriendsList, pageNum, pageSize, _OnGetFriendsList);
    }    

    /// <summary>
    /// Delete mode is also reset here, because the delete toggle stays hidden while this list is
    /// shown.
    /// </summary>
    private void LoadLastSeenList() {
        ClearList();
        socialManager.ShowLoading();
        deleteFriendToggle.gameObject.SetActive(false);
        deleteFriendToggle.Set(false, false);
        deleteFriendMode = false;
        Singleton<GameSparksManager>.Instance.GetFriendableUsers( _OnGetFriendableUsers, _OnGetFriendableUsers);
    }

    public void OnClickDeleteFriendToggle(bool _value) {
        deleteFriendMode = _value;
        UpdateListDisplay();
    }

    /// <summary>
    /// The pagination bar is hidden while the friendable-users list is shown, because
    /// UpdatePaginationDisplay checks lastSeenListDisplayed.
    /// </summary>
    public void OnClickLastMetToggle(bool _value) {
        lastSeenListDisplayed = _value;
        if (_value) {
            LoadLastSeenList();
        } else {
            LoadFriendList();
        }
    }

    /// <summary>
    /// Every handler here follows the same pattern: hide loading, build the rows if the response is
    /// valid, otherwise show the server's RC error message or an empty error message.
    /// </summary>
    private void _OnGetFriendableUsers(ResponseGetFriendableUsers response) {
        socialManager.HideLoading();
        if (response != null && response.IsValid) {
            int i;
            lastSeenLabel.Init(false);
            if (response.friendableUsers.Count > 0) {
                for (i = 0; i < response.friendableUsers.Count; i++) {
                    AddUserInList(response.friendableUsers[i]);
                }
            }
            UpdateListDisplay();
        }
        else if (response != null && response.HasRCError) {
            socialManager.ShowErrorMessage(response.RCError.Message);
        } else {
            socialManager.ShowErrorMessage(string.Empty);
        }
    }

    /// <summary>
    /// Invitations are added before friends. The friends label's Init receives whether the
    /// invitation label is active at this moment.
    /// </summary>
    private void _OnGetFriendsList(ResponseGetFriendsList response) {
        socialManager.HideLoading();
        if (response != null && response.IsValid) {
            int i;
            if(response.friendInvites.Count > 0) {
                invitationLabel.Init(false);
                for (i = 0; i < response.friendInvites.Count; i++) {
                    AddUserInList(response.friendInvites[i]);
                }
            }

            friendsLabel.Init(!invitationLabel.gameObject.activeSelf);
            if (response.friends.Count > 0) {
                for (i = 0; i < response.friends.Count; i++) {
                    AddUserInList(response.friends[i]);
                }
            }
            // The delete toggle is shown only when this page holds at least one friend.
            deleteFriendToggle.gameObject.SetActive(response.friends.Count > 0);
            hasPreviousPage = response.hasPreviousPage;
            hasNextPage = response.hasNextPage;
            // pageNum follows the server's value rather than the requested one.
            pageNum = response.pageNumber;
            pagesCount = response.pagesCount;
            UpdateListDisplay();
        }  else if (response != null && response.HasRCError) {
            socialManager.ShowErrorMessage(response.RCError.Message);
        } else {
            socialManager.ShowErrorMessage(string.Empty);
        }        
    }

    /// <summary>
    /// Hidden in last-seen mode or when there is a single page; for example pageNum 2 and
    /// pagesCount 3 show "2 / 3".
    /// </summary>
    private void UpdatePaginationDisplay() {
        if(lastSeenListDisplayed || pagesCount < 2) {
            paginationObject.SetActive(false);
        } else {
            paginationObject.SetActive(true);
            pageNextButton.IsEnabled = hasNextPage;
            pagePreviousButton.IsEnabled = hasPreviousPage;
            pageNumberDisplay.text = pageNum + " / " + pagesCount;
        }
    }

    /// <summary>
    /// Does nothing while GameSparks is not authenticated, which includes the minute timer and
    /// pushes; the count label and pagination are then not refreshed either.
    /// </summary>
    private void UpdateListDisplay() {
        if (!GS.Authenticated) {
            return;
        }
        if (friendLines != null) {
            // Sort order is invitations first, then connected users, then pseudo compared without
            // case. Higher sorting ints come first: with f1 at 1 and f2 at 0, f2 minus f1 is -1,
            // so f1 goes first.
            friendLines.Sort((FriendLine f1, FriendLine f2) => {
                if(f2.friend.isInvitationSortingInt - f1.friend.isInvitationSortingInt != 0) { 
                    return f2.friend.isInvitationSortingInt - f1.friend.isInvitationSortingInt;
                }
                if(f2.friend.IsConnectedSortingInt - f1.friend.IsConnectedSortingInt != 0) {
                    return f2.friend.IsConnectedSortingInt - f1.friend.IsConnectedSortingInt;
                }
                return string.Compare(f1.friend.pseudo, f2.friend.pseudo, true);
            });
            bool hasFriends = false;
            bool hasInvitation = false;
            bool hasLastSeen = false;
            for (int i = 0; i < friendLines.Count; i++) {
                if(friendLines[i].friend.isInvitation) {
                    friendLines[i].transform.SetParent(invitationLabel.transform);
                    hasInvitation = true;
                } else if(friendLines[i].friend.isFriend) {
                    friendLines[i].transform.SetParent(friendsLabel.transform);
                    hasFriends = true;
                } else {
                    friendLines[i].transform.SetParent(lastSeenLabel.transform);
                    hasLastSeen = true;
                }
                // i counts across the whole sorted list, not per group. Because the rows are
                // grouped by the sort, the order inside each label still follows it, placed after
                // the label's first two children.
                friendLines[i].transform.SetSiblingIndex(i+2);
                friendLines[i].UpdateDisplay(deleteFriendMode);
            }
            // HIDE LABELS WITH NO CONTENT
            friendsLabel.gameObject.SetActive(hasFriends);
            invitationLabel.gameObject.SetActive(hasInvitation);
            lastSeenLabel.gameObject.SetActive(hasLastSeen);
        }
        
        UpdateFriendsCountDisplay();
        UpdatePaginationDisplay();
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, but the list is emptied right away so new rows
    /// added in the same frame are tracked alone. The labels stay hidden until UpdateListDisplay
    /// shows the non-empty ones.
    /// </summary>
    private void ClearList() {
        for (int i = 0; i < friendLines.Count; i++) {
            Destroy(friendLines[i].gameObject);
        }
        friendLines.Clear();
        invitationLabel.gameObject.SetActive(false);
        friendsLabel.gameObject.SetActive(false);
        lastSeenLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads the row prefab from Resources on every call and places it under friendContainer;
    /// UpdateListDisplay later moves it under its group label. Init gives the row this manager so
    /// its buttons can call the public actions below.
    /// </summary>
    private void AddUserInList(Friend friend) {
        GameObject friendLinePrefab = Instantiate(Resources.Load("Prefabs/Social/FriendLine"), friendContainer) as GameObject;
        FriendLine fl = friendLinePrefab.GetComponent<FriendLine>();
        friendLines.Add(fl);
        fl.Init(this, friend);
    }

    /// <summary>
    /// Does not redraw; callers either redraw themselves or raise OnFriendConnectionPush, which
    /// redraws.
    /// </summary>
    private void DeleteUserFromList(FriendLine friendLine) {
        friendLines.Remove(friendLine);
        Destroy(friendLine.gameObject);
    }

    /// <summary>
    /// Opens the card for IdUserResearchedSelected, which is empty unless a result was picked or
    /// auto-selected.
    /// </summary>
    public void SearchFriend() {
        if(!string.IsNullOrEmpty(addFriendInputField.text)) {
            if(Singleton<PlayerInfoCardManager>.Instance) {
                Singleton<PlayerInfoCardManager>.Instance.Show(IdUserResearchedSelected);
            }
            addFriendInputField.text = string.Empty;
        }
    }

    /// <summary>
    /// Rebuilds the dropdown from scratch. count starts at 1 and the loop breaks once it reaches
    /// 15, so at most 15 results are shown. A null response or an empty result list shows a single
    /// italic, centred no-result item instead.
    /// </summary>
    private void OnSearchUserByName(ResponseSearchUserByName response) { 
        ClearSearchList();

        addFriendListResultRootGameObject.SetActive(true);
        if (response != null && response.ListUserResearched.Count > 0) {
            int count = 1;
            foreach (UserResearched currentUser in response.ListUserResearched) {            
                GameObject item = Instantiate(addFriendListResultItem, addFriendListResultContent.transform);              
                item.GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
				// Function called when this toggle changes value
				item.GetComponent<Toggle>().onValueChanged.AddListener(delegate {
                    // When a item is selected, by hover or click, set that user in "Add Friend Input Field"
                    SelectUserInList(currentUser.idUser, currentUser.displayName);
		        });
                item.SetActive(true);
                item.GetComponentInChildren<TextMeshProUGUI>().text = currentUser.displayName;

                Image[] _images = item.GetComponentsInChildren<Image>();
                foreach (Image _img in _images) { 
                    // If a object contains a "VIP badge" => check if player is VIP
                    if(_img.GetComponent<LayoutElement>()) { 
                        _img.gameObject.SetActive(currentUser.isCertified);
                    }
                }
                // Only a single result whose display name equals the typed text exactly,
                // case-sensitive, is auto-selected; the dropdown then closes and the add button is
                // enabled.
                if(currentUser.displayName == addFriendInputField.text && response.ListUserResearched.Count == 1){
                    addFriendButton.IsEnabled = true;
                    IdUserResearchedSelected = currentUser.idUser;
                    addFriendListResultRootGameObject.SetActive(false);
                }
                if (count < 15) { 
                    count++;
                } else {
                    break;
                }
            }
        } else {
            // If the response isn't found or the response seems null...
            GameObject item = Instantiate(addFriendListResultItem, addFriendListResultContent.transform);
            item.SetActive(true);
            item.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<TranslationManager>.Instance.Get("social_research_no_result", string.Empty, string.Empty);

            // Remove VIP badge
            Image[] _images = item.GetComponentsInChildren<Image>();
            foreach (Image _img in _images) { 
                if(_img.GetComponent<LayoutElement>()) { 
                    _img.gameObject.SetActive(false);
                }
            }
            // Set Italic FontStyle
            item.GetComponentInChildren<TextMeshProUGUI>().fontStyle = FontStyles.Italic;
            item.GetComponentInChildren<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
        }
    }

    /// USED TO SET THE NAME OF A SELECTED USER (BY HOVER OR CLICK)
    private void SelectUserInList(string idUser, string displayName) {
        // The flag is cleared around the text write, so the value-changed handler does not reset
        // IdUserResearchedSelected or disable the add button set just below.
        sendRequestOnChangeInputfieldResearched = false;
        addFriendInputField.text = displayName;
        addFriendButton.IsEnabled = true;
        IdUserResearchedSelected = idUser;
        addFriendListResultRootGameObject.SetActive(false);
        sendRequestOnChangeInputfieldResearched = true;
    }

    private void ClearSearchList() {
        // Destroy is deferred, so old items disappear at the end of the frame while the new ones
        // are created in the same call.
        Transform[] children = addFriendListResultContent.GetComponentsInChildrenOnly<Transform>(false);

        if (children != null && children.Length > 0) {
            for (int i = 0; i < children.Length; i++) {
                Destroy(children[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Stop and accept redraw the list only through OnFriendConnectionPush, which this instance
    /// handles by calling UpdateListDisplay; reject redraws directly, and invite only shows a
    /// confirmation popup.
    /// </summary>
    private void OnFriendship(ResponseFriendship response) {
        socialManager.HideLoading();
        if (response != null && response.IsValid) {
            if(response.action == friendship_invite) { 
                Singleton<GenericPopupDialog>.Instance.Show(Singleton<TranslationManager>.Instance.Get("social_Invites", string.Empty, string.Empty), Singleton<TranslationManager>.Instance.Get("social_invitation_sent", string.Empty, string.Empty), null, true);
            } else if (response.action == friendship_stop) {
                DeleteUserFromList(_selectedFriendForFrienship);
                deleteFriendToggle.Set(false, false);
                deleteFriendMode = false;
                // Only a connected friend lowers the count, e.g. 5 becomes 4; a disconnected one
                // leaves it unchanged.
                connectedFriendsCount -= _selectedFriendForFrienship.friend.isConnected ? 1 : 0;
                if(OnFriendConnectionPush != null) { 
                    OnFriendConnectionPush(_selectedFriendForFrienship.friend.userId, _selectedFriendForFrienship.friend.isConnected);
                }
            } else if (response.action == friendship_accept) {
                // The Friend object is taken from the row before the row is destroyed and is
                // reused for the new row, now flagged as friend. Because Destroy is deferred, the
                // old row can still be read below.
                Friend f = _selectedFriendForFrienship.friend;
                f.isFriend = true;
                f.isInvitation = false;
                DeleteUserFromList(_selectedFriendForFrienship);
                AddUserInList(f);
                connectedFriendsCount += _selectedFriendForFrienship.friend.isConnected ? 1 : 0;
                if (OnFriendConnectionPush != null) {
                    OnFriendConnectionPush(_selectedFriendForFrienship.friend.userId, _selectedFriendForFrienship.friend.isConnected);
                }
                // One fewer pending invitation after accept or reject; listeners receive the new
                // value.
                invitationCount--;
                if(OnInvitationCountUpdate != null) {
                    OnInvitationCountUpdate(invitationCount);
                }

            } else if(response.action == friendship_reject) { 
                DeleteUserFromList(_selectedFriendForFrienship);
                UpdateListDisplay();
                invitationCount--;
                if (OnInvitationCountUpdate != null) {
                    OnInvitationCountUpdate(invitationCount);
                }
            }
        } else if(response != null && response.HasRCError) {
            socialManager.ShowErrorMessage(response.RCError.Message);
        } else {
            socialManager.ShowErrorMessage(string.Empty);
        }
    }

    /// <summary>
    /// The target row is stored before the request because OnFriendship, which handles both success
    /// and error, uses it.
    /// </summary>
    public void AcceptFriendRequest(FriendLine friendLine) {
        _selectedFriendForFrienship = friendLine;
        socialManager.ShowLoading();
        Singleton<GameSparksManager>.Instance.Friendship(OnFriendship, friendLine.friend.userId, friendship_accept, OnFriendship);
    }

    public void DenyFriendRequest(FriendLine friendLine) {
        _selectedFriendForFrienship = friendLine;
        socialManager.ShowLoading();
        Singleton<GameSparksManager>.Instance.Friendship(OnFriendship, friendLine.friend.userId, friendship_reject, OnFriendship);
    }

    /// <summary>
    /// With a custom callback OnFriendship is not called, so hiding the loading indicator and any
    /// list update are left to that callback.
    /// </summary>
    public void SendFriendRequest(FriendLine friendLine, Action<ResponseFriendship> friendshipCallback = null) {
        _selectedFriendForFrienship = friendLine;
        socialManager.ShowLoading();
        if (friendshipCallback == null) {
            Singleton<GameSparksManager>.Instance.Friendship(OnFriendship, friendLine.friend.userId, friendship_invite, OnFriendship);
        } else {
            Singleton<GameSparksManager>.Instance.Friendship(friendshipCallback, friendLine.friend.userId, friendship_invite, friendshipCallback);
        }
    }

    /// <summary>
    /// The request is sent only if the popup is confirmed, and the lambda reads
    /// _selectedFriendForFrienship at that moment, not the friendLine argument.
    /// </summary>
    public void DeleteFriend(FriendLine friendLine) {
        _selectedFriendForFrienship = friendLine;
        Singleton<GenericPopupDialog>.Instance.Show(Singleton<TranslationManager>.Instance.Get("warning", string.Empty, string.Empty),
                                                    Singleton<TranslationManager>.Instance.Get("social_confirmDelete", string.Empty, string.Empty),
                                                    () => {
                                                        socialManager.ShowLoading();
                                                        Singleton<GameSparksManager>.Instance.Friendship(OnFriendship, _selectedFriendForFrienship.friend.userId, friendship_stop, OnFriendship);
                                                    }, false);
    }

    /// <summary>
    /// Passes the friend's pseudo and userId to the duel popup.
    /// </summary>
    public void SendDuelRequest(FriendLine friendLine) {
        Singleton<DuelPopupManager>.Instance.ShowProposing(friendLine.friend.pseudo, friendLine.friend.userId);
    }

    /// <summary>
    /// Clicking the same row while the bubble is showing hides it. Otherwise the bubble keeps its x
    /// and z, moves to the row's world y, and that row becomes the target for the next friendship
    /// action.
    /// </summary>
    public void ClickOnBubble(FriendLine friendLine) {
        if(bubble.IsShowing && selectedFriend != null && selectedFriend == friendLine) {
            bubble.Hide();
        } else {
            _selectedFriendForFrienship = friendLine;
            selectedFriend = friendLine;
            float yPos = friendLine.GetComponent<RectTransform>().position.y;
            Vector3 bubblePos = bubble.GetComponent<RectTransform>().position;
            bubblePos.y = yPos;
            bubble.SetupNextPosition(bubblePos);
            bubble.Show();
        }
    }
}
