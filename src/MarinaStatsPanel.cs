/*
 * Starts the current boat's training challenge and relabels the training button. StartTraining
 * saves the selected boat id, sets up navigation helpers and asks the player manager for access to
 * the boat's training challenge. The response either shows an error popup chosen by error type,
 * registers a newly given boat and shows its unlock popup, or creates or joins a room. The Start
 * coroutine waits until a boat is current and starts training on its own when the player manager
 * flags a replay of the last race. The panel also toggles a help bubble.
 */
using Services.GameSparks;
using UnityEngine;
using TMPro;

/// <summary>
/// Marina stats panel.
/// </summary>
public class MarinaStatsPanel : MonoBehaviour
{
	#region INTERNALS
	[SerializeField]
	private Bubble	helpBubble;

    [Header("Training")]
    [SerializeField]
    private SpriteSwapButton trainingButton;
    [SerializeField]
    private TextMeshProUGUI recordLabel;

    /// <summary>
    /// Re-evaluated on every access, so it follows whichever boat the marina manager currently has
    /// selected.
    /// </summary>
    private BoatSetupData currentBoat
	{
		get
		{
            MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
			if (marinaManager == null)
				return null;

			MarinaBoatListManager.Data? currentBoatData = marinaManager.GetCurrentBoatData();
			if (currentBoatData == null)
				return null;

			return currentBoatData.Value.BoatSetup;
		}
	}
    #endregion

    #region PROPERTIES
    public bool IsShown { get; private set; }
	#endregion

	#region CALLBACKS
    public void StartTraining()
	{
		// Training is refused while no boat is selected or the boat is upgrading.
		if (currentBoat == null || currentBoat.IsUpgrading)
			return;
		// The selected boat id is saved to PlayerPrefs right away, before the access request is
		// sent.
		PlayerPrefs.SetInt("obraren.marina.boatIdSelected", currentBoat.BoatId);
        PlayerPrefs.Save();

        //Init NavHelpers
        Singleton<NavigationHelpManager>.Instance.InitHelpers(NavHelpType.ALL);

        Singleton<PlayerManager>.Instance.GetChallengeAccess(
			currentBoat.TrainingChallengeId,
            string.Empty,
			_OnChallengeAccessResponse
		);
	}

