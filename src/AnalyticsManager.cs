/*
 * Forwards game events to an analytics backend through the IAnalyticsPlatform interface: the user
 * id after authentication, language and player details as user data, level-ups, race results,
 * tutorial progress, camera usage and purchases. Awake clears the platform reference, and with
 * none set the component disables itself before subscribing to anything; most methods also check
 * for it and return early. Scene-scoped handlers are attached in OnSceneLoaded according to the
 * scene type and detached in OnSceneChange. Tutorial progress is stored in PlayerPrefs, so
 * completion and each step are reported once per device rather than once per session.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GameSparks.Api.Responses;
using GameSparks.Core;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
	public enum AnalyticsPlatform
	{
		DevToDev = 0,
		None = 1,
	}

	[SerializeField]
	private AnalyticsPlatform platform = AnalyticsPlatform.DevToDev;
	
	/// <summary>
	/// Backend that every report goes through; while it is null, each report is dropped before any
	/// work is done.
	/// </summary>
	private IAnalyticsPlatform analyticsPlatform = null;

    /// <summary>
    /// Keys under which user properties are stored on the platform.
    /// </summary>
    public struct AnalyticsUserDataNames
    {
        public const string userName = "userName";
        public const string language = "language";
        public const string eloPoints = "ELO";
    }

    public struct AnalyticsEventNames
    {
        public const string RaceEnd = "RaceEnd";
        public const string CameraViewUsage = "CameraViewUsage";
        public const string RealPayment = "RealPayment";
        public const string InAppPurchase = "InAppPurchase";
        public const string PrivateGame = "privateGame";
    }

    /// <summary>
    /// PlayerPrefs keys that carry tutorial reporting progress between sessions: a finished flag,
    /// and the highest step already reported.
    /// </summary>
    public struct AnalyticsPrefsNames
    {
        public const string TutoFinished = "AnalyticsTutoFinished";
        public const string TutoHigherStepDone = "AnalyticsTutoHigherStep";
    }

    /// <summary>
    /// Parameter keys for event payloads: RaceEnd uses challengeId, finalState and finalRank,
    /// CameraViewUsage uses value, and privateGame uses boatId and numPlayers.
    /// </summary>
    public struct AnalyticsParamNames
    {
        public const string challengeId = "challengeId";
        public const string finalState = "finalState";
        public const string finalRank = "finalRank";
        public const string raceTime = "raceTime";
        public const string commonValue = "value";

        //For reporting private race
        public const string boatId = "boatId";
        public const string numPlayers = "numPlayers";
    }

    public void Awake()
	{
		analyticsPlatform = null;

		// With no platform the component disables itself and returns before the subscriptions
		// below, so none of the event handlers are attached.
		if (analyticsPlatform == null) {
            this.enabled = false;

            return;
        }

        // Authentication and profile events are static on GameSparksManager, while the scene
        // events drive the attach and detach cycle of the gameplay, lobby and tutorial handlers.
        GameSparksManager.OnUserAuthenticated += OnUserAuthenticated;
        GameSparksManager.OnUserDetailsLoaded += OnUserDetailsLoaded;
        Singleton<GameManager>.Instance.SceneController.OnSceneLoaded += OnSceneLoaded;
        Singleton<GameManager>.Instance.SceneController.OnSceneChange += OnSceneChange;
		Singleton<TranslationManager>.Instance.LanguageChanged += OnLanguageChanged;
	}

    /// <summary>
    /// Attaches handlers by scene. Race results and early exits are attached only in a gameplay
    /// scene that has a network manager, level-ups only in the lobby, and tutorial events wherever
    /// a tutorial manager exists. OnSceneChange removes them again, which keeps repeated loads from
    /// stacking duplicate subscriptions as long as a change fires between loads.
    /// </summary>
    private void OnSceneLoaded()
    {
        if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene &&
            Singleton<NetworkManager>.Instance != null)
        {
            Singleton<NetworkManager>.Instance.OnChallengeLeftBeforeFinish += OnChallengeLeftBeforeFinish;
            Singleton<NetworkManager>.Instance.OnRaceSummaryReceived += OnRaceSummaryReceived;
        }

        if (Singleton<GameManager>.Instance.SceneController.IsInLobbyScene)
        {
            Singleton<PlayerManager>.Instance.OnPlayerLevelUp += OnLevelUp;
        }

        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.OnTutorialGlobalEvent += OnTutorialGlobalEvent;
            TutorialManager.Instance.StateMachine.SignalOnStateChanged += OnTutorialStateChanged;
        }
    }

    /// <summary>
    /// Detaches every scene-scoped handler without tracking which ones were attached; removing a C#
    /// delegate that was never added has no effect.
    /// </summary>
    private void OnSceneChange()
    {
        if (Singleton<PlayerManager>.Instance != null)
        {
            Singleton<PlayerManager>.Instance.OnPlayerLevelUp -= OnLevelUp;
        }

        if(Singleton<NetworkManager>.Instance != null)
        {
            Singleton<NetworkManager>.Instance.OnChallengeLeftBeforeFinish -= OnChallengeLeftBeforeFinish;
            Singleton<NetworkManager>.Instance.OnRaceSummaryReceived -= OnRaceSummaryReceived;
        }

        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.OnTutorialGlobalEvent -= OnTutorialGlobalEvent;
            TutorialManager.Instance.StateMachine.SignalOnStateChanged -= OnTutorialStateChanged;
        }
    }

    /// <summary>
    /// Unity does not call Start on a component that Awake disabled; the null check covers the case
    /// where the component runs without a platform.
    /// </summary>
    private void Start()
	{
		if (analyticsPlatform == null)
			return;

		analyticsPlatform.Initialize();
	}

	public void InitPushNotifications()
	{
	}

	/// <summary>
	/// Resolves a user id and hands it to the platform. With no response, the id is read from the
	/// GameSparks platform; with a response, the response's UserId is used only if it has no
	/// errors. For example, a null response together with an empty platform id reaches the else
	/// branch and only logs a warning.
	/// </summary>
	private void OnUserAuthenticated(AuthenticationResponse authResponse)
	{
		if (analyticsPlatform == null)
			return;

        string userId = null;
        // Collects the failure reasons, which are logged together when no id could be found.
        string logString = string.Empty;

        if (authResponse == null)
            userId = GS.GSPlatform.UserId;
        else
            logString += "\n GS.UserId isn't properly set";

        if (userId == null || userId == string.Empty)
        {
            if (authResponse != null && !authResponse.HasErrors)
                userId = authResponse.UserId;
            else
                logString += "\nError: authresponse incorrect";
        }

        // An id is accepted only if it is non-empty; the language is pushed right after so the
        // platform profile receives it once the id is set.
        if (userId != null && userId != string.Empty)
        {
            analyticsPlatform.SetUserId(userId);

            OnLanguageChanged();
        }
        else
        {
            Debug.LogWarning("AM: Init userID failed: " + logString);
        }
    }

    /// <summary>
    /// Prefers the code of the loaded translation language over the system language and upper-cases
    /// it, so a code fr is stored as FR.
    /// </summary>
    private void OnLanguageChanged()
    {
        if (analyticsPlatform == null)
            return;

        string language = Languages._GetSystemLanguage();
		if (Singleton<TranslationManager>.Instance != null && Singleton<TranslationManager>.Instance.IsCurrentLanguageLoaded)
        {
			language = Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode();
        }

        analyticsPlatform.SetUserData(AnalyticsUserDataNames.language, language.ToUpper());
    }

    /// <summary>
    /// Sets display name and ELO points in a single call; expects a non-null details object.
    /// </summary>
    private void OnUserDetailsLoaded(PlayerDetails playerDetails)
    {
        if (analyticsPlatform == null)
            return;

        analyticsPlatform.SetUserData(new Dictionary<string, object>
        {
            { AnalyticsUserDataNames.userName, playerDetails.DisplayName },
            { AnalyticsUserDataNames.eloPoints, playerDetails.elo.points }
        });
    }

    private void OnLevelUp(int newLevel)
    {
        if (analyticsPlatform == null)
            return;

        analyticsPlatform.LevelUp(newLevel, null);
    }

    /// <summary>
    /// Shared sender for RaceEnd, used by both the finished-race summary and the early-exit report.
    /// </summary>
    private void SendRaceEndEvent(Dictionary<string, object> parameters)
    {
        if (analyticsPlatform == null)
            return;

        analyticsPlatform.SendEvent(AnalyticsEventNames.RaceEnd, parameters);
    }

    /// <summary>
    /// Finds the local user's ranking in the summary; nothing is sent when there is no users
    /// manager, no local user, or no ranking for that id.
    /// </summary>
    private void OnRaceSummaryReceived(AlvaRen.Common.Protocol.RaceSummary summary)
    {
        if (analyticsPlatform == null)
            return;

        // get local ranking
        var usersMgr = Singleton<UsersManager>.Instance;
        var localUser = usersMgr != null ? Singleton<UsersManager>.Instance.LocalUser : null;

        if (localUser == null)
            return;

        var localRanking = summary.GetActorRankingById(localUser.Id);
        if (localRanking != null)
            StartCoroutine(_OnRaceSummaryReceived(localRanking));
    }

    /// <summary>
    /// Waits until the gameplay manager exists and its level config is loaded, because the
    /// challenge id comes from that config; WaitUntil re-checks every frame. The event then carries
    /// the challenge id, the ranking status as a string and the final rank.
    /// </summary>
    private IEnumerator _OnRaceSummaryReceived(AlvaRen.Common.Protocol.RaceSummary.ActorRanking localRanking)
    {
        yield return new WaitUntil(() =>
            Singleton<GameplayManager>.Instance != null
            && Singleton<GameplayManager>.Instance.LevelConfigLoaded);

        if(localRanking != null)
        {
            var parameters = new Dictionary<string, object>()
            {
                {AnalyticsParamNames.challengeId, Singleton<GameplayManager>.Instance.LevelConfig.Challenge.ID},
                {AnalyticsParamNames.finalState, localRanking.Status.ToString()},
                {AnalyticsParamNames.finalRank, localRanking.GetFinalRank()},
            };
            SendRaceEndEvent(parameters);
        }
    }

    /// <summary>
    /// Reports RaceEnd when the local player leaves a challenge before finishing. A missing user, a
    /// scene that is not gameplay, or a missing gameplay manager each logs an error and sends
    /// nothing.
    /// </summary>
    private void OnChallengeLeftBeforeFinish(int challengeId)
    {
        if (analyticsPlatform == null)
            return;

        var usersMgr = Singleton<UsersManager>.Instance;
        var localUser = usersMgr != null ? Singleton<UsersManager>.Instance.LocalUser : null;

        if (localUser == null)
        {
            Debug.LogError("[OnChallengeLeftBeforeFinish] No local user found");
            return;
        }

        var gameManager = Singleton<GameManager>.Instance;
        var sceneController = gameManager != null ? gameManager.SceneController : null;
        if (sceneController == null || !sceneController.IsInGameplayScene)
        {
            Debug.LogError("[OnChallengeLeftBeforeFinish] Scene controller not found or scene is not gameplay");
            return;
        }

        var gameplayManager = Singleton<GameplayManager>.Instance;
        if (gameplayManager == null)
        {
            Debug.LogError("[OnChallengeLeftBeforeFinish] Game manager not found");
            return;
        }
        // Leaving before the race has reached Racing is not reported; this comparison relies on
        // the declared order of RaceStateIDs.
        if (gameplayManager.RaceState < AlvaRen.Common.Protocol.RaceStateIDs.Racing)
        {
            return;
        }

        // One-letter state: Q when disqualified, N otherwise. It is sent as a char, unlike the
        // summary path, which sends a string.
        var status = localUser.UserRuleState == AlvaRen.Common.Protocol.UserStateIDs.Disqualified ? 'Q' : 'N';

        var parameters = new Dictionary<string, object>()
        {
            {AnalyticsParamNames.challengeId, challengeId},
            {AnalyticsParamNames.finalState, status}
        };
        SendRaceEndEvent(parameters);
    }

    /// <summary>
    /// Forwards global tutorial states until the persisted finished flag is set. The FINISH event
    /// itself is still sent, and the flag is written only afterwards, so later runs of the tutorial
    /// report nothing.
    /// </summary>
    private void OnTutorialGlobalEvent(TutorialGlobalState tutorialState)
    {
        if (analyticsPlatform == null)
            return;

        if (PlayerPrefs.GetInt(AnalyticsPrefsNames.TutoFinished, 0) == 1)
            return;

        analyticsPlatform.Tutorial(tutorialState);

        if (tutorialState == TutorialGlobalState.FINISH)
        {
            PlayerPrefs.SetInt(AnalyticsPrefsNames.TutoFinished, 1);
        }
    }

    /// <summary>
    /// Reports the launch tutorial's step numbers, each one at most once per device and only in
    /// increasing order.
    /// </summary>
    private void OnTutorialStateChanged(State prevState, State currState)
    {
        if (analyticsPlatform == null)
            return;

        StateTutoBase currTutoState = currState as StateTutoBase;
        if (currTutoState == null || !currTutoState.IsFromLaunchTutorial)
            return;

        if (PlayerPrefs.GetInt(AnalyticsPrefsNames.TutoFinished, 0) == 1)
            return;

        // Steps are one-based: index 0 reports step 1, while an index of -1 or below gives a step
        // of 0 or less and is skipped.
        int eventStep = currTutoState.Index + 1;
        if (eventStep <= 0)
            return;

        // Only steps above the highest stored one are sent. For example, with 3 stored, reaching
        // step 2 again is ignored, while step 4 is sent and stored.
        if (PlayerPrefs.GetInt(AnalyticsPrefsNames.TutoHigherStepDone, 0) >= eventStep)
            return;

        analyticsPlatform.Tutorial(eventStep);
        PlayerPrefs.SetInt(AnalyticsPrefsNames.TutoHigherStepDone, eventStep);
    }

    public void SendCameraViewUsage(CameraViewAnalytics.CameraViewUsage cameraViewUse)
    {
        if (analyticsPlatform == null)
            return;

        // Lower-cases the enum member name and drops its first character, so a name ABC would be
        // sent as bc.
        string textToSend = cameraViewUse.ToString().ToLower().Substring(1);

        var parameters = new Dictionary<string, object>()
        {
            {AnalyticsParamNames.commonValue, textToSend}
        };

        analyticsPlatform.SendEvent(AnalyticsEventNames.CameraViewUsage, parameters);
    }

    /// <summary>
    /// Forwards a Unity IAP product as a real payment: its transaction id, its localized price cast
    /// from decimal to float, the caller's short code as the item name, and the ISO currency code.
    /// A null product or null metadata is ignored.
    /// </summary>
    public void OnCreditsBought(Product product, string shortCode)
    {
		if (analyticsPlatform == null)
			return;

        if (product == null || product.metadata == null)
        {
            return;
        }

        OnCreditsBought(product.transactionID, (float)product.metadata.localizedPrice, shortCode, product.metadata.isoCurrencyCode);
    }

    public void OnCreditsBought(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
    {
		if (analyticsPlatform == null)
			return;

		analyticsPlatform.RealPayment(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode);
    }

    /// <summary>
    /// Reports a purchase paid in a virtual currency; both good types are sent by their enum names.
    /// </summary>
    public void OnOtherCurrencyBought(string purchaseId, VirtualGoodType purchaseType, int purchaseAmount, int purchasePrice, VirtualGoodType purchaseCurrency)
    {
		if (analyticsPlatform == null)
			return;

		analyticsPlatform.InAppPurchase(purchaseId, purchaseType.ToString(), purchaseAmount, purchasePrice, purchaseCurrency.ToString());
    }

    /// <summary>
    /// Logs and reports the start of a private race with the chosen boat and the player count.
    /// </summary>
    public void OnPrivateRaceStarted(int boatId, int numPlayers)
    {
		if (analyticsPlatform == null)
			return;

        Debug.LogFormat("Sending 'privateGame' with boat id : {0} and num players : {1}".ColorTo("7a92ff"), boatId, numPlayers);

        var prm = new Dictionary<string, object>()
        {
            { AnalyticsParamNames.boatId, boatId },
            { AnalyticsParamNames.numPlayers, numPlayers }
        };

        analyticsPlatform.SendEvent(AnalyticsEventNames.PrivateGame, prm);
    }

    /// <summary>
    /// The GameSparksManager events are static, so they are removed unconditionally; the others are
    /// removed only when their singleton still exists at teardown.
    /// </summary>
    public void OnDestroy()
    {
        GameSparksManager.OnUserAuthenticated -= OnUserAuthenticated;
        GameSparksManager.OnUserDetailsLoaded -= OnUserDetailsLoaded;

        if (Singleton<GameManager>.Instance != null)
        {
            Singleton<GameManager>.Instance.SceneController.OnSceneChange -= OnSceneChange;
        }

        if (Singleton<PlayerManager>.Instance != null)
        {
            Singleton<PlayerManager>.Instance.OnPlayerLevelUp -= OnLevelUp;
        }

        if (Singleton<TranslationManager>.Instance != null)
        {
            Singleton<TranslationManager>.Instance.LanguageChanged -= OnLanguageChanged;
        }
    }
}
