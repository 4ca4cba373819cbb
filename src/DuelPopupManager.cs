/*
 * Runs one duel challenge popup as a small state machine. Static events for proposed, accepted,
 * canceled and declined duels call handlers that switch the popup between the proposing, proposed,
 * accepting and declining layouts. The yes and no buttons send GameSparks duel requests, and the
 * responses feed back into the same layouts. currentState decides which button clicks and incoming
 * proposals are acted on, and Hide resets it. Acceptance ends in StartDuel, which closes other
 * screens, waits for the lobby, shows the race assistances and then joins the duel room while the
 * top blocker is visible.
 */
using UnityEngine;
using TMPro;
using GameSparks.Core;
using System.Collections;
using System.Collections.Generic;
using Services.GameSparks;
using HWUI;

public class DuelPopupManager : Singleton<DuelPopupManager>
{
    [SerializeField]
    private GameObject globalContainer = default;

    [SerializeField]
    private GameObject yesButton = default;

    [SerializeField]
    private GameObject noButton = default;

    [SerializeField]
    private TextMeshProUGUI pseudoA = default;

    [SerializeField]
    private TextMeshProUGUI pseudoB = default;

    [SerializeField]
    private GameObject loadingContainer = default;

    [SerializeField]
    private GameObject loadingIcon = default;

    [SerializeField]
    private GameObject declinedIcon = default;

    [SerializeField]
    private GameObject acceptedIcon = default;

    [SerializeField]
    private GameObject m_topBlocker = default;

    /// <summary>
    /// The Show methods and the challenge responses overwrite these fields, so in the editor they
    /// show the duel currently in progress.
    /// </summary>
    [Header("Debug value : modified at runtime!"), SerializeField]
    private string opponentId = default;

    [SerializeField]
    private string opponentName = default;

    [SerializeField]
    private int challengeId = default;

    [SerializeField]
    private string roomId = default;

    /// <summary>
    /// Unity does not serialize dictionaries, so this stays null until _OnDuelAccepted or
    /// OnDuelAcceptChallengeResponse assigns it. It is then passed to the race assistances screen.
    /// </summary>
    [SerializeField]
    private Dictionary<string, bool> freeHelps = default;

    /// <summary>
    /// With no blocker assigned, this reads false and ignores writes, so callers never need to
    /// check for the blocker themselves.
    /// </summary>
    public bool IsTopBlockerVisible
    {
        get
        {
            return m_topBlocker != null && m_topBlocker.activeSelf;
        }
        set
        {
            if (m_topBlocker == null)
                return;
            m_topBlocker.SetActive(value);
        }
    }

    /// <summary>
    /// Reads false if either manager singleton is missing. It is used to keep the popup from
    /// appearing during a race.
    /// </summary>
    private bool InGameplayScene
    {
        get
        {
            return Singleton<GameManager>.Instance != null && Singleton<GameSparksManager>.Instance != null && Singleton<GameManager>.Instance.SceneController.CurrentScene == "Gameplay";
        }
    }

    /// <summary>
    /// These are static so that code without a reference to this manager can raise them. Start
    /// subscribes the handlers and OnDestroy removes them, so a destroyed popup is not called
    /// through the static delegates.
    /// </summary>
    public static System.Action<string, string, int, string> OnDuelProposed;
    public static System.Action<string, string, int, Dictionary<string, bool>> OnDuelAccepted;
    public static System.Action<string, string> OnDuelCanceled;
    public static System.Action<string, string, bool> OnDuelDeclined;

    /// <summary>
    /// -1 means no popup is shown. The other values record which layout is up and which clicks
    /// apply. No handler branches on acceptingState, so both buttons do nothing while the accepted
    /// layout is shown.
    /// </summary>
    private const int hiddenState = -1;
    private const int proposingState = 0;
    private const int acceptingState = 1;
    private const int decliningState = 2;
    private const int proposedState = 3;
    private int currentState = hiddenState;

    /// <summary>
    /// Set true by ShowProposing, when this player sent the challenge, and false by ShowProposed,
    /// when this player received it. It is passed to JoinDuelRoom.
    /// </summary>
    private bool m_isOwner;

