/*
 * Fetches community messages from the backend for the current language and sorts them by mode
 * flag. Inbox messages are kept in Messages, and announcements are shown once as a splash popup.
 * RetrieveMessages runs at Start and again on each language change. Each run waits for an
 * authenticated session and a loaded language, then clears the list, sends the request and raises
 * OnMessageRetreived when the response arrives.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using Services;
using UI;
using UnityEngine;
using UnityEngine.Events;

public class CommunityMessagesManager : Singleton<CommunityMessagesManager> {

    #region Public vars
    public const string FakeId = "_communityMessages";
    public const string FakeConversationDisplayName = "Sailing Community Team";
    #endregion

    #region Private vars

    private bool hasShownSplash;

    #endregion

    #region Accessors
    public bool HasMessages {
        get {
            return Messages.Count > 0;
        }
    }

    /// <summary>
    /// A message counts as unread when ShouldBeRead is true. This returns at the first such
    /// message, while NumUnreadMessages counts them all.
    /// </summary>
    public bool HasUnreadMessages {
        get {
            int count = Messages.Count;
            for (int i = 0; i < count; i++) {
                if (Messages[i].ShouldBeRead) {
                    return true;
                }
            }
            return false;
        }
    }

    public int NumUnreadMessages {
        get {
            int nbUnreadMessage = 0;
            int count = Messages.Count;
            for (int i = 0; i < count; i++) {
                if (Messages[i].ShouldBeRead) {
                    nbUnreadMessage++;
                }
            }
            return nbUnreadMessage;
        }
    }

    #endregion
    #region Monobehaviour Functions

    public List<CommunityMessage> Messages = new List<CommunityMessage>();
    public UnityEvent OnMessageRetreived = new UnityEvent();
    
    #endregion

    #region Handling Functions

    protected override void OnAwake() {
        base.OnAwake();

        // Keeps the manager and its message list alive across scene loads.
        DontDestroyOnLoad(this);
    }

    void Start() {
        hasShownSplash = false;

        RetrieveMessages();
        
        // Listen to language event
        TranslationManager.Instance.LanguageChanged += RetrieveMessages;
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// The coroutine is started by its string name, so renaming _RetreiveMessages means changing
    /// this string too.
    /// </summary>
    public void RetrieveMessages() {
        this.StopAndStartCoroutine("_RetreiveMessages");
    }

    private IEnumerator _RetreiveMessages() {
        Debug.LogWarning("_RetreiveMessages");
        // wait for async login in case of connected user
        yield return new WaitUntil(() => GS.Available && GS.Authenticated);
        if (GameSparksManager.Instance == null || TranslationManager.Instance == null) {
            yield break;
        }
        yield return new WaitUntil(() => TranslationManager.Instance.IsCurrentLanguageLoaded);
        yield return new WaitForSeconds(0.5f);

        // The list is emptied before the request is sent, so readers see no messages until the
        // response arrives.
        Messages.Clear();
        bool isDone = false;
        List<CommunityMessage> splashMessages = new List<CommunityMessage>();

        // A message carrying both mode flags goes into both lists. isDone is set even for a failed
        // or empty response, so the coroutine still resumes and listeners are notified with an
        // empty list.
        GameSparksManager.Instance.GetCommunityMessages((response) => {
            if (response != null && response.IsValid && !response.HasError && response.Messages.Count > 0) {
                foreach (CommunityMessage message in response.Messages) {
                    if ((message.mode & CommunityMessageMode.ANNOUNCEMENT) == CommunityMessageMode.ANNOUNCEMENT) {
                        splashMessages.Add(message);
                    }

                    if ((message.mode & CommunityMessageMode.MESSAGE) == CommunityMessageMode.MESSAGE)
                        Messages.Add(message);
                }
            }
            isDone = true;
        }, TranslationManager.Instance.CurrentLanguage.ToString());

        yield return new WaitUntil(() => isDone == true);

        Debug.LogFormat(StringExtensions.ColorTo("{0} CM messages retrieved", "7a92ff"), StringExtensions.ColorTo(Messages.Count.ToString(), "f2ad24"));

        if (OnMessageRetreived != null)
            OnMessageRetreived.Invoke();
        yield return new WaitUntil(() => isDone == true && LobbyPopupsOverlayManager.Instance != null);
        // hasShownSplash is set once and never reset, so announcements from later fetches, such as
        // after a language change, do not show the splash again.
        if (!hasShownSplash && splashMessages.Count > 0) {
            LobbyPopupsOverlayManager.Instance.HideAll();
            LobbyPopupsOverlayManager.Instance.ShowPopup(UI.PopupOverlay.PopupType.Splashscreen, null, splashMessages);
            hasShownSplash = true;
        }
    }

    #endregion
}
