/*
 * Drives a private chat screen with a paged list of conversations on one side and a paged message
 * feed for the selected conversation on the other. Open shows the screen and runs _Setup, which
 * fetches the conversation list from GameSparksManager and then selects either the requested user
 * or the first entry. Selecting fetches that conversation, and _FillConversation renders one page
 * of its messages. Friend rows and chat rows are pooled: the first child found at Awake is the
 * template, extra rows are cloned on demand and kept, and unused rows are only deactivated. Server
 * pushes update cached state in place, and sent or pushed messages are appended to the cached
 * conversation instead of being fetched again.
 */
using GameSparks.Core;
using Services.GameSparks;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenPrivateChat : Singleton<ScreenPrivateChat>
{
    /// <summary>
    /// Page size requested from GetConversations for the conversation list; the message feed uses
    /// its own page size of 500 in _FillConversation.
    /// </summary>
    private const int _EntryCount = 50;

#pragma warning disable 0649
    [Header("Common")]
    [SerializeField]
    private GameObject m_overallContainer;
    [SerializeField]
    private GameObject m_loadingBlocker;

    [Header("Conversations list")]
    [SerializeField]
    private GameObject m_conversationsListContainer;
    [SerializeField]
    private List<FriendLine> m_friendLines;
    [SerializeField]
    private TextMeshProUGUI m_pageLabelNumberConversationsList;
    [SerializeField]
    private SpriteSwapButton m_pageBtnNextConversationsList;
    [SerializeField]
    private SpriteSwapButton m_pageBtnPrevConverstationsList;
    [SerializeField]
    private ScrollBehavior m_conversationsListScrollBehavior;
    [Header("Conversation feed")]
    [SerializeField]
    private GameObject m_conversationContainer;
    [SerializeField]
    private List<LobbyChatLine> m_chatLines;
    [SerializeField]
    private CanvasGroup m_conversationHeaderCanvasGroup;
    [SerializeField]
    private CanvasGroup m_pagesCanvasGroup;
    [SerializeField]
    private TextMeshProUGUI m_conversationHeaderLabelNickname;
    [SerializeField]
    private GameObject m_conversationHeaderCertified;
    [SerializeField]
    private TextMeshProUGUI m_pageLabelNumberConversation;
    [SerializeField]
    private GameObject m_buttonRemoveFriend;
    [SerializeField]
    private SpriteSwapButton m_pageBtnNextConversation;
    [SerializeField]
    private SpriteSwapButton m_pageBtnPrevConverstation;
    [SerializeField]
    private ScrollBehavior m_conversationScrollBehavior;
    [SerializeField]
    private GameObject m_conversationPagesContainer;
    [Header("Message")]
    [SerializeField]
    private TMP_InputField m_inputMessage;
    [SerializeField]
    private SpriteSwapButton m_btnMessageValidation;
    [Header("Error Log")]
    [SerializeField]
    private TextMeshProUGUI m_errorLabel;
    [SerializeField]
    private GameObject m_errorBanner;
    [SerializeField]
    private FadeOutToDeactivate m_errorBannerFadeOut;
    [SerializeField]
    private FadeInOnEnable m_errorBannerFadeIn;
#pragma warning restore 0649

    /// <summary>
    /// One-based page indices for the two pagers; _UpdatePagination enables Previous only above 1,
    /// and every reset puts both back to 1.
    /// </summary>
    private int m_currentPageConversationsList = 1;
    private int m_currentPageConversation = 1;

    /// <summary>
    /// Cached server responses. The conversation is changed locally when messages are sent or
    /// pushed, so the feed can redraw without a new request; null means nothing is loaded, and the
    /// pagination methods then do nothing.
    /// </summary>
    private ResponseGetConversation m_currentConversation;
    private ResponseGetConversations m_currentConversationList;

    /// <summary>
    /// Set each time a conversation is rendered and read by RemoveFriend; none of the reset methods
    /// clear it.
    /// </summary>
    private string m_currentSelectedUserId;

    /// <summary>
    /// Backing flag of _IsChatActive. Update and _SendMessage read this field directly, but writes
    /// should go through the property, because only the setter updates the UI.
    /// </summary>
    private bool m_isChatActive;

    // --- GETTER SETTER

    public bool IsOpen
    {
        get
        {
            return m_overallContainer.activeInHierarchy;
        }
    }

    /// <summary>
    /// Switches the conversation panel between disabled and usable. False clears and hides the
    /// header, locks the input and send button, dims header and pager to 25% alpha and stops pager
    /// clicks; true restores them. The setter repeats this work on every assignment, which is why
    /// _FillConversation compares with the field before assigning.
    /// </summary>
    private bool _IsChatActive
    {
        get
        {
            return m_isChatActive;
        }
        set
        {
            m_isChatActive = value;
            if (!value)
            {
                m_conversationHeaderLabelNickname.text = null;
                m_conversationHeaderLabelNickname.gameObject.SetActive(false);
                // The certified badge is null-checked here and in _FillConversation, unlike the
                // other references in this setter.
                if (m_conversationHeaderCertified)
                {
                    m_conversationHeaderCertified.SetActive(false);
                }

                m_buttonRemoveFriend.gameObject.SetActive(false);
                m_inputMessage.interactable = false;
                m_inputMessage.text = null;
                m_btnMessageValidation.IsEnabled = false;
                m_conversationHeaderCanvasGroup.alpha = 0.25f;
                m_pagesCanvasGroup.alpha = 0.25f;
                m_pagesCanvasGroup.interactable = false;
                m_pagesCanvasGroup.blocksRaycasts = false;
            }
            else
            {
                m_conversationHeaderLabelNickname.gameObject.SetActive(true);
                m_buttonRemoveFriend.gameObject.SetActive(false);
                m_inputMessage.interactable = true;
                m_btnMessageValidation.IsEnabled = true;
                m_conversationHeaderCanvasGroup.alpha = 1f;
                m_pagesCanvasGroup.alpha = 1f;
                m_pagesCanvasGroup.interactable = true;
                m_pagesCanvasGroup.blocksRaycasts = true;
            }
        }
    }

    /// <summary>
    /// Localized name shown for a conversation whose account is deleted, wrapped in a TextMeshPro
    /// italic tag; it falls back to the English text when no TranslationManager exists.
    /// </summary>
    private string _DeletedAccountNickname
    {
        get
        {
            string deletedUser = Singleton<TranslationManager>.Instance != null ?
                Singleton<TranslationManager>.Instance.Get("displayname_account_deleted", string.Empty, "Deleted user") :
                "Deleted user";
            return string.Format("<i>{0}</i>", deletedUser);
        }
    }

    // --- MONOBEHAVIOUR METHODS

    protected override void OnAwake()
    {
        base.OnAwake();

        // Rebuilds both pools from the scene children, including inactive ones, replacing whatever
        // the inspector lists held. Index 0 of each list is later cloned as the template, so each
        // container needs at least one such child.
        m_friendLines = new List<FriendLine>(m_conversationsListContainer.GetComponentsInChildren<FriendLine>(true));
        m_chatLines = new List<LobbyChatLine>(m_conversationContainer.GetComponentsInChildren<LobbyChatLine>(true));

        // Starts hidden; _ResetAll then puts every panel and pager into its empty state.
        m_overallContainer.SetActive(false);

        _ResetAll();
    }

    /// <summary>
    /// Each handler is removed before it is added, so running this setup a second time cannot
    /// register any handler twice.
    /// </summary>
    private void Start()
    {
        // -- Setup Events
        FriendManager.OnFriendConnectionPush -= _OnFriendConnectionPush;
        FriendManager.OnFriendConnectionPush += _OnFriendConnectionPush;

        FriendManager.OnFriendMessagePush -= _OnFriendMessagePush;
        FriendManager.OnFriendMessagePush += _OnFriendMessagePush;

        m_pageBtnNextConversation.Button.onClick.RemoveListener(this.NextConversationPage);
        m_pageBtnNextConversation.Button.onClick.AddListener(this.NextConversationPage);

        m_pageBtnPrevConverstation.Button.onClick.RemoveListener(this.PreviousConversationPage);
        m_pageBtnPrevConverstation.Button.onClick.AddListener(this.PreviousConversationPage);

        m_pageBtnNextConversationsList.Button.onClick.RemoveListener(this.NextConversationListPage);
        m_pageBtnNextConversationsList.Button.onClick.AddListener(this.NextConversationListPage);

        m_pageBtnPrevConverstationsList.Button.onClick.RemoveListener(this.PreviousConversationListPage);
        m_pageBtnPrevConverstationsList.Button.onClick.AddListener(this.PreviousConversationListPage);

        m_btnMessageValidation.Button.onClick.RemoveListener(this._SendMessage);
        m_btnMessageValidation.Button.onClick.AddListener(this._SendMessage);
    }

    /// <summary>
    /// Mirrors Start so that neither the FriendManager events nor the buttons keep calling into
    /// this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        // -- Clear events
        FriendManager.OnFriendConnectionPush -= _OnFriendConnectionPush;
        FriendManager.OnFriendMessagePush -= _OnFriendMessagePush;

        m_pageBtnNextConversation.Button.onClick.RemoveListener(this.NextConversationPage);
        m_pageBtnPrevConverstation.Button.onClick.RemoveListener(this.PreviousConversationPage);
        m_pageBtnNextConversationsList.Button.onClick.RemoveListener(this.NextConversationListPage);
        m_pageBtnPrevConverstationsList.Button.onClick.RemoveListener(this.PreviousConversationListPage);
        m_btnMessageValidation.Button.onClick.RemoveListener(this._SendMessage);
    }

    private void Update()
    {
        // Keyboard sending works only while the screen is visible and a conversation is loaded;
        // _SendMessage then trims and rechecks the text.
        if (!m_overallContainer.activeSelf)
        {
            return;
        }

        if (m_isChatActive)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if(!string.IsNullOrEmpty(m_inputMessage.text))
                    _SendMessage();
            }
        }

    }

    // --- PUBLIC METHODS

    public void Open(string userId = null)
    {
        // Reopening while open goes through Close first, so the old lists, pages and error banner
        // are cleared before the new setup.
        if (m_overallContainer.activeSelf)
        {
            Close();
        }

        m_overallContainer.SetActive(true);

        // Close does nothing when the screen was already hidden, so this is what stops leftover
        // coroutines on that path before setup starts.
        StopAllCoroutines();

        StartCoroutine(_Setup(userId));
    }

    public void Close()
    {
        // Calling Close on a hidden screen has no effect, and the chat button's notification is
        // not refreshed in that case.
        if (!m_overallContainer.activeSelf)
        {
            return;
        }

        m_overallContainer.SetActive(false);

        _ResetAll();

        // After closing, the chat button refreshes its notification marker; a missing button
        // instance is tolerated.
        if (Singleton<PrivateChatButton>.Instance != null)
        {
            Singleton<PrivateChatButton>.Instance.RefreshNotif();
        }
    }

    // --- Friend list pagination

    public void NextConversationListPage()
    {
        // Ignored when the button is disabled or no list is loaded. The page is incremented and
        // refetched; the page number in the server's reply may then override it in
        // _FillConversationList.
        if (!m_pageBtnNextConversationsList.IsEnabled || m_currentConversationList == null)
        {
            return;
        }
        m_currentPageConversationsList++;

        StartCoroutine(_FillConversationList(null));
    }

    public void PreviousConversationListPage()
    {
        if (!m_pageBtnPrevConverstationsList.IsEnabled || m_currentConversationList == null)
        {
            return;
        }
        // Previous is enabled only above page 1 by _UpdatePagination, so from page 3 this
        // refetches page 2.
        m_currentPageConversationsList = Mathf.Max(0, m_currentPageConversationsList - 1);
        StartCoroutine(_FillConversationList(null));
    }

    // --- Conversation pagination

    public void NextConversationPage()
    {
        // Paging the feed is local: GetPage slices the cached messages and no request is sent; the
        // scroll view then returns to its default position.
        if (!m_pageBtnNextConversation.IsEnabled || m_currentConversation == null)
        {
            return;
        }
        m_currentPageConversation++;

        _FillConversation();
        m_conversationScrollBehavior.ResetToDefaultNormalizedPosition();
    }

    public void PreviousConversationPage()
    {
        if (!m_pageBtnPrevConverstation.IsEnabled || m_currentConversation == null)
        {
            return;
        }
        // For example, from page 2 this renders page 1 of the cached messages, and the Previous
        // button is then disabled.
        m_currentPageConversation = Mathf.Max(0, m_currentPageConversation - 1);

        _FillConversation();
        m_conversationScrollBehavior.ResetToDefaultNormalizedPosition();
    }

    // --- Error handling

    public void ShowErrorMessage(string message)
    {
        // Null or empty messages are dropped, so a failure without a message shows no banner.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        // Deactivating first lets a banner that is already on screen go through its enable cycle
        // again with the new text.
        if (m_errorBanner.activeSelf)
        {
            m_errorBanner.SetActive(false);
        }

        m_errorLabel.text = message;
        m_errorBanner.SetActive(true);

        // Schedules the fade-out component's Deactivate by name after the fade-in's total duration
        // in seconds; because Invoke looks the method up by name, renaming Deactivate breaks this
        // at runtime rather than at compile time.
        m_errorBannerFadeOut.Invoke("Deactivate", m_errorBannerFadeIn.TotalAnimTimeS);
    }

    // --- PRIVATE METHODS

    private IEnumerator _Setup(string userId)
    {
        // The blocker stays up for the whole load; every branch below ends with it hidden, either
        // directly or inside _SelectConversation.
        m_loadingBlocker.SetActive(true);

        // Polls every frame with no timeout, so the blocker stays up until GameSparksManager
        // exists.
        yield return new WaitUntil(() => Singleton<GameSparksManager>.Instance != null);

        yield return _FillConversationList(userId);

        // An explicit user wins over the list order: Open("abc") selects abc even when the first
        // row belongs to someone else.
        if (!string.IsNullOrEmpty(userId))
        {
            yield return _SelectConversation(userId);
        }
        else if (m_currentConversationList != null && m_currentConversationList.List != null && m_currentConversationList.List.Count > 0)
        {
            var friend = m_currentConversationList.List[0];
            if (friend != null)
            {
                string selectedUserId = friend.userId;
                if (!string.IsNullOrEmpty(selectedUserId))
                {
                    yield return _SelectConversation(selectedUserId);
                }
                else
                {
                    m_loadingBlocker.SetActive(false);
                }
            }
            else
            {
                m_loadingBlocker.SetActive(false);
            }
        }
        else
        {
            m_loadingBlocker.SetActive(false);
        }
    }

    private void _ResetAll()
    {
        // Returns the screen to its closed state: no blocker, no coroutines, hidden panels, empty
        // pools, page 1 and no error banner.
        m_loadingBlocker.SetActive(false);

        // Cancels any fill, selection or send still waiting in this component, so they never reach
        // their rendering steps.
        StopAllCoroutines();

        m_conversationsListContainer.SetActive(false);
        m_conversationContainer.SetActive(false);

        _ResetConversationList();
        _ResetConversation();
        _IsChatActive = false;

        m_currentPageConversationsList = 1;
        m_currentPageConversation = 1;
        // After the reset both pagers show page 1 with both buttons disabled.
        _UpdateConversationsListPagination(false);
        _UpdateConversationPagination(false);

        m_errorLabel.text = null;
        m_errorBanner.SetActive(false);
    }

    private void _ResetConversationList()
    {
        m_currentConversationList = null;

        int numLines = m_friendLines.Count;
        for (int i = 0; i < numLines; i++)
        {
            FriendLine line = m_friendLines[i];
            if (line != null && line.gameObject != null)
            {
                line.gameObject.SetActive(false);

                ButtonScaleOnMouse button = line.GetComponent<ButtonScaleOnMouse>();
                if (button != null)
                {
                    // The click listener is removed here and added again in _FillConversationList,
                    // so a reused row never holds it twice.
                    button.RemoveClickListener(this._SelectConversation);
                }
            }
        }

        m_currentPageConversationsList = 1;
        _UpdateConversationsListPagination(false);
    }

    private void _ResetConversation()
    {
        // Clearing the cached conversation also makes _SendMessage and the pagination methods
        // ignore input until a new conversation loads.
        m_currentConversation = null;
        m_inputMessage.text = null;

        int numLines = m_chatLines.Count;
        for (int i = 0; i < numLines; i++)
        {
            LobbyChatLine line = m_chatLines[i];
            if (line != null && line.gameObject != null)
            {
                line.gameObject.SetActive(false);
            }
        }

        _IsChatActive = false;

        m_currentPageConversation = 1;
        _UpdateConversationPagination(false);
    }

    /// <summary>
    /// Click handler of the friend rows: resolves the friend shown on the clicked row and starts
    /// loading that conversation.
    /// </summary>
    private void _SelectConversation(ButtonScaleOnMouse button)
    {
        if (button != null)
        {
            FriendLine line = button.GetComponent<FriendLine>();
            if (line != null && line.friend != null)
            {
                _SelectConversation(line.friend);
            }
        }
    }

    private void _SelectConversation(Friend friend)
    {
        // A null friend only hides the blocker, so a click on an empty row cannot leave it stuck.
        if (friend == null)
        {
            m_loadingBlocker.SetActive(false);
            return;
        }

        StartCoroutine(_SelectConversation(friend.userId));
    }

    private IEnumerator _SelectConversation(string userId)
    {
        // Clears the old feed and locks the input first, so nothing can be sent to the previous
        // partner while the new one loads.
        _ResetConversation();

        m_loadingBlocker.SetActive(true);

        yield return new WaitForSeconds(0.3f); // wait for opening menu to finish

        if (string.IsNullOrEmpty(userId))
        {
            m_loadingBlocker.SetActive(false);
            yield break;
        }

        // Hides the unread marker on the chosen friend's row and lets every row, including this
        // one, update its selected state for this id.
        int numLines = m_friendLines.Count;
        for (int i = 0; i < numLines; i++)
        {
            FriendLine line = m_friendLines[i];
            if (line != null)
            {
                Friend friend = line.friend;
                if (friend != null && friend.userId == userId)
                {
                    line.IsNotifVisible = false;
                }

                line.OnUserSelected(userId);
            }
        }

        if (Singleton<GameSparksManager>.Instance == null)
        {
            m_loadingBlocker.SetActive(false);
            yield break;
        }

        // The callback only sets these flags; the coroutine polls them every frame to resume on
        // the main loop.
        bool hasResponse = false;
        bool hasError = false;
        Singleton<GameSparksManager>.Instance.GetConversation(response =>
        {
            if (response == null || response.HasError)
            {
                hasError = true;
                m_currentConversation = null;
            }
            else
            {
                hasError = false;
                m_currentConversation = response;
            }

            hasResponse = true;
        }, userId);

        // There is no timeout here: if the callback never runs, the blocker stays up until the
        // screen is reset.
        yield return new WaitUntil(() => hasResponse);

        // On failure the feed stays hidden and locked from the reset at the start of this
        // coroutine.
        if (hasError)
        {
            m_loadingBlocker.SetActive(false);
            yield break;
        }

        _FillConversation();
        m_conversationScrollBehavior.ResetToDefaultNormalizedPosition();
        m_loadingBlocker.SetActive(false);
    }

    private IEnumerator _FillConversationList(string userId)
    {
        // The list panel is hidden during the refill and shown again at the end, even when the
        // fetch fails.
        m_conversationsListContainer.SetActive(false);

        #region Reset Lines
        int numExistingLines = m_friendLines.Count;
        for (int i = 0; i < numExistingLines; i++)
        {
            FriendLine existingLine = m_friendLines[i];
            if (existingLine != null && existingLine.gameObject != null)
            {
                existingLine.gameObject.SetActive(false);

                ButtonScaleOnMouse button = existingLine.GetComponent<ButtonScaleOnMouse>();
                if (button != null)
                {
                    button.RemoveClickListener(this._SelectConversation);
                }
            }
        }
        #endregion

        // Cleared before the request so paging and pushes see no stale list while waiting.
        m_currentConversationList = null;

        if (Singleton<GameSparksManager>.Instance != null)
        {
            #region Fill conversations cards
            bool hasResponse = false;

            Singleton<GameSparksManager>.Instance.GetConversations(response =>
            {
                // An invalid or missing reply leaves the list null and logs the server's error
                // message, or "unknown" when there is none.
                if (response == null || !response.IsValid)
                {
                    m_currentConversationList = null;

                    string errorMessage = response != null && response.HasError ? response.ErrorMessage : null;

                    Debug.LogErrorFormat("[ScreenPrivateChat][GetConversations]{0}".ColorTo("d8150a"), string.IsNullOrEmpty(errorMessage) ? " unknown" : errorMessage);
                }
                else
                {
                    m_currentConversationList = response;
                }

                hasResponse = true;
            }, userId, m_currentPageConversationsList, _EntryCount);

            yield return new WaitUntil(() => hasResponse);
            #endregion
        }
        else
        {
            // Without a manager no request is made; one frame passes and an empty list is shown.
            yield return null;
        }

        if (m_currentConversationList != null)
        {
            // A positive page number from the server replaces the local one: asking for page 3 and
            // receiving page 2 makes the label show page 2.
            int pageMsg = m_currentConversationList.CurrentPageNumber;
            if (pageMsg > 0)
            {
                m_currentPageConversationsList = pageMsg;
            }

            int numNewLines = m_currentConversationList.List != null ? m_currentConversationList.List.Count : 0;
            // Row 0 is the clone template. Rows beyond the pool are cloned under the same parent
            // with local transform values kept, then added to the pool for later fills; pooled
            // rows beyond the new count stay hidden from the reset above.
            FriendLine prefabLine = m_friendLines[0];
            for (int i = 0; i < numNewLines; i++)
            {
                FriendLine instance;
                GameObject instanceGo;
                if (i >= numExistingLines)
                {
                    instance = Instantiate(prefabLine);
                    instanceGo = instance.gameObject;
                    instanceGo.transform.SetParent(prefabLine.transform.parent, false);

                    m_friendLines.Add(instance);
                    numExistingLines++;
                }
                else
                {
                    instance = m_friendLines[i];
                    instanceGo = instance.gameObject;
                }

                instanceGo.name = string.Format("FriendLine_{0}", i);

                instance.Init(m_currentConversationList.List[i]);

                ButtonScaleOnMouse instanceButton = instance.GetComponent<ButtonScaleOnMouse>();
                if (instanceButton != null)
                {
                    // Each shown row gets exactly one click listener per fill, since the reset
                    // loop removed any earlier one.
                    instanceButton.AddClickListener(this._SelectConversation);
                }

                instanceGo.SetActive(true);
                // Sets every shown row, reused or cloned, to unit scale before display.
                instanceGo.transform.localScale = Vector3.one;
            }
        }

        // Next follows the server's HasNextPage flag, while Previous depends only on the current
        // page being above 1.
        _UpdateConversationsListPagination(m_currentConversationList != null && m_currentConversationList.HasNextPage);

        m_conversationsListContainer.SetActive(true);
        m_conversationsListScrollBehavior.ResetToDefaultNormalizedPosition();
    }

    private void _FillConversation()
    {
        #region Reset lines
        int numExistingLines = m_chatLines.Count;
        for (int i = 0; i < numExistingLines; i++)
        {
            LobbyChatLine existingLine = m_chatLines[i];
            if (existingLine != null && existingLine.gameObject != null)
            {
                existingLine.gameObject.SetActive(false);
            }
        }
        #endregion

        // Missing data or a missing session hides the feed and locks the input instead of showing
        // a partial conversation.
        if (m_currentConversation == null || GS.GSPlatform == null || Singleton<GameSparksManager>.Instance == null || Singleton<GameSparksManager>.Instance.playerDetails == null)
        {
            if (m_isChatActive)
            {
                _IsChatActive = false;
            }
            m_conversationContainer.SetActive(false);
            return;
        }

        #region Fill chat lines
        // The local player's name and id label the player's own messages.
        var currentNickname = Singleton<GameSparksManager>.Instance.playerDetails.DisplayName;
        var currentUserId = GS.GSPlatform.UserId;

        LobbyChatLine prefab = m_chatLines[0];
        bool hasNext;
        // hasNext comes back from the cached conversation and drives the Next button; no request
        // is made here.
        List<PrivateChatMessage> messages = m_currentConversation.GetPage(m_currentPageConversation, out hasNext, 500);
        int numNewLines = messages.Count;
        for (int i = 0; i < numNewLines; i++)
        {
            LobbyChatLine instance;
            GameObject instanceGo;
            if (i >= numExistingLines)
            {
                instance = Instantiate(prefab);
                instanceGo = instance.gameObject;
                instanceGo.transform.SetParent(prefab.transform.parent, false);

                m_chatLines.Add(instance);
                numExistingLines++;
            }
            else
            {
                instance = m_chatLines[i];
                instanceGo = instance.gameObject;
            }

            instanceGo.name = string.Format("ChatLine_{0}", i);

            PrivateChatMessage message = messages[i];
            // Own messages show the local name; the partner's show either the deleted-account name
            // or the partner's display name.
            instance.Init(
                currentUserId == message.SenderId ? currentNickname : m_currentConversation.IsAccountDeleted? _DeletedAccountNickname : m_currentConversation.DisplayName,
                message.Content,
                message.TS);
            instanceGo.SetActive(true);
            instanceGo.transform.localScale = Vector3.one;
        }

        // Assigns only on a change, so the setter's UI work is not repeated on every redraw.
        if (!m_isChatActive)
        {
            _IsChatActive = true;
        }
        m_conversationHeaderLabelNickname.text = m_currentConversation.IsAccountDeleted ? _DeletedAccountNickname : m_currentConversation.DisplayName;
        if (m_conversationHeaderCertified)
        {
            m_conversationHeaderCertified.SetActive(m_currentConversation.isCertified);
        }
        // Remembered for RemoveFriend, which acts on the conversation shown last.
        m_currentSelectedUserId = m_currentConversation.UserId;

        // Passing canHide makes the pager vanish when the conversation fits on one page.
        _UpdateConversationPagination(hasNext);

        m_conversationContainer.SetActive(true);
        #endregion
    }

    public void RemoveFriend()
    {
        Debug.LogWarning("removing the friend with id : " + m_currentSelectedUserId);

        // Asks for confirmation first; only the confirm delegate sends the friendship request with
        // the "stop" action for the remembered user.
        Singleton<GenericPopupDialog>.Instance.Show(Singleton<TranslationManager>.Instance.Get("warning", string.Empty, string.Empty),
        Singleton<TranslationManager>.Instance.Get("social_confirmDelete", string.Empty, string.Empty), delegate
        {
            Singleton<GameSparksManager>.Instance.Friendship(OnFriendship, m_currentSelectedUserId, "stop", OnFriendship);
        });
    }

    /// <summary>
    /// A valid reply needs no action here; a reply with an RC error shows that error's message in
    /// the banner.
    /// </summary>
    private void OnFriendship(ResponseFriendship response)
    {
        if(response != null && response.IsValid)
        {
            return;
        }

        if(response != null && response.HasRCError)
        {
            ShowErrorMessage(response.RCError.Message);
        }

    }

    /// <summary>
    /// The list pager passes no container, so it is never hidden.
    /// </summary>
    private void _UpdateConversationsListPagination(bool hasNext)
    {
        _UpdatePagination(hasNext,
            m_pageBtnNextConversationsList,
            m_pageBtnPrevConverstationsList,
            m_pageLabelNumberConversationsList,
            m_currentPageConversationsList);
    }

    /// <summary>
    /// The feed pager can hide its container; for example, page 1 with no next page disables both
    /// buttons and hides it.
    /// </summary>
    private void _UpdateConversationPagination(bool hasNext)
    {
        _UpdatePagination(hasNext,
            m_pageBtnNextConversation,
            m_pageBtnPrevConverstation,
            m_pageLabelNumberConversation,
            m_currentPageConversation,
            container: m_conversationPagesContainer,
            canHide: true);
    }

    /// <summary>
    /// Shared by both pagers. Next follows hasNext and Previous is enabled above page 1; the label
    /// uses the translated page template with the number as its argument, or "page N", always in
    /// lower case. The container, when given, is hidden only with canHide and both buttons
    /// disabled.
    /// </summary>
    private void _UpdatePagination(bool hasNext, SpriteSwapButton pageBtnNext, SpriteSwapButton pageBtnPrev, TextMeshProUGUI labelPageNumber, int currentPageNumber, GameObject container = null, bool canHide = false)
    {
        pageBtnNext.IsEnabled = hasNext;
        pageBtnPrev.IsEnabled = currentPageNumber > 1;
        string label = Singleton<TranslationManager>.Instance != null ?
            Singleton<TranslationManager>.Instance.Get("generic_page_number", currentPageNumber.ToString(), "page {0}") :
            string.Format("page {0}", currentPageNumber.ToString());
        if (!string.IsNullOrEmpty(label))
        {
            labelPageNumber.text = label.ToLower();
        }
        else
        {
            labelPageNumber.text = null;
        }

        if (container == null)
        {
            return;
        }

        if (canHide)
        {
            if (!pageBtnNext.IsEnabled && !pageBtnPrev.IsEnabled)
            {
                container.SetActive(false);
            }
            else
            {
                container.SetActive(true);
            }
        }
        else
        {
            container.SetActive(true);
        }
    }

    // --- EVENTS CALLBACKS

    private void _OnFriendConnectionPush(string userId, bool isConnected)
    {
        // Updates the cached Friend objects for every match, then the first visible row for that
        // user, redrawing only that row.
        int i = -1;
        int numFriends;

        if (m_currentConversationList != null)
        {
            List<Friend> friends = m_currentConversationList.List;
            numFriends = friends != null ? friends.Count : 0;
            // The pre-increment makes the loop start at index 0, because i begins at -1.
            while (++i < numFriends)
            {
                Friend friend = friends[i];
                if (friend != null && friend.userId == userId)
                {
                    friend.isConnected = isConnected;
                }
            }
        }

        numFriends = m_friendLines.Count;
        i = -1;
        while (++i < numFriends)
        {
            FriendLine line = m_friendLines[i];
            if (line != null && line.gameObject.activeSelf)
            {
                Friend friend = line.friend;
                if (friend != null && friend.userId == userId)
                {
                    line.friend.isConnected = isConnected;
                    line.UpdateDisplay(false);
                    break;
                }
            }
        }
    }

    private void _OnFriendMessagePush(string senderId, string displayName, string message)
    {
        // Pushes are ignored while the screen is hidden; the list is fetched again on the next
        // Open anyway.
        if (!m_overallContainer.activeSelf)
        {
            return;
        }

        // A message from the open conversation is appended locally, shown, and marked read on the
        // server right away.
        if (m_currentConversation != null && m_currentConversation.UserId == senderId)
        {
            if (GS.GSPlatform == null || string.IsNullOrEmpty(GS.GSPlatform.UserId))
            {
                return;
            }

            // -- We just add the message to current conversation struct
            m_currentConversation.AllMessages.Add(new PrivateChatMessage()
            {
                UserId = GS.GSPlatform.UserId,
                SenderId = senderId,
                TS = TimeUtils.UnixTimeStampNowByTicks,
                Content = message
            });

            // Redraws the current page without resetting the scroll, unlike sending a message.
            _FillConversation();

            Singleton<GameSparksManager>.Instance.SetConversationRead(senderId);
        }
        else
        {
            // For other senders, only the first visible row for that sender gets its unread
            // marker.
            int numLines = m_friendLines.Count;
            int i = -1;
            bool hasLine = false;
            while (++i < numLines)
            {
                FriendLine line = m_friendLines[i];
                if (line != null && line.gameObject.activeSelf)
                {
                    Friend friend = line.friend;
                    if (friend != null && friend.userId == senderId)
                    {
                        line.IsNotifVisible = true;
                        hasLine = true;
                        break;
                    }
                }
            }

            // A sender with no visible row triggers a refetch, but only on the first page, so
            // browsing later pages is not interrupted.
            if (m_currentPageConversationsList == 1 && !hasLine)
            {
                StartCoroutine(_FillConversationList(null));
            }
        }
    }

    // --- BUTTONS CALLBBACKS

    private void _SendMessage()
    {
        // Button and Enter key handler; it forwards the raw input text.
        _SendMessage(m_inputMessage.text);
    }

    private void _SendMessage(string message)
    {
        // The input is cleared before any check, so rejected text is discarded too.
        m_inputMessage.text = null;

        if (!m_isChatActive || string.IsNullOrEmpty(message))
        {
            return;
        }

        // Without a manager, a loaded conversation or a logged-in user, the text is dropped
        // without an error.
        if (Singleton<GameSparksManager>.Instance == null || m_currentConversation == null || GS.GSPlatform == null || string.IsNullOrEmpty(GS.GSPlatform.UserId))
        {
            return;
        }

        // Trimming turns "  hi " into "hi" and reduces all-whitespace input to empty, which is
        // then dropped.
        message = message.Trim();

        if (message.Length == 0)
        {
            return;
        }

        // The partner and sender ids are captured now, so the coroutine can later tell whether the
        // open conversation changed.
        StartCoroutine(_SendMessage(message, m_currentConversation.UserId, GS.GSPlatform.UserId));
    }

    /// <summary>
    /// Waits for the send result, shows any error in the banner, then appends the message locally
    /// instead of refetching.
    /// </summary>
    private IEnumerator _SendMessage(string message, string userId, string senderId)
    {
        bool hasResponse = false;
        bool hasError = false;
        string errorMessage = null;
        Singleton<GameSparksManager>.Instance.SendConversationMessage(response => //Success
        {
            // The success callback still treats an invalid reply or one with an error as a
            // failure, but without an error message, so the banner stays hidden.
            hasError = response == null || !response.IsValid || response.HasError;
            hasResponse = true;
            errorMessage = null;
        }, userId, message, response => //Failed
        {
            // The failure callback takes its message from the RC error and counts a valid reply
            // without errors as success.
            if (response == null || !response.IsValid || response.HasError)
            {
                errorMessage = response != null ? response.RCError.Message : null;
                hasError = true;
            }
            else
            {
                hasError = false;
            }

            hasResponse = true;
        });

        yield return new WaitUntil(() => hasResponse);

        if (hasError)
        {
            ShowErrorMessage(errorMessage);
            yield break;
        }

        // If the user switched or closed the conversation while waiting, the sent message is not
        // added to the one now shown.
        if (m_currentConversation == null || m_currentConversation.UserId != userId)
        {
            yield break;
        }

        // -- We just add the message to current conversation struct
        m_currentConversation.AllMessages.Add(new PrivateChatMessage()
        {
            UserId = userId,
            SenderId = senderId,
            TS = TimeUtils.UnixTimeStampNowByTicks,
            Content = message
        });

        // Redraws the current page and scrolls back to the default position so the new message is
        // in view.
        _FillConversation();
        m_conversationScrollBehavior.ResetToDefaultNormalizedPosition();
    }
}