    void Start()
    {
        OnDuelProposed += _OnDuelProposed;
        OnDuelAccepted += _OnDuelAccepted;
        OnDuelCanceled += _OnDuelCanceled;
        OnDuelDeclined += _OnDuelDeclined;
    }

    void OnDestroy()
    {
        OnDuelProposed -= _OnDuelProposed;
        OnDuelAccepted -= _OnDuelAccepted;
        OnDuelCanceled -= _OnDuelCanceled;
        OnDuelDeclined -= _OnDuelDeclined;
    }

    private void _OnDuelProposed(string _userId, string _displayName, int _challengeId, string _roomId)
    {
        // A proposal is handled only when no popup is open. A proposal that arrives while another
        // duel layout is showing is dropped.
        if (currentState == hiddenState)
        {
            // During a race the challenge is declined at once, with the flag true, so play is not
            // interrupted; the player is not shown the popup.
            if(!InGameplayScene)
                ShowProposed(_displayName, _userId, _challengeId, _roomId);
            else
                Singleton<GameSparksManager>.Instance.DuelDeclineChallenge(OnDuelDeclineChallengeResponse, true);
        }
        else
        {
            // we were preparing a challenge, but our opponent is faster (also challenged this player)

            // so we don't do anything
        }
    }

    private void _OnDuelAccepted(string _userId, string _displayName, int _challengeId, Dictionary<string, bool> _freeHelps)
    {
        // The ids and helps are stored even in the gameplay scene. Only the accepted layout, and
        // with it the delayed duel start, is skipped there.
        challengeId = _challengeId;
        freeHelps = _freeHelps;
        if (!InGameplayScene)
            ShowAccepting();
    }

    private void _OnDuelCanceled(string _userId, string _displayName)
    {
        // Hide() also clears the top blocker and resets the state, whatever layout was showing.
        Hide();
    }

    private void _OnDuelDeclined(string _userId, string _displayName, bool auto)
    {
        // The auto flag is ignored. The declining layout keeps the No button, which then hides the
        // popup.
        if (!InGameplayScene)
        {
            ShowDeclining();
        }
    }

    /// <summary>
    /// Reached from two places: two seconds after ShowAccepting on the challenger's side, or
    /// straight from OnDuelAcceptChallengeResponse on the accepter's side.
    /// </summary>
    void StartDuel()
    {
        CloseOtherScreens();
        this.StopAndStartCoroutine(startDuelCoroutine());
    }

    IEnumerator startDuelCoroutine()
    {
        // Passing false keeps the top blocker in its current state while the scene changes.
        Hide(false);
        SceneController sc = Singleton<GameManager>.Instance != null ? Singleton<GameManager>.Instance.SceneController : null;
        // With no scene controller the coroutine ends here, and the popup is already hidden.
        if(sc == null)
            yield break;
        // Only the BoatCustomer scene loads the lobby here. From any other scene, the coroutine
        // waits until something else makes Lobby the current scene.
        if(sc.CurrentScene == "BoatCustomer")
            sc.LoadLobbyScene(true);
        yield return new WaitUntil(()=> sc.CurrentScene == "Lobby" );

        LobbyMenuScreen lbs = FindObjectOfType<LobbyMenuScreen>();
        if (lbs != null)
        {
            // Passing true lets GetComponentInChildren find the assistances panel even when it is
            // inactive. The callback reads roomId and challengeId when it fires, not when Show is
            // called.
            LobbyRaceAssistances lra = lbs.transform.GetComponentInChildren<LobbyRaceAssistances>(true);
            lra.Show(() =>
            {
                _OnRaceOptionValidated(roomId, challengeId);
            }, freeHelps, null, true);

            PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
            if (playerInfoHelper != null)
            {
                // Hides the player info helper that CloseOtherScreens switched back on, so it does
                // not sit over the assistances panel.
                playerInfoHelper.gameObject.SetActive(false);
            }
        }
        else
        {
            // With no lobby screen there is nothing to show, so the blocker is released here.
            IsTopBlockerVisible = false;
        }
        yield return null;
    }

