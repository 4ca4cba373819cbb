/*
 * Keeps a lobby overlay that shows at most one popup at a time, chosen by priority. Callers reach
 * it through the static Instance set in OnEnable. ShowPopup stores one request per priority level
 * in m_shownPopups, Hide, HideTop and HideAll remove requests, and each change runs _UpdatePopups,
 * which shows the highest-priority request and hides the rest. A loading container stays up until
 * the shown popup leaves its Loading state. On enable it also adds finished regattas from
 * PlayerPrefs to a running count and queues the notifications popup the first time a configured
 * threshold is reached; a delayed Start coroutine may queue the registration confirmation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UI.PopupOverlay;


public class LobbyPopupsOverlayManager : MonoBehaviour
{
    #region Definitions
    /// <summary>
    /// PlayerPrefs key for regattas finished since the last notifications check; it is read once
    /// per OnEnable and reset to 0 by CheckNotificationsLogic.
    /// </summary>
    public const string PlayerPrefsKeyNumPendingRegattas = "notifs_num_pending_regattas";

    /// <summary>
    /// Inspector settings for the notifications prompt: the threshold, plus the PlayerPrefs keys
    /// for the running regatta count and for the already-shown flag.
    /// </summary>
    [Serializable]
    public struct NotificationsSetup
    {
        public int MinNumRegattasBeforeShowingPopup;
        public string PlayerPrefsKeyNumRegattas;
        public string PlayerPrefsKeyPopupShown;
    }

    /// <summary>
    /// One queued popup request: the popup, plus the callback and payload passed to it each time
    /// _UpdatePopups shows it again.
    /// </summary>
    private struct PopupData
    {
        public PopupOverlayBase Popup;
        public Action HideCallback;
        public object Data;
        
        public PopupData(PopupOverlayBase popup, Action hideCallback, object data)
        {
            Popup = popup;
            HideCallback = hideCallback;
            Data = data;
        }


        public bool Show()
        {
            // Returns false for a missing popup, including a destroyed Unity object, which
            // compares equal to null, so _UpdatePopups moves on to the next priority.
            if (Popup == null)
            {
                return false;
            }

            Debug.Log("Showing popup <color=#00ff44>" + Popup.Type + "</color>");
            Popup.Show(HideCallback, Data);
            return true;
        }

        public bool Hide()
        {
            if (Popup != null)
            {
                Popup.Hide();
                return true;
            }

            return false;
        }
    }
    #endregion


    #region Unity inspector variables
#pragma warning disable


    [Header("Popups")]
    [SerializeField]
    private PopupOverlayBase[] m_popups;

    
    [Header("Containers")]
    [SerializeField]
    private GameObject m_overallContainer;

    [SerializeField]
    [Space(10)]
    private GameObject m_loadingContainer;


    [Header("Setup")]
    [SerializeField]
    private NotificationsSetup m_notificationsSetup;


#pragma warning restore
    #endregion


    #region Custom data
    /// <summary>
    /// Holds at most one request per priority; a new request at the same priority replaces the old
    /// one.
    /// </summary>
    private Dictionary<PopupPriority, PopupData> m_shownPopups = new Dictionary<PopupPriority, PopupData>();
    #endregion


    #region Properties
    public static int NumPendingFinishedRegattasForNotifs
    {
        get
        {
            return PlayerPrefs.GetInt(PlayerPrefsKeyNumPendingRegattas, 0);
        }
        // Skips the write when the value is unchanged, so repeated resets to 0 don't call
        // PlayerPrefs.Save each time.
        set
        {
            if (PlayerPrefs.GetInt(PlayerPrefsKeyNumPendingRegattas, 0) == value)
            {
                return;
            }

            PlayerPrefs.SetInt(PlayerPrefsKeyNumPendingRegattas, value);
            PlayerPrefs.Save();
        }
    }
    #endregion


    #region Instance
    public static LobbyPopupsOverlayManager Instance { get; private set; }

    /// <summary>
    /// Does nothing when no manager is enabled, so calls made before OnEnable or after OnDisable
    /// are dropped, not queued.
    /// </summary>
    public static void Show(PopupType type, Action hideCallback = null, object data = null)
    {
        if (Instance != null)
        {
            Instance.ShowPopup(type, hideCallback, data);
        }
    }

    /// <summary>
    /// Waits for the player and backend managers and the lobby, then another 2.5 seconds. It shows
    /// the registration confirmation only on a first authentication with a pending lootbox gift.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitUntil(() =>
            PlayerManager.Instance != null
            && PlayerManager.Instance.IsLobbyLoaded
            && GameSparksManager.Instance != null
        );

        yield return new WaitForSeconds(2.5f);

        if (GameSparksManager.Instance.IsPlayerRegistered
            && GameSparksManager.Instance.playerDetails.SignInState == PlayerDetails.SignInStates.firstAuth
            && PlayerManager.Instance.firstAuthLootboxGift != null)
        {
            ShowPopupRegisterConfirm();
        }
    }

    private void OnEnable()
    {
        Instance = this;
        HideAll();
        // The pending count is read now, so regattas added after this point are counted only on
        // the next enable.
        StartCoroutine(_CheckNotificationsLogic(NumPendingFinishedRegattasForNotifs));
    }

    private void OnDisable()
    {
        // Stops the pending Start, notification and loading-watch coroutines before the popups are
        // hidden.
        StopAllCoroutines();
        HideAll();

        // Another manager may have set itself as Instance in its own OnEnable, so the reference is
        // cleared only while it still points here.
        if (Instance == this)
        {
            Instance = null;
        }
    }
    #endregion


    #region Methods
    public void ShowPopupWelcome(Action hideCallback) { ShowPopup(PopupType.Welcome, hideCallback); }
    public void ShowPopupNewBoat(BoatSetupData boatSetupData, Action hideCallback = null) { ShowPopup(PopupType.NewBoat, hideCallback, boatSetupData); }
    public void ShowPopupNotifs(Action hideCallback) { ShowPopup(PopupType.Notifications, hideCallback); }
    public void ShowPopupFullBidons(Action hideCallback) { ShowPopup(PopupType.FullBidons, hideCallback); }
    public void ShowPopupBoatUpgrading(Action hideCallback) { ShowPopup(PopupType.BoatUpgrading, hideCallback); }
    public void ShowPopupRegisterInvite(string userId, Action hideCallback) { ShowPopup(PopupType.RegisterInvite, hideCallback, userId); }
    public void ShowPopupRegisterConfirm(Action hideCallback) { ShowPopup(PopupType.RegisterConfirm, hideCallback); }

    public void ShowPopupWelcome() { ShowPopup(PopupType.Welcome, null); }
    public void ShowPopupNewBoat(BoatSetupData boatSetupData) { ShowPopup(PopupType.NewBoat, null, boatSetupData); }
    public void ShowPopupNotifs() { ShowPopup(PopupType.Notifications, null); }
    public void ShowPopupFullBidons() { ShowPopup(PopupType.FullBidons, null); }
    public void ShowPopupBoatUpgrading() { ShowPopup(PopupType.BoatUpgrading, null); }
    public void ShowPopupRegisterInvite(string userId) { ShowPopup(PopupType.RegisterInvite, null, userId); }
    public void ShowPopupRegisterConfirm() { ShowPopup(PopupType.RegisterConfirm, null); }

    public void ShowPopupSplashscreen()
    {
        ShowPopup(PopupType.Splashscreen, null, null);
    }


    public void ShowPopup(PopupType type, Action hideCallback = null, object data = null)
    {
        var popup = GetPopup(type);
        if (popup == null)
        {
            return;
        }

        // Only one popup is kept per priority. An existing request is hidden, which runs its hide
        // callback, and then replaced. A repeat of the same popup with equal non-null data is
        // ignored: ShowPopupNewBoat(x) twice keeps the first request, while ShowPopupWelcome twice
        // replaces the first request with the newer callback.
        PopupData popupData;
        if (m_shownPopups.TryGetValue(popup.Priority, out popupData))
        {
            if (popupData.Popup != null)
            {
                if (popupData.Popup == popup && data != null && data.Equals(popupData.Data))
                {
                    return;
                }

                popupData.Popup.Hide();
            }

            m_shownPopups.Remove(popup.Priority);
        }
        m_shownPopups[popup.Priority] = new PopupData(popup, hideCallback, data);

        _UpdatePopups();
    }


    public void Hide(PopupType type)
    {
        Hide(GetPopup(type));
    }

    public void Hide(PopupOverlayBase popup)
    {
        Hide(popup, false);
    }

    public void Hide(PopupOverlayBase popup, bool shouldForce)
    {
        if (popup == null)
        {
            return;
        }

        PopupData popupData;
        bool areSamePopup = false;
        // True when the popup is not tracked at its priority or is the tracked one. areSamePopup
        // is assigned only in the last clause, so it stays false when the dictionary is empty or
        // the slot is missing. An untracked popup is force-hidden. The tracked one is hidden
        // (forced only on request), removed, and the next lower request is shown.
        if (m_shownPopups.Count == 0 || !m_shownPopups.TryGetValue(popup.Priority, out popupData) || (areSamePopup = popupData.Popup == popup))
        {
            popup.Hide(!areSamePopup || shouldForce);

            if (areSamePopup)
            {
                m_shownPopups.Remove(popup.Priority);
            }

            _UpdatePopups();
        }
        else
        {
            // Another popup holds this priority, so this one is force-reset without touching the
            // queue or the visible popup.
            popup.Hide(true);
        }
    }

    public void HideAll()
    {
        // Each request's hide callback runs here, before the queue is cleared; _UpdatePopups then
        // finds nothing and turns the overlay off.
        foreach (var kvp in m_shownPopups.Values)
        {
            kvp.Hide();
        }

        m_shownPopups.Clear();
        _UpdatePopups();
    }

    public void HideTop()
    {
        var priority = PopupPriority.High;

        // Walks every integer from High down to 0 and removes only the highest occupied priority;
        // _UpdatePopups then shows the lower requests again.
        for (int iPriority = (int)priority; iPriority >= 0; iPriority--)
        {
            PopupData p;
            if (!m_shownPopups.TryGetValue((PopupPriority)iPriority, out p))
            {
                continue;
            }

            p.Hide();
            m_shownPopups.Remove((PopupPriority)iPriority);
            break;
        }

        _UpdatePopups();
    }


    public PopupOverlayBase GetPopup(PopupType type)
    {
        PopupOverlayBase popup;
        // Returns the first non-null inspector entry with the requested Type, or null. m_popups
        // must be assigned, and when a type appears twice the earlier entry wins.
        for (int i = 0; i < m_popups.Length; i++)
        {
            popup = m_popups[i];
            if (popup == null)
            {
                continue;
            }

            if (popup.Type != type)
            {
                continue;
            }

            return popup;
        }

        return null;
    }


    /// <summary>
    /// Example with a threshold of 3: a stored count of 1 plus 1 gives 2, which is saved, and
    /// nothing shows. A stored count of 2 plus 2 gives 4, which crosses the threshold, so 4 is
    /// stored, the shown flag is set and the notifications popup is queued. Once the flag is set,
    /// or when the stored count already met the threshold, later calls only reset the pending
    /// count.
    /// </summary>
    public void CheckNotificationsLogic(int numRegattasIncrements)
    {
        // Cleared before any early return so the same finished regattas are never counted twice.
        NumPendingFinishedRegattasForNotifs = 0;

        if (PlayerPrefs.GetInt(m_notificationsSetup.PlayerPrefsKeyPopupShown, 0) > 0)
        {
            return;
        }

        int numRegattas = PlayerPrefs.GetInt(m_notificationsSetup.PlayerPrefsKeyNumRegattas, 0);
        int newNumRegattas = numRegattas + numRegattasIncrements;

        int minNumRegattasRaced = m_notificationsSetup.MinNumRegattasBeforeShowingPopup;
        if (newNumRegattas < minNumRegattasRaced)
        {
            PlayerPrefs.SetInt(m_notificationsSetup.PlayerPrefsKeyNumRegattas, newNumRegattas);
            PlayerPrefs.Save();
            Debug.Log("Now <color=#0096ffff>" + newNumRegattas + "</color> regattas raced");
            return;
        }

        if (numRegattas < minNumRegattasRaced && newNumRegattas >= m_notificationsSetup.MinNumRegattasBeforeShowingPopup)
        {
            PlayerPrefs.SetInt(m_notificationsSetup.PlayerPrefsKeyNumRegattas, newNumRegattas);
            Debug.Log("Now <color=#0096ffff>" + newNumRegattas + "</color> regattas raced, notifications suggested");
        }
        else
        {
            Debug.Log("<color=#0096ffff>" + minNumRegattasRaced + "or more</color> regattas already raced");
            return;
        }

        PlayerPrefs.SetInt(m_notificationsSetup.PlayerPrefsKeyPopupShown, 1);
        PlayerPrefs.Save();
        ShowPopupNotifs();
    }
    #endregion


    #region Internal stuff
    private void _UpdatePopups()
    {
        // Both containers are switched on before the choice is made; the overall one is turned off
        // again only when no popup could be shown.
        m_overallContainer.SetActive(true);
        m_loadingContainer.SetActive(true);

        var priority = PopupPriority.High;

        PopupData p;
        PopupOverlayBase shownPopup = null;
        for (int iPriority = (int)priority; iPriority >= 0; iPriority--)
        {
            if (!m_shownPopups.TryGetValue((PopupPriority)iPriority, out p))
            {
                continue;
            }

            // The first request whose Show succeeds wins. Each lower request is hidden, which runs
            // its hide callback if it was visible, but it stays queued and is shown again once the
            // higher ones are gone.
            if (shownPopup == null)
            {
                if (p.Show())
                {
                    shownPopup = p.Popup;
                }
            }
            else
            {
                p.Hide();
            }
        }

        if (shownPopup == null)
        {
            m_overallContainer.SetActive(false);
            return;
        }

        // Each update starts another watcher; any still waiting are ended by StopAllCoroutines in
        // OnDisable.
        StartCoroutine(_HideLoadingWhenLoaded(shownPopup));
    }

    private IEnumerator _HideLoadingWhenLoaded(PopupOverlayBase popup)
    {
        if (popup == null)
        {
            yield break;
        }
        // If the popup is hidden before it reaches Showing, the loading container is left active.
        yield return new WaitUntil(() => popup.State != PopupState.Loading);

        if (popup.State == PopupState.Showing)
        {
            m_loadingContainer.SetActive(false);
        }
    }


    private IEnumerator _CheckNotificationsLogic(int numRegattasIncrements)
    {
        // Captures the PlayerManager once it exists, then waits for the lobby to finish loading
        // before the count is applied.
        yield return new WaitUntil(() => PlayerManager.Instance != null);
        var playerManager = PlayerManager.Instance;
        if (playerManager == null)
        {
            yield break;
        }

        yield return new WaitUntil(() => playerManager.IsLobbyLoaded);

        CheckNotificationsLogic(numRegattasIncrements);
    }
    #endregion
}