    private void _OnChallengeAccessResponse(ResponseGetRoomAccessConfirmation accessResponse)
    {
        TranslationManager translationManager = Singleton<TranslationManager>.Instance;
        // Any error takes the popup branch: the locked and password errors show the server's error
        // message as details, the in-room and race-over errors show nothing, and any other error
        // shows a generic popup.
        if (accessResponse.HasRCError || accessResponse.HasGSErrors)
        {
            if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR101)
            {
                if (translationManager != null)
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show(
                        translationManager.Get("error_challenge_locked_title", defaultValue: "Locked"),
                        accessResponse.RCError.Message,
                        translationManager.Get("error_generic_try_again_later", defaultValue: "Please try again later"));
                }
                else
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show("Locked", "The race is locked", "Please try again later");
                }
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR102)
            {
                if (translationManager != null)
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show(
                        translationManager.Get("error_challenge_password_title", defaultValue: "Password failed"),
                        accessResponse.RCError.Message,
                        translationManager.Get("error_generic_try_again", defaultValue: "Please try again"));
                }
                else
                {
                    Singleton<SimpleTextPopupDialog>.Instance.Show("Password failed", "Wrong password", "Please try again");
                }
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR107)
            {
                // Already in a room
            }
            else if (accessResponse.RCError.Type == GameSparksResponseError.TypeSub.ERR108)
            {
                // Race is over
            }
            else
            {
                // The server's error text is preferred as details; otherwise a translated generic
                // server message is used.
                bool hasErrorServerMessage = (accessResponse.errorMessage != null && accessResponse.errorMessage.Length > 0);
                string title = translationManager != null ? translationManager.Get("error_generic_title", defaultValue: "Error") : "Error";
                string details = hasErrorServerMessage ? accessResponse.errorMessage : (translationManager != null ? translationManager.Get("error_generic_server", defaultValue: "A server error occurred") : "A server error occurred");
                string subDetails = translationManager != null ? translationManager.Get("error_generic_try_again_later", defaultValue: "Please try again later") : "Please try again later";
                Singleton<SimpleTextPopupDialog>.Instance.Show(title, details, subDetails);
            }
        }
        else
        {
            // A boat given by the challenge is passed to the decorations and boats list managers
            // before any room is joined.
            if (accessResponse.givenBoat != null)
            {
                BoatsDecorationsManager bdm =  Singleton<BoatsDecorationsManager>.Instance;
                if (bdm != null)
                {
                    bdm.OnNewBoat(accessResponse);
                }

                //Add the new boat to the list
                BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
                BoatSetupData newBoat = boatsListManager != null ? boatsListManager.OnNewBoat(accessResponse.givenBoat) : null;

                // Pop up for boat unlock
                LobbyPopupsOverlayManager popupsManager;
                // When the new boat is valid and the popup overlay exists, the pontoon is
                // refreshed, the scene fades out and the new-boat popup is shown; no room is
                // joined on this path.
                if (newBoat != null && newBoat.IsValid && (popupsManager = LobbyPopupsOverlayManager.Instance) != null)
                {
                    Singleton<MarinaManager>.Instance.RefreshCurrentPontoon(true);
                    Singleton<GameManager>.Instance.SceneController.FadeOut(0, true);
                    //Open new boat popup
                    popupsManager.ShowPopupNewBoat(newBoat);
                }
                else
                {
                    _TryCreateOrJoinRoom();
                }
            }
            else
            {
                _TryCreateOrJoinRoom();
            }
        }
    }

	private void _TryCreateOrJoinRoom()
    {
        TranslationManager translationManager = Singleton<TranslationManager>.Instance;

        // A failed create-or-join fades the scene out and shows a generic error popup; success
        // fades the scene in.
        if (!Singleton<NetworkManager>.Instance.CreateOrJoinRoom(currentBoat.TrainingChallengeId, 1))
        {
            Singleton<GameManager>.Instance.SceneController.FadeOut();

            string title = translationManager.Get("error_generic_title", defaultValue: "Error");
            string details = translationManager.Get("error_generic_server", defaultValue: "A server error occurred");
            string subDetails = translationManager.Get("error_generic_try_again_later", defaultValue: "Please try again later");
            Singleton<SimpleTextPopupDialog>.Instance.Show(title, details, subDetails);
        }
        else
        {
            Singleton<GameManager>.Instance.SceneController.FadeIn();
        }
    }

    private System.Collections.IEnumerator Start()
	{
        IsShown = false;

		// Waits because the current boat may not be known yet when the panel first starts.
		yield return new WaitUntil(() => currentBoat != null);

		// The last challenge id is used only as a nonzero flag; the replay flag is cleared before
		// training starts, so the auto-start happens once.
		int lastChallengeId = Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.ReplayLastRace ? Singleton<PlayerManager>.Instance.LastChallengeId : 0;
		if (lastChallengeId != 0)
		{
			Singleton<PlayerManager>.Instance.ReplayLastRace = false;
			StartTraining();
        }
    }

    private void OnEnable()
    {
        // The training button label switches between two translation keys on enable and disable,
        // and only while a boat is selected.
        if (currentBoat != null && trainingButton.GetComponentInChildren<TextMeshProUGUI>())
            trainingButton.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<TranslationManager>.Instance.Get("tutorial");
    }

    private void OnDisable()
    {
        if (currentBoat != null && trainingButton.GetComponentInChildren<TextMeshProUGUI>())
            trainingButton.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<TranslationManager>.Instance.Get("Deblocage");
        IsShown = false;
    }

    private void Update()
    {
    }
    #endregion

    #region PUBLIC METHODS
    public void Reset()
	{
	}

	public void Hide()
	{
		IsShown = false;
	}
	#endregion

	#region HELPER METHODS
	/// <summary>
	/// Toggles: a showing bubble is hidden, otherwise it is shown with the translated marina help
	/// text.
	/// </summary>
	public void ShowHelpBubble()
	{
		if (helpBubble == null)
			return;
		if (helpBubble.IsShowing)
			helpBubble.Hide();
		else
			_ShowHelpBubble();
	}

	private void _ShowHelpBubble()
	{
		helpBubble.Show(
			string.Empty,
			Singleton<TranslationManager>.Instance.Get("helpMarina"),
			null
		);
	}
	#endregion
}