    void _OnRaceOptionValidated(string _roomId, int _challengeId)
    {
        // Records on the player manager that the next race is a duel rather than a private race,
        // along with the challenge id used to join.
        Singleton<PlayerManager>.Instance.LastChallengeId = _challengeId;
        Singleton<PlayerManager>.Instance.LastIsDuel = true;
        Singleton<PlayerManager>.Instance.LastIsPrivateRace = false;
        Singleton<PlayerManager>.Instance.LastIsPrivateRaceHost = false;
        Singleton<PlayerManager>.Instance.isMasterOfArena = false;
        Singleton<PlayerManager>.Instance.LastLobbyPassword = "__empty__";
        // The blocker covers the screen while joining. The callback hides it whether or not the
        // join succeeded.
        IsTopBlockerVisible = true;
        StartCoroutine(Singleton<NetworkManager>.Instance.JoinDuelRoom(_roomId, _challengeId, m_isOwner, (bool success) =>
        {
            IsTopBlockerVisible = false;
        }, 120));
    }

    /// <summary>
    /// Closes every known overlay, screen and popup before the duel starts. Each one is
    /// null-checked, so any that do not exist in the current scene are skipped.
    /// </summary>
    void CloseOtherScreens()
    {
        SocialManager socialManager = FindObjectOfType<SocialManager>();
        if (socialManager != null)
        {
            socialManager.HideAll();
        }
        var settingsScreens = FindObjectsOfType<SettingsScreen>();
        if (settingsScreens != null && settingsScreens.Length > 0)
        {
            for(int i = 0; i < settingsScreens.Length; i++)
            {
                settingsScreens[i].Hide();
            }
        }
        if (LobbyPopupsOverlayManager.Instance != null)
        {
            LobbyPopupsOverlayManager.Instance.HideAll();
        }
        if(Singleton<CurrenciesManager>.Instance != null)
        {
            Singleton<CurrenciesManager>.Instance.CloseShop();
        }
        if(Singleton<LootBoxOpenScreen>.Instance != null)
        {
            Singleton<LootBoxOpenScreen>.Instance.Hide();
        }
        PrivateRaceScreen privateRaceScreen = FindObjectOfType<PrivateRaceScreen>();
        if (privateRaceScreen != null)
        {
            privateRaceScreen.Close();
        }
        if (Singleton<ScreenRegister>.Instance != null)
        {
            Singleton<ScreenRegister>.Instance.Close(false);
        }
        if (Singleton<PlayerInfoCardManager>.Instance != null)
        {
            Singleton<PlayerInfoCardManager>.Instance.Hide();
        }

        if (Singleton<ScreenCertified>.Instance != null)
        {
            Singleton<ScreenCertified>.Instance.Close(false);
        }
        
        if(Singleton<GeneralRankingScreen>.Instance != null)
        {
            Singleton<GeneralRankingScreen>.Instance.Hide();
        }

        if(Singleton<ScreenSurvey>.Instance != null)
        {
            Singleton<ScreenSurvey>.Instance.Close();
        }
        
        if(Singleton<SettingsScreen>.Instance != null)
        {
            Singleton<SettingsScreen>.Instance.Hide();
        }
        
        // The options canvas is found by name, while the canvases below are found by tag. The news
        // popup is hidden through its OverlayPopupNews component instead of being deactivated.
        GameObject optionsCanvas = GameObject.Find("OptionsCanvas");
        if (optionsCanvas != null)
        {
            optionsCanvas.SetActive(false);
        }
        optionsCanvas = GameObject.FindGameObjectWithTag("PopupNews");
        if (optionsCanvas != null)
        {
            optionsCanvas.GetComponent<OverlayPopupNews>().Hide();
        }
        optionsCanvas = GameObject.FindGameObjectWithTag("ChallengeHistoryCanvas");
        if (optionsCanvas != null)
        {
            optionsCanvas.SetActive(false);
        }
        optionsCanvas = GameObject.FindGameObjectWithTag("SchoolCanvas");
        if (optionsCanvas != null)
        {
            optionsCanvas.SetActive(false);
        }
        CloseAllPopups();

        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            // Switches the player info helper back on once the other screens are closed.
            // startDuelCoroutine turns it off again if a lobby screen is found.
            playerInfoHelper.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Every Show layout calls this first, so no dialog stays on top of the duel popup.
    /// </summary>
    void CloseAllPopups()
    {
        if (Singleton<BigPopupDialog>.Instance != null)
        {
            Singleton<BigPopupDialog>.Instance.Hide();
        }
        if (Singleton<CouldNotJoinRacePopupDialog>.Instance != null)
        {
            Singleton<CouldNotJoinRacePopupDialog>.Instance.Hide();
        }
        if (Singleton<EarlyOpenPopupDialog>.Instance != null)
        {
            Singleton<EarlyOpenPopupDialog>.Instance.Hide();
        }
        if (Singleton<GenericPopupDialog>.Instance != null)
        {
            Singleton<GenericPopupDialog>.Instance.Hide();
        }
        if (Singleton<PasswordArenaPopupDialog>.Instance != null)
        {
            Singleton<PasswordArenaPopupDialog>.Instance.Hide();
        }
        if (Singleton<PromoPopupDialog>.Instance != null)
        {
            Singleton<PromoPopupDialog>.Instance.Hide();
        }
        if (Singleton<RateAppPopupDialog>.Instance != null)
        {
            Singleton<RateAppPopupDialog>.Instance.Hide();
        }
        if (Singleton<SimpleTextFieldPopupDialog>.Instance != null)
        {
            Singleton<SimpleTextFieldPopupDialog>.Instance.Hide();
        }
        if (Singleton<SimpleTextPopupDialog>.Instance != null)
        {
            Singleton<SimpleTextPopupDialog>.Instance.Hide();
        }
        if (LobbyPopupsOverlayManager.Instance != null)
        {
            LobbyPopupsOverlayManager.Instance.HideAll();
        }
    }

    /// <summary>
    /// Challenger side. It shows the loading layout with only the No button, which cancels, and
    /// sends the challenge. The challenge and room ids arrive later in
    /// OnDuelChallengePlayerResponse.
    /// </summary>
    public void ShowProposing(string _opponentName, string _opponentId)
    {
        IsTopBlockerVisible = false;
        m_isOwner = true;
        CloseAllPopups();
        globalContainer.SetActive(true);
        opponentId = _opponentId;
        opponentName = _opponentName;
        yesButton.SetActive(false);
        noButton.SetActive(true);
        loadingContainer.SetActive(true);
        loadingIcon.SetActive(true);
        declinedIcon.SetActive(false);
        acceptedIcon.SetActive(false);
        // When proposing, pseudoA holds the local name. ShowProposed swaps the two fields, so the
        // challenger's name always appears in pseudoA.
        pseudoA.text = Singleton<GameSparksManager>.Instance.playerDetails.DisplayName;
        pseudoB.text = opponentName;

        Singleton<GameSparksManager>.Instance.DuelChallengePlayer(OnDuelChallengePlayerResponse, opponentId);
        currentState = proposingState;
    }

    /// <summary>
    /// Shows the accepted icon with no buttons, plays a sound and starts the duel after a
    /// two-second delay.
    /// </summary>
    public void ShowAccepting()
    {
        CloseAllPopups();
        globalContainer.SetActive(true);
        yesButton.SetActive(false);
        noButton.SetActive(false);
        loadingContainer.SetActive(false);
        loadingIcon.SetActive(false);
        declinedIcon.SetActive(false);
        acceptedIcon.SetActive(true);
        // Invoke looks the method up by its name string, so renaming StartDuel would silently stop
        // the duel from starting.
        Invoke("StartDuel", 2f);
        Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Ding, null, true);
        currentState = acceptingState;
    }

