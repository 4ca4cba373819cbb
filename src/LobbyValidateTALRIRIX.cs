/*
 * Gates a play action behind two checks: the player must be registered, and the player details
 * must carry the compliance flag. Show stores a callback, hides the race displayer, wires the
 * connect and profile buttons, reads both states into toggles, subscribes to guest-status changes
 * and fills the season label. The play button is interactable only while both toggles are on.
 * ValidateTALRIRIX reads both states again and, only when both pass, hides the panel and runs the
 * stored callback. Each Show should be matched by a Hide so the guest-status subscription is
 * released.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Lobby component used to display the panel used for managing the TALRIRIX in the Menu(s).
/// </summary>
public class LobbyValidateTALRIRIX : MonoBehaviour
{
    #region Properties

    #region Challenge Display

    [Header("Challenge Display")]
    [SerializeField] private LobbyMenuRace m_raceEventDisplayer;

    /// <summary>
    ///  The LobbyMenuScreen.RaceInfo needed for our race state.
    /// </summary>
    private LobbyMenuScreen.RaceInfo m_raceInfos;

	/// <summary>
	/// Race event displayer accessor.
	/// </summary>
	public LobbyMenuRace RaceDisplayer
    {
        // Every read first prefers the displayer from LobbyMenuInfoManager and caches it in the
        // field. If that returns nothing, the serialized field is used, and null comes back when
        // both are missing.
        get
        {
            if (LobbyMenuInfoManager.GetPublicEventDisplayer())
                m_raceEventDisplayer = LobbyMenuInfoManager.GetPublicEventDisplayer();
            if (m_raceEventDisplayer)
                return m_raceEventDisplayer;
            return null;
        }
    }

    #endregion

    #region Buttons

    [Header("Buttons")]
    [SerializeField] private Button closeButton;
    [SerializeField] private Button playButton;

    #endregion

    #region Connection

    [Header("Connection")]
    [SerializeField] private Toggle m_toggleConnection;
    [SerializeField] private SpriteSwapButton m_btnConnection;

    #endregion

    #region Profile

    [Header("Profile")]
    [SerializeField] private Toggle m_toggleProfile;
    [SerializeField] private SpriteSwapButton m_btnProfile;

    #endregion

    #region Misc

    [Header("Misc")]
    [SerializeField] private TextMeshProUGUI m_labelSeason;

    #endregion

    #endregion

    #region Private Attributes

    /// <summary>
    /// Set by Show and invoked by ValidateTALRIRIX, so Show must run before a validation whose
    /// checks both pass.
    /// </summary>
    private Action _myCallback;

    #endregion

    #region Public Functions

    /// <summary>
    /// The user just pressed the TALRIRIX Button,
    /// Show this panel, to ask him to confirm if everything is Completed !
    ///
    /// Also Update the InfoPanel if present.
    /// </summary>
    public void Show(Action callback)
    {
        gameObject.SetActive(true);
        _myCallback = callback;

        if (RaceDisplayer)
        {
            RaceDisplayer.gameObject.SetActive(false);
            RaceDisplayer.InfoButton = closeButton;
        }

        // Clearing before adding keeps repeated Show calls from stacking duplicate click handlers.
        m_btnConnection.Button.onClick.RemoveAllListeners();
        m_btnConnection.Button.onClick.AddListener(_OnClickConnect);

        m_btnProfile.Button.onClick.RemoveAllListeners();
        m_btnProfile.Button.onClick.AddListener(_OnClickProfile);

        // Connection is read before profile because the profile button's enabled state depends on
        // the connection toggle. Passing false defers the play-button check to the single call at
        // the end.
        _UpdateToggleConnection(false);
        _UpdateToggleTalririx(false);

        // Removed again in Hide; while shown, login or logout updates the toggles live.
        PlayerManager.Instance.onIsGuestChanged += _OnConnectionStatusChanged;

        _SetTALRIRIXSeasonLabel();
        _CheckIfInteractable();
    }

    public void Hide()
    {
        PlayerManager.Instance.onIsGuestChanged -= _OnConnectionStatusChanged;

        gameObject.SetActive(false);
    }

    public void ValidateTALRIRIX()
    {
        // Both states are read again so the decision uses current data rather than what was read
        // when the panel opened.
        _UpdateToggleTalririx(false);
        _UpdateToggleConnection(false);
        _CheckIfInteractable();

        // If either check fails, the callback is not called and the panel stays open.
        if (!m_toggleProfile.isOn || !m_toggleConnection.isOn)
            return;

        //manage TALRIRIX
        playButton.interactable = false;
        // Hide runs first so the status handler is detached and the panel is inactive before the
        // callback acts.
        Hide();
        _myCallback();
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// This parameterless form fits an Action, so it can be handed to ScreenRegister.Open, and it
    /// always re-checks the play button.
    /// </summary>
    private void _UpdateToggleTalririx()
    {
        _UpdateToggleTalririx(true);    
    }

    private void _UpdateToggleTalririx(bool shouldCheckPlayButton)
    {
        // The toggle is on only when the manager, the player details and the flag all exist and
        // are true; any null yields off.
        m_toggleProfile.isOn = GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null && GameSparksManager.Instance.playerDetails.IsTALRIRIXCompliant;
        // The profile button is clickable only for a registered player who is not yet compliant; a
        // guest never gets it.
        m_btnProfile.IsEnabled = !m_toggleProfile.isOn && m_toggleConnection.isOn;

        if (shouldCheckPlayButton)
            _CheckIfInteractable();
    }

    private void _UpdateToggleConnection(bool shouldCheckPlayButton = true)
    {
        m_toggleConnection.isOn = GameSparksManager.Instance != null && GameSparksManager.Instance.IsPlayerRegistered;
        m_btnConnection.IsEnabled = !m_toggleConnection.isOn;

        if (shouldCheckPlayButton)
            _CheckIfInteractable();
    }

    /// <summary>
    /// This handler trusts the isGuest argument instead of querying the manager. It then refreshes
    /// the profile toggle, which reads this new connection value and re-checks the play button.
    /// </summary>
    private void _OnConnectionStatusChanged(bool isGuest)
    {
        m_toggleConnection.isOn = !isGuest;
        m_btnConnection.IsEnabled = isGuest;

        _UpdateToggleTalririx();
    }

    private void _CheckIfInteractable()
    {
        if (m_toggleProfile.isOn && m_toggleConnection.isOn)
            playButton.interactable = true;
        else
            playButton.interactable = false;
    }

    /// <summary>
    /// <see cref="Button"/>'s onClick callback.<br/>
    /// Display the GS login menu screen.
    /// </summary>
    private void _OnClickConnect()
    {
        GSLoginMenuSingleton.Instance.ShowDefaultScreen();
    }

    /// <summary>
    /// <see cref="Button"/>'s onClick callback.<br/>
    /// Display the Profile menu's registration form.
    /// </summary>
    private void _OnClickProfile()
    {
        // Without a registration screen instance the click does nothing. The refresh method is
        // passed so the toggle and play button can update when the screen calls back.
        if (ScreenRegister.Instance != null)
            ScreenRegister.Instance.Open(ScreenRegister.Mode.TALRIRIX, _UpdateToggleTalririx);
    }

    private void _SetTALRIRIXSeasonLabel()
    {
        // The label is cleared first, so any early return below leaves it empty rather than stale.
        m_labelSeason.text = null;

        GameManager gameManager = GameManager.Instance;
        if (gameManager == null)
            return;

        Services.GameSparks.ResponseServerSettings serverSettingsResponse = gameManager.ServerSettingsResponse;
        if (serverSettingsResponse == null)
            return;

        SerializableServerSettings currentServerSettings = serverSettingsResponse.serverSettings;
        if (currentServerSettings == null)
            return;

        int season = currentServerSettings.talririxCurrentSeason;
        // A season of zero or less leaves the label empty.
        if (season <= 0)
            return;

        TranslationManager translationManager = TranslationManager.Instance;
        // With a translation manager, "Season {0}" is the default it is given; without one the
        // text is built directly, e.g. season 3 gives "Season 3".
        m_labelSeason.text = translationManager != null ? translationManager.Get("talririx_season", season.ToString(), "Season {0}") : $"Season {season}";
    }

    #endregion
}