    /// <summary>
    /// Keeps the No button visible so the player can dismiss the declined layout; in decliningState
    /// that button only hides the popup.
    /// </summary>
    public void ShowDeclining()
    {
        CloseAllPopups();
        globalContainer.SetActive(true);
        yesButton.SetActive(false);
        noButton.SetActive(true);
        loadingContainer.SetActive(true);
        loadingIcon.SetActive(false);
        declinedIcon.SetActive(true);
        acceptedIcon.SetActive(false);
        Singleton<SoundsManager>.Instance.PlaySound(SoundAction.PenaltyOthers, null, true);
        currentState = decliningState;
    }

    /// <summary>
    /// Receiver side. It stores the ids from the push, which the accept flow later uses to join the
    /// room, and shows both Yes and No.
    /// </summary>
    public void ShowProposed(string _opponentName, string _opponentId, int _challengeId, string _roomId)
    {
        IsTopBlockerVisible = false;
        m_isOwner = false;
        CloseAllPopups();
        globalContainer.SetActive(true);
        opponentId = _opponentId;
        opponentName = _opponentName;
        challengeId = _challengeId;
        roomId = _roomId;
        yesButton.SetActive(true);
        noButton.SetActive(true);
        loadingContainer.SetActive(false);
        loadingIcon.SetActive(false);
        declinedIcon.SetActive(false);
        acceptedIcon.SetActive(false);
        pseudoA.text = opponentName;
        pseudoB.text = Singleton<GameSparksManager>.Instance.playerDetails.DisplayName;
        currentState = proposedState;
    }

    public void Hide()
    {
        // The no-argument form also hides the top blocker.
        Hide(true);
    }

    public void Hide(bool shouldHideBlocker)
    {
        // Resetting to hiddenState lets _OnDuelProposed accept the next incoming proposal.
        currentState = hiddenState;
        globalContainer.SetActive(false);
        if (shouldHideBlocker)
        {
            IsTopBlockerVisible = false;
        }
    }

    private void OnDuelChallengePlayerResponse(ResponseDuelChallengePlayer response)
    {
        // A null or failed response turns the proposing layout into the declined one. On success,
        // the ids are kept until the opponent accepts.
        if (response == null || response.HasError)
        {
            ShowDeclining();
            return;
        }
        challengeId = response.challengeId;
        roomId = response.roomId;
    }

    private void OnDuelCancelChallengeResponse(ResponseDuelCancelChallenge response)
    {
        // Nothing is needed on success, because OnClickOnNoButton has already hidden the popup. A
        // failure reopens it in the declined layout.
        if (response == null || response.HasError)
        {
            ShowDeclining();
            return;
        }
    }

    private void OnDuelDeclineChallengeResponse(ResponseDuelDeclineChallenge response)
    {
        // As with cancel, only an error has a visible effect: the popup reopens as declined.
        if (response == null || response.HasError)
        {
            ShowDeclining();
            return;
        }
    }

    private void OnDuelAcceptChallengeResponse(ResponseDuelAcceptChallenge response)
    {
        if (response == null || response.HasError)
        {
            ShowDeclining();
            return;
        }
        // The accepter takes the helps from the response and starts at once, without the
        // two-second delay the challenger gets through ShowAccepting.
        freeHelps = response.FreeHelps;
        StartDuel();
    }

    #region UI events
    public void OnClickOnYesButton() // user accepted duel
    {
        // Both buttons are hidden before the request goes out, so a second click cannot send
        // another accept while the first is pending.
        if (currentState == proposedState)
        {
            yesButton.SetActive(false);
            noButton.SetActive(false);
            Singleton<GameSparksManager>.Instance.DuelAcceptChallenge(OnDuelAcceptChallengeResponse);
        }
    }

    public void OnClickOnNoButton() // user Reject propose or cancel proposal
    {
        // The popup hides immediately, without waiting for the server. Proposing sends a cancel,
        // proposed sends a manual decline with the flag false, and declining only closes the
        // popup.
        if (currentState == proposingState)
        {
            Singleton<GameSparksManager>.Instance.DuelCancelChallenge(OnDuelCancelChallengeResponse);
            Hide();
        }
        else if (currentState == proposedState)
        {
            Singleton<GameSparksManager>.Instance.DuelDeclineChallenge(OnDuelDeclineChallengeResponse, false);
            Hide();
        }
        else if (currentState == decliningState)
        {
            Hide();
        }
    }

    #endregion
}
