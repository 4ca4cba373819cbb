/*
 * Screen that lets the player create a private race with a chosen boat and access code, or join
 * one by code. On the first Open the _Init coroutine loads one icon per boat into the dropdown and
 * then calls Open again through _OnInit. Update keeps both codes lower-cased and trimmed and
 * enables each validation button, and Enter triggers CreateRace or JoinRace. Each GameSparks reply
 * is checked and stored in a RaceData, may show a new-boat popup, then opens the race options
 * screen, whose callback creates or joins the network room and starts a timeout. Close and _Reset
 * bump m_requestId, so late replies to older requests are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AlvaRen.Common.Audio;
using AlvaRen.Common.Extensions;

/// <summary>
/// Screen of private race (join or create one)
/// </summary>
public class PrivateRaceScreen : MonoBehaviour
{
    #region Private inner class

    /// <summary>
    /// Data of the race
    /// </summary>
    private class RaceData
    {
        #region Public properties

        /// <summary>
        /// Race id (room name)
        /// </summary>
        public string RoomName;

        /// <summary>
        /// Race owner id
        /// </summary>
        public string OwnerId;

        /// <summary>
        /// Race free helps dictionary
        /// </summary>
        public Dictionary<string, bool> FreeHelps;

        /// <summary>
        /// Race challenge id
        /// </summary>
        public int ChallengeId = -1;

        #endregion //Public properties

        #region Public methods

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // -1 is the value every validity check treats as "no challenge", since they reject any
            // id below zero; both requests reset their data before sending, so a failed reply
            // leaves no room name from an earlier attempt.
            ChallengeId = -1;
            RoomName = null;
            FreeHelps = null;
            OwnerId = null;
        }

        #endregion //Public methods
    }

    #endregion //Private inner class

    #region Private consts

    /// <summary>
    /// The minimum number of access code's characters
    /// </summary>
    private const int MinAccessCodeNumChars = 4;

    #endregion //Private consts

    #region Serialize fields

    /// <summary>
    /// The overall container is toggled only by Open and Close; the panel (tabs) and the loading
    /// container swap while a request or connection is pending, and the inner container is hidden
    /// while the race options screen is shown.
    /// </summary>
    [Header("Containers")]
    [SerializeField]
    private GameObject m_overallContainer;

    [SerializeField]
    private GameObject m_innerContainer;

    [SerializeField]
    private GameObject m_loadingContainer;

    [SerializeField]
    private GameObject m_panelContainer;

    [SerializeField]
    private GameObject m_buttonCancelContainer;

    /// <summary>
    /// The join code is read on validation and lower-cased; the error label is cleared by
    /// _CheckJoinRace whenever the code text changes.
    /// </summary>
    [Header("Join")]
    [SerializeField]
    private TMP_InputField m_joinInputCode;

    [SerializeField]
    private SpriteSwapButton m_joinValidationButton;

    [SerializeField]
    private TextMeshProUGUI m_joinLabelError;

    /// <summary>
    /// The dropdown's caption text is used in CreateRace to look up the boat setup; its options are
    /// filled by _Init with the boat names.
    /// </summary>
    [Header("Create")]
    [SerializeField]
    private TMP_Dropdown m_createDropdownBoats;

    [SerializeField]
    private TMP_InputField m_createInputCode;

    [SerializeField]
    private SpriteSwapButton m_createValidationButton;

    [SerializeField]
    private TextMeshProUGUI m_createLabelError;

    /// <summary>
    /// m_raceOptionsScreen may be left unassigned for _ShowRaceOptionsScreen, which then calls its
    /// continuation directly.
    /// </summary>
    [Header("Screens")]
    [SerializeField]
    private LobbyMenuScreen m_lobbyMenuScreen;

    [SerializeField]
    private LobbyRaceAssistances m_raceOptionsScreen;

    [Header("Buttons")]
    [SerializeField]
    private SpriteSwapButton m_buttonCancel;

    [SerializeField]
    private SpriteSwapButton m_buttonClose;

    /// <summary>
    /// Tab 0 is forced on Close once the screen is initialised.
    /// </summary>
    [Header("Misc")]
    [SerializeField]
    private TogglesGroup m_panelTabs;

    [SerializeField]
    private TextMeshProUGUI m_loadingLabel;

    #endregion //Serialize fields

    #region Private properties

    /// <summary>
    /// Previous string of the join code
    /// </summary>
    private string m_prevInputCodeJoinStr;

    /// <summary>
    /// Previous string of the create code
    /// </summary>
    private string m_prevInputCodeCreateStr;

    /// <summary>
    /// Flag indicating whether or not the screen is init
    /// </summary>
    private bool m_isInit;

    #endregion //Private properties

    #region Private members

    /// <summary>
    /// Data of the race to create
    /// </summary>
    private readonly RaceData m_raceDataCreate = new RaceData();

    /// <summary>
    /// Data of the race to join
    /// </summary>
    private readonly RaceData m_raceDataJoin = new RaceData();

    /// <summary>
    /// Id of the current create or join request
    /// </summary>
    private int m_requestId;

    /// <summary>
    /// Empty colors for 32*32 texture
    /// </summary>
    private static Color[] m_emptyTex32Colors = new Color[1024];

    #endregion //Private members

    #region Private methods

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // empty texture colors
        int size = m_emptyTex32Colors.Length;
        // White with zero alpha; the 1024 entries cover the 32*32 fallback icon used when a boat
        // texture fails to load.
        Color transparentColor = new Color(1f, 1f, 1f, 0f);
        for (int i = 0; i < size; ++i)
        {
            m_emptyTex32Colors[i] = transparentColor;
        }

        // listeners
        m_createValidationButton.Button.onClick.AddListener(CreateRace);
        // Validation buttons and the Enter key both end in the same CreateRace or JoinRace, which
        // recheck the code themselves.
        m_joinValidationButton.Button.onClick.AddListener(JoinRace);
        // The cancel button is shown only while a request or connection is pending, through
        // m_buttonCancelContainer.
        m_buttonCancel.Button.onClick.AddListener(CancelRace);

        // Starts hidden; m_isInit is still false here, so Close skips the tab selection.
        Close();
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        // Nothing runs until _Init has filled the dropdown and _OnInit set m_isInit.
        if (!m_isInit)
        {
            return;
        }

        // input accesses
        _CheckJoinRace();
        // Run every frame so pasted or typed text is normalised at once and the validation buttons
        // follow the code length.
        _CheckCreateRace();

        // validation
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            // Create is preferred when both buttons qualify; isActiveAndEnabled is false for a
            // button whose object is inactive in the hierarchy, so a hidden tab's button is not
            // triggered.
            if (m_createValidationButton.isActiveAndEnabled && m_createValidationButton.IsEnabled)
            {
                CreateRace();
            }
            else if (m_joinValidationButton.isActiveAndEnabled && m_joinValidationButton.IsEnabled)
            {
                JoinRace();
            }
        }
    }

    #endregion //Private methods

    #region Public methods

    /// <summary>
    /// Open
    /// </summary>
    public void Open()
    {
        // Stops a pending _Init or join coroutine and any timeout Invoke; when reached from
        // _OnInit at the end of _Init nothing of that coroutine remains to run.
        StopAllCoroutines();
        CancelInvoke();

        // containers
        m_overallContainer.SetActive(true);
        m_innerContainer.SetActive(true);
        m_loadingContainer.SetActive(false);

        // hide more infos panel
        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.gameObject.SetActive(false);
        }

        // First open shows only the loading view with no cancel button; _Init then calls
        // _OnInit(true), which calls Open again and takes the else branch.
        if (!m_isInit)
        {
            // init
            m_loadingLabel.text = null;
            m_buttonCancelContainer.SetActive(false);
            m_loadingContainer.SetActive(true);
            StartCoroutine(_Init());
        }
        else
        {
            // data already loaded
            m_panelContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Close
    /// </summary>
    public void Close()
    {
        // Close also invalidates pending replies: m_requestId is compared inside the request
        // callbacks.
        StopAllCoroutines();
        CancelInvoke();
        ++m_requestId;

        // containers
        m_overallContainer.SetActive(false);
        m_loadingContainer.SetActive(false);
        // The loading label itself is re-enabled so the next loading view shows its text.
        m_loadingLabel.gameObject.SetActive(true);
        m_innerContainer.SetActive(false);

        // reset input texts
        m_joinInputCode.text = null;
        m_createInputCode.text = null;
        m_joinLabelError.text = null;
        m_createLabelError.text = null;
        m_loadingLabel.text = null;

        // create tab
        m_createDropdownBoats.value = 0;
        // With the code now empty, numChars is 0, below 4, so the create button is disabled and
        // the stored previous string follows the cleared text.
        _CheckCreateRace();

        // join tab
        _CheckJoinRace();

        // buttons
        m_buttonClose.IsEnabled = true;
        m_buttonCancel.gameObject.SetActive(true);
        m_buttonCancelContainer.SetActive(false);

        // Skipped on the Close from Awake and after a failed init.
        if (m_isInit)
        {
            // tab selection
            m_panelTabs.ForceSelection(0);
        }

        // panel
        m_panelContainer.SetActive(false);

        // race options screen
        _HideRaceOptionsScreen(true);
    }

    /// <summary>
    /// Create race
    /// </summary>
    public void CreateRace()
    {
        // clear error messages
        m_joinLabelError.text = null;
        // Both tabs' errors are cleared so a message from the other tab does not stay visible.
        m_createLabelError.text = null;

        // Cleared before the button check so an early return still leaves no data from a previous
        // request.
        m_raceDataCreate.Reset();

        // buttons
        _CheckCreateRace();

        // The button state is recomputed from the current text, so a direct call or Enter with a
        // 3-character code such as "abc" stops here.
        if (!m_createValidationButton.IsEnabled)
        {
            return;
        }

        // Manager checks only log and return, leaving the panel as it is.
        BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
        if (boatsListManager == null)
        {
            Debug.LogError(string.Format("[Create] Boats list manager not found").ColorTo("d8150a"), this);
            return;
        }

        GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
        if (gameSparksManager == null)
        {
            Debug.LogError(string.Format("[Create] GameSparks manager not found").ColorTo("d8150a"), this);
            return;
        }

        // room name
        string roomName = m_createDropdownBoats.captionText.text;
        // The caption is the selected option's text, which _Init set to the boat's Name.
        BoatSetupData boatSetupData = boatsListManager.GetBoatSetupData(roomName);
        if (boatSetupData == null)
        {
            Debug.LogErrorFormat(this, "[Create] Boats '{0}' not found".ColorTo("d8150a"), roomName);
            return;
        }

        // Already lower-cased and trimmed by _CheckCreateRace just above.
        string accessCode = m_createInputCode.text.ToLower();
        Debug.LogFormat("[Create] Trying to create private race with boat id : '{0}'".ColorTo("7a92ff"), boatSetupData.BoatId);

        // containers
        m_buttonCancelContainer.SetActive(true);
        // Switch to the loading view with the cancel button and block Close until a reply, timeout
        // or cancel.
        m_loadingLabel.text = null;
        m_panelContainer.SetActive(false);
        m_loadingContainer.SetActive(true);
        m_buttonClose.IsEnabled = false;

        // One handler is passed for all three callbacks, so success and both failure paths all go
        // through _OnRaceCreated and its checks, unless the request was cancelled since.
        int requestId = ++m_requestId;
        // The id is captured per request; Close, _Reset or a newer request increments the field,
        // so for example a reply to request 5 arriving after a cancel (field now 6) is dropped.
        System.Action<ResponsePrivateRaceStart> onRaceCreated = r => { if (requestId == m_requestId) _OnRaceCreated(r); };
        gameSparksManager.PrivateRaceCreate(onRaceCreated, accessCode, boatSetupData.BoatId, onRaceCreated, onRaceCreated);
    }

    /// <summary>
    /// Join race
    /// </summary>
    public void JoinRace()
    {
        // clear error messages
        m_joinLabelError.text = null;
        m_createLabelError.text = null;

        m_raceDataJoin.Reset();

        // buttons
        _CheckJoinRace();

        // Same length rule as create: fewer than 4 characters after trimming returns here.
        if (!m_joinValidationButton.IsEnabled)
        {
            return;
        }

        GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
        if (gameSparksManager == null)
        {
            Debug.LogError(string.Format("[Join] GameSparks manager not found").ColorTo("d8150a"), this);
            return;
        }

        // Sent lower-cased so codes typed in any case match the created race.
        string accessCode = m_joinInputCode.text.ToLower();
        Debug.Log("[Join] Trying to join private race with access code".ColorTo("7a92ff"));

        // containers
        m_buttonCancelContainer.SetActive(true);
        m_loadingLabel.text = null;
        m_panelContainer.SetActive(false);
        m_loadingContainer.SetActive(true);
        m_buttonClose.IsEnabled = false;

        int requestId = ++m_requestId;
        // Same request-id guard as CreateRace, one handler for the success and both failure
        // callbacks.
        System.Action<ResponsePrivateRaceJoin> onRaceJoined = r => { if (requestId == m_requestId) _OnRaceJoined(r); };
        gameSparksManager.PrivateRaceJoin(onRaceJoined, accessCode, onRaceJoined, onRaceJoined);
    }

    /// <summary>
    /// Cancel race
    /// </summary>
    public void CancelRace()
    {
        // Stops any network join in progress, then _Reset stops this screen's coroutines and
        // timeouts and drops pending replies.
        if (Singleton<NetworkManager>.Instance != null)
        {
            Singleton<NetworkManager>.Instance.CancelJoinRoom();
        }

        _Reset();
    }

    #endregion //Public methods

    #region Private methods

    /// <summary>
    /// Init
    /// </summary>
    private IEnumerator _Init()
    {
        // Shared with the load callback; set back to null per boat so WaitUntil waits for that
        // boat's own icon.
        Sprite sprite;

        // boats dropdown
        m_createDropdownBoats.ClearOptions();

        // get all boats
        BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
        // Failure goes to _OnInit(false), which closes the screen with m_isInit false, so the next
        // Open retries _Init.
        if (boatsListManager == null)
        {
            Debug.LogError("Boats list manager not found".ColorTo("ff4411"), this);
            _OnInit(false);
            yield break;
        }

        List<BoatSetupData> allBoatSetups = boatsListManager.Boats;
        // A null list counts as zero boats and ends in the "no proper boat" error below.
        int numBoats = allBoatSetups != null ? allBoatSetups.Count : 0;

        List<TMP_Dropdown.OptionData> boatsOptionData = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < numBoats; i++)
        {
            BoatSetupData boatSetup = allBoatSetups[i];
            string unityTag;
            // The tag is read once inside the condition; entries with no tag are skipped and get
            // no dropdown option.
            if (boatSetup == null || string.IsNullOrEmpty(unityTag = boatSetup.UnityTag))
            {
                // boat data not valid
                continue;
            }

            // sprite
            sprite = null;
            // The bundle name is built from the boat's tag; a null texture from the callback is
            // replaced, so the wait below always ends once the callback runs.
            Singleton<BundleManager>.Instance.LoadTexture2D("vrships-" + unityTag, "icon", tex =>
            {
                if (tex == null)
                {
                    // 32*32 matches the 1024 transparent colors prepared in Awake.
                    tex = new Texture2D(32, 32);
                    tex.SetPixels(m_emptyTex32Colors);
                }

                // Uses the whole texture, a centred pivot and 1 pixel per unit.
                sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(.5f, .5f), 1f);
            }, true);

            // wait until sprite is loaded
            yield return new WaitUntil(() => sprite != null);

            // add boat
            boatsOptionData.Add(new TMP_Dropdown.OptionData(boatSetup.Name, sprite));
        }

        // Reached when every entry was null or had no tag.
        if (boatsOptionData.Count == 0)
        {
            Debug.LogError("No proper boat found in boats list manager not found".ColorTo("d8150a"), this);
            _OnInit(false);
            yield break;
        }

        // add all boats data
        m_createDropdownBoats.AddOptions(boatsOptionData);

        // Options are added in one call after all icons are loaded.
        _OnInit(true);
    }

    /// <summary>
    /// Event on init done
    /// </summary>
    /// <param name="success"></param>
    private void _OnInit(bool success)
    {
        // Set before Open or Close so Open takes the already-loaded branch and Close selects tab
        // 0.
        m_isInit = success;

        if (!success)
        {
            // Leaves m_isInit false, so a later Open starts _Init again.
            Close();
            return;
        }

        Open();
    }

    /// <summary>
    /// Event on race created
    /// </summary>
    /// <param name="response"></param>
    private void _OnRaceCreated(ResponsePrivateRaceStart response)
    {
        // A null reply resets the screen to the panel through _OnError.
        if (response == null)
        {
            _OnError("[_OnRaceCreated] invalid response");
            return;
        }

        // _OnError runs first because _Reset clears both error labels; the specific message is
        // written after, otherwise it would be erased.
        if (!response.IsValid || response.HasError)
        {
            _OnError();

            if (response.HasRCError)
            {
                _HandleCreateOrJoinError(response.RCError.Type, true);
            }

            return;
        }

        // Copied before checking so _DoAccessPrivateRoom reads them later from m_raceDataCreate.
        m_raceDataCreate.ChallengeId = response.ChallengeId;
        m_raceDataCreate.RoomName = response.RaceId;
        m_raceDataCreate.OwnerId = response.OwnerId;

        // A reply counts as usable only with a challenge id of 0 or more and a non-empty race id.
        if (m_raceDataCreate.ChallengeId < 0 || string.IsNullOrEmpty(m_raceDataCreate.RoomName))
        {
            _OnError(string.Format("[_OnRaceCreated] invalid race data (challenge id : {0}, room name : {1})", m_raceDataCreate.ChallengeId, m_raceDataCreate.RoomName));
            return;
        }

        // Continues to the boat handling and the race options screen.
        _OnCreatedRaceAccess(response);
    }

    /// <summary>
    /// Event on race joined
    /// </summary>
    /// <param name="response"></param>
    private void _OnRaceJoined(ResponsePrivateRaceJoin response)
    {
        // Same checks as _OnRaceCreated, writing into m_raceDataJoin and the join tab's label.
        if (response == null)
        {
            _OnError("[_OnRaceJoined] invalid response");
            return;
        }

        if (!response.IsValid || response.HasError)
        {
            // Reset first, then the error text, as in _OnRaceCreated.
            _OnError();

            if (response.HasRCError)
            {
                _HandleCreateOrJoinError(response.RCError.Type, false);
            }

            return;
        }

        m_raceDataJoin.ChallengeId = response.ChallengeId;
        m_raceDataJoin.RoomName = response.RaceId;
        m_raceDataJoin.OwnerId = response.OwnerId;

        // Same validity rule as for a created race.
        if (m_raceDataJoin.ChallengeId < 0 || string.IsNullOrEmpty(m_raceDataJoin.RoomName))
        {
            _OnError(string.Format("[_OnRaceJoined] invalid race data (challenge id : {0}, room name : {1})", m_raceDataJoin.ChallengeId, m_raceDataJoin.RoomName));
            return;
        }

        _OnJoinedRaceAccess(response);
    }

    /// <summary>
    /// Handle create and join errors
    /// </summary>
    /// <param name="errorType"></param>
    /// <param name="isCreate"></param>
    private void _HandleCreateOrJoinError(GameSparksResponseError.TypeSub errorType, bool isCreate)
    {
        // Every branch writes to the tab that made the request; error types not listed here leave
        // both labels empty after _OnError.
        if (errorType == GameSparksResponseError.TypeSub.ERR108)
        {
            // the player's boat is updating
            TranslationManager translationManager = Singleton<TranslationManager>.Instance;
            if (isCreate)
            {
                m_createLabelError.text = translationManager != null ? translationManager.Get("error_boat_upgrade_title", defaultValue: "Boat upgrading") : "Boat upgrading";
            }
            else
            {
                m_joinLabelError.text = translationManager != null ? translationManager.Get("error_boat_upgrade_title", defaultValue: "Boat upgrading") : "Boat upgrading";
            }

            // The popup is preferred; without the overlay manager the marina scene is loaded
            // instead.
            LobbyPopupsOverlayManager lobbyPopupsOverlayManager = LobbyPopupsOverlayManager.Instance;
            if (lobbyPopupsOverlayManager != null)
            {
                lobbyPopupsOverlayManager.ShowPopupBoatUpgrading();
            }
            else
            {
                GameManager gameManager = Singleton<GameManager>.Instance;
                SceneController sceneController = gameManager != null ? gameManager.SceneController : null;
                if (sceneController != null)
                {
                    // go to marina scene
                    int highestLevelBoatWithUpgrade = 0;
                    BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
                    if (boatsListManager != null)
                    {
                        highestLevelBoatWithUpgrade = boatsListManager.HighestLevelBoatWithUpgrade;
                    }
                    sceneController.LoadMarinaScene(highestLevelBoatWithUpgrade);
                }
            }
        }
        else if (errorType == GameSparksResponseError.TypeSub.ERR111)
        {
            // the race is full
            TranslationManager translationManager = Singleton<TranslationManager>.Instance;
            // Same full-race message for both tabs.
            if (isCreate)
            {
                m_createLabelError.text = translationManager != null ? translationManager.Get("error_private_race_full_room", defaultValue: "The race you want to join is full") : "The race you want to join is full";
            }
            else
            {
                m_joinLabelError.text = translationManager != null ? translationManager.Get("error_private_race_full_room", defaultValue: "The race you want to join is full") : "The race you want to join is full";
            }
        }
        else if (errorType == GameSparksResponseError.TypeSub.ERR112 || errorType == GameSparksResponseError.TypeSub.ERR110)
        {
            // no private races found
            TranslationManager translationManager = Singleton<TranslationManager>.Instance;
            if (isCreate)
            {
                m_createLabelError.text = translationManager != null ? translationManager.Get("error_private_race_invalid_code", defaultValue: "Invalid code, please try another one") : "Invalid code, please try another one";
            }
            else
            {
                m_joinLabelError.text = translationManager != null ? translationManager.Get("error_private_race_invalid_code", defaultValue: "Invalid code, please try another one") : "Invalid code, please try another one";
            }
        }
    }

    /// <summary>
    /// Event on created race
    /// </summary>
    /// <param name="response"></param>
    private void _OnCreatedRaceAccess(ResponsePrivateRaceStart response)
    {
        // Kept for the race options screen, which receives it in
        // _ShowRaceOptionScreenToCreateRace.
        m_raceDataCreate.FreeHelps = response.FreeHelps;

        // boat
        BoatSetupData givenBoat = response.GivenBoat;
        // A given boat is registered with the decorations and boats list managers; only a valid
        // registered setup refreshes the lobby buttons and may show the popup.
        if (givenBoat != null)
        {
            // decoration
            BoatsDecorationsManager boatsDecorationsManager = Singleton<BoatsDecorationsManager>.Instance;
            if (boatsDecorationsManager != null)
            {
                boatsDecorationsManager.OnNewBoat(response);
            }

            // boat
            BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
            BoatSetupData givenBoatSetup = boatsListManager != null ? boatsListManager.OnNewBoat(givenBoat) : null;
            if (givenBoatSetup != null && givenBoatSetup.IsValid)
            {
                // race boats
                m_lobbyMenuScreen.RefreshChallengeButtonsBoats(givenBoatSetup.BoatId);

                // panel
                LobbyPopupsOverlayManager lobbyPopupsOverlayManager = LobbyPopupsOverlayManager.Instance;
                if (lobbyPopupsOverlayManager != null)
                {
                    // The popup receives the continuation instead of it being called here; the
                    // return keeps the options screen from being opened twice.
                    lobbyPopupsOverlayManager.ShowPopupNewBoat(givenBoatSetup, _ShowRaceOptionScreenToCreateRace);

                    return;
                }
            }
        }

        // Reached when no boat was given, registration failed, or no overlay manager exists.
        _ShowRaceOptionScreenToCreateRace();
    }

    /// <summary>
    /// Event on joined race
    /// </summary>
    /// <param name="response"></param>
    private void _OnJoinedRaceAccess(ResponsePrivateRaceJoin response)
    {
        // Same flow as _OnCreatedRaceAccess, continuing to the join variant.
        m_raceDataJoin.FreeHelps = response.FreeHelps;

        // boat
        BoatSetupData givenBoat = response.GivenBoat;
        if (givenBoat != null)
        {
            // decoration
            BoatsDecorationsManager boatsDecorationsManager = Singleton<BoatsDecorationsManager>.Instance;
            if (boatsDecorationsManager != null)
            {
                boatsDecorationsManager.OnNewBoat(response);
            }

            // boat
            BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
            BoatSetupData givenBoatSetup = boatsListManager != null ? boatsListManager.OnNewBoat(givenBoat) : null;
            if (givenBoatSetup != null && givenBoatSetup.IsValid)
            {
                // race boats
                m_lobbyMenuScreen.RefreshChallengeButtonsBoats(givenBoatSetup.BoatId);

                // panel
                LobbyPopupsOverlayManager lobbyPopupsOverlayManager = LobbyPopupsOverlayManager.Instance;
                if (lobbyPopupsOverlayManager != null)
                {
                    // As for create, the popup owns the continuation.
                    lobbyPopupsOverlayManager.ShowPopupNewBoat(givenBoatSetup, _ShowRaceOptionScreenToJoinRace);

                    return;
                }
            }
        }

        _ShowRaceOptionScreenToJoinRace();
    }

    /// <summary>
    /// Show race options screen
    /// </summary>
    private void _ShowRaceOptionScreenToCreateRace()
    {
        // The continuation given to the options screen later creates the room.
        _ShowRaceOptionsScreen(_DoAccessCreatedRace, m_raceDataCreate.FreeHelps);
    }

    /// <summary>
    /// Show race options screen
    /// </summary>
    private void _ShowRaceOptionScreenToJoinRace()
    {
        // The continuation given to the options screen later joins the room.
        _ShowRaceOptionsScreen(_DoAccessJoinedRace, m_raceDataJoin.FreeHelps);
    }

    /// <summary>
    /// Show the race options screen
    /// </summary>
    /// <param name="callback"></param>
    /// <param name="freeHelps"></param>
    private void _ShowRaceOptionsScreen(System.Action callback, Dictionary<string, bool> freeHelps)
    {
        // Without an options screen the room is accessed at once.
        if (m_raceOptionsScreen == null)
        {
            if (callback != null)
            {
                callback();
            }

            return;
        }

        // hide private race
        m_innerContainer.SetActive(false);

        // show help options
        m_raceOptionsScreen.Show(callback, freeHelps);
    }

    /// <summary>
    /// Access created private room
    /// </summary>
    private void _DoAccessCreatedRace()
    {
        // Both continuations share one method; the flag picks the RaceData and the create or join
        // path.
        _DoAccessPrivateRoom(true);
    }

    /// <summary>
    /// Access joined private room
    /// </summary>
    private void _DoAccessJoinedRace()
    {
        _DoAccessPrivateRoom(false);
    }

    /// <summary>
    /// Access created or joined private room
    /// </summary>
    /// <param name="isCreate"></param>
    private void _DoAccessPrivateRoom(bool isCreate)
    {
        // A missing manager resets the screen like any other error.
        NetworkManager networkManager = Singleton<NetworkManager>.Instance;
        if (networkManager == null)
        {
            _OnError("[_DoAccessPrivateRoom] NetworkManager not found");
            return;
        }

        PlayerManager playerManager = Singleton<PlayerManager>.Instance;
        if (playerManager == null)
        {
            _OnError("[_DoAccessPrivateRoom] PlayerManager not found");
            return;
        }

        string roomName = isCreate ? m_raceDataCreate.RoomName : m_raceDataJoin.RoomName;
        int challengeId = isCreate ? m_raceDataCreate.ChallengeId : m_raceDataJoin.ChallengeId;
        // Checked again because this runs later through a callback; a cancel in between resets the
        // data to -1 and null, and this catches it.
        if (string.IsNullOrEmpty(roomName) || challengeId < 0)
        {
            _OnError(string.Format("[_DoAccessPrivateRoom] invalid race data (room name : {0}, challenge id : {1})", roomName, challengeId));
            return;
        }

        // These PlayerManager values are set before connecting so the room logic can read them.
        playerManager.LastChallengeId = challengeId;

        // should be the same for the host in case the screen "private lobby" wasn't opened
        playerManager.LastLobbyPassword = (isCreate ? m_createInputCode.text : m_joinInputCode.text).ToLower().Trim();

        // Marks the session as private and not a duel.
        playerManager.LastIsPrivateRace = true;
        playerManager.LastIsDuel = false;

        if (isCreate)
        {
            // Host flag set before trying to create the room, and cleared below if neither create
            // nor owner-join works.
            playerManager.LastIsPrivateRaceHost = true;

            // create the room
            if (networkManager.CreatePrivateRoom(roomName, challengeId))
            {
                Debug.LogFormat("[_DoAccessPrivateRoom] creating room '{0}' with challenge id '{1}' (by host from create)".ColorTo("7a92ff"), roomName, challengeId);
            }
            else
            {
                // When creation fails, the current GameSparks user may still be the race owner;
                // then the room is joined with the flag set to true, otherwise it is an error.
                if (m_raceDataCreate.OwnerId != null && GameSparks.Core.GS.GSPlatform != null && GameSparks.Core.GS.GSPlatform.UserId == m_raceDataCreate.OwnerId)
                {
                    // this guy is the creator of the game, force create room
                    StartCoroutine(networkManager.JoinPrivateRoom(roomName, challengeId, true));
                    Debug.LogFormat("[_DoAccessPrivateRoom] joining room '{0}' with challenge id '{1}' (by host from create)".ColorTo("7a92ff"), roomName, challengeId);
                }
                else
                {
                    // error
                    playerManager.LastIsPrivateRaceHost = false;
                    // Returns before the timeout and the waiting view are set up.
                    _OnError(string.Format("[_DoAccessPrivateRoom] error (room name : {0}, challenge id : {1})", roomName, challengeId));

                    return;
                }
            }

            // create timeout
            float createTimeoutReachedTime = 20f;
            // Seconds; Invoke finds the method by its name, so a rename must update this string,
            // and Close, Open and _Reset cancel it.
            Invoke("_OnCreateTimeoutReached", createTimeoutReachedTime);
        }
        else
        {
            // join timeout
            float joinTimeoutReachedTime = 60f;

            // The owner who reaches the race through the join tab is treated as host and tries to
            // create the room first.
            if (m_raceDataJoin.OwnerId != null && GameSparks.Core.GS.GSPlatform != null && GameSparks.Core.GS.GSPlatform.UserId == m_raceDataJoin.OwnerId)
            {
                // this guy is the creator of the game, try to create room
                playerManager.LastIsPrivateRaceHost = true;

                if (networkManager.CreatePrivateRoom(roomName, challengeId))
                {
                    // The shorter 20-second create timeout replaces 60, and isCreate turns true so
                    // the waiting label reads as for a host.
                    Debug.LogFormat("[_DoAccessPrivateRoom] creating room '{0}' with challenge id '{1}' (by host from join)".ColorTo("7a92ff"), roomName, challengeId);

                    // change timeout reached time
                    joinTimeoutReachedTime = 20f;

                    // this is the host : disable the join functions
                    isCreate = true;
                }
                else
                {
                    // The owner joins with the flag false when creation fails.
                    Debug.LogFormat("[_DoAccessPrivateRoom] joining room '{0}' with challenge id '{1}' (by host from join)".ColorTo("7a92ff"), roomName, challengeId);
                    StartCoroutine(networkManager.JoinPrivateRoom(roomName, challengeId, false));
                }
            }
            else
            {
                // join the room
                playerManager.LastIsPrivateRaceHost = false;

                // Any other player is a guest and only joins.
                Debug.LogFormat("[_DoAccessPrivateRoom] joining room '{0}' with challenge id '{1}' (by guest from join)".ColorTo("7a92ff"), roomName, challengeId);
                StartCoroutine(networkManager.JoinPrivateRoom(roomName, challengeId, false));
            }

            // join timeout
            Invoke("_OnJoinTimeoutReached", joinTimeoutReachedTime);
        }

        // isCreate may have been switched to true in the owner branch of the join path.
        _OnWaitingForConnection(isCreate);
    }

    /// <summary>
    /// Event on error
    /// </summary>
    private void _OnError(string log = null)
    {
        // The log is optional; every call resets the screen.
        if (!string.IsNullOrEmpty(log))
        {
            Debug.LogError(log.ColorTo("d8150a"));
        }

        _Reset();
    }

    /// <summary>
    /// Event on join timeout reached
    /// </summary>
    private void _OnJoinTimeoutReached()
    {
        // _Reset runs first because it clears the error labels; the timeout message must be set
        // after it.
        _Reset();

        TranslationManager translationManager = Singleton<TranslationManager>.Instance;
        m_joinLabelError.text = translationManager != null ? translationManager.Get("error_generic_timeout", defaultValue: "Timeout reached") : "Timeout reached";
    }

    /// <summary>
    /// Event on create timeout reached
    /// </summary>
    private void _OnCreateTimeoutReached()
    {
        // Same order as the join timeout, writing to the create tab.
        _Reset();

        TranslationManager translationManager = Singleton<TranslationManager>.Instance;
        m_createLabelError.text = translationManager != null ? translationManager.Get("error_generic_timeout", defaultValue: "Timeout reached") : "Timeout reached";
    }

    /// <summary>
    /// Event on waiting for connection
    /// </summary>
    /// <param name="isCreate"></param>
    private void _OnWaitingForConnection(bool isCreate)
    {
        // Loading view inside the inner container, with Close blocked and only cancel available.
        m_loadingContainer.SetActive(true);
        m_panelContainer.SetActive(false);
        m_innerContainer.SetActive(true);
        m_buttonClose.IsEnabled = false;

        // Hides the options screen and the player info helper.
        _HideRaceOptionsScreen(false);

        // Host path says waiting for connection, guest path waiting for host.
        if (isCreate)
        {
            TranslationManager translationManager = Singleton<TranslationManager>.Instance;
            m_loadingLabel.text = translationManager != null ? translationManager.Get("generic_waiting_for_connection", defaultValue: "Waiting for connection...") : "Waiting for connection...";
        }
        else
        {
            TranslationManager translationManager = Singleton<TranslationManager>.Instance;
            m_loadingLabel.text = translationManager != null ? translationManager.Get("generic_waiting_for_host", defaultValue: "Waiting for host...") : "Waiting for host...";
        }

        m_buttonCancelContainer.SetActive(true);
    }

    /// <summary>
    /// Reset
    /// </summary>
    private void _Reset()
    {
        // Also stops JoinPrivateRoom, which runs as a coroutine on this component, cancels both
        // timeouts and drops pending replies by bumping the id.
        StopAllCoroutines();
        CancelInvoke();
        ++m_requestId;

        // Back to the tabs panel, not closed.
        m_panelContainer.SetActive(true);
        m_innerContainer.SetActive(true);
        m_loadingContainer.SetActive(false);

        m_raceDataCreate.Reset();
        m_raceDataJoin.Reset();

        m_buttonClose.IsEnabled = true;
        m_joinLabelError.text = null;
        m_createLabelError.text = null;
        // The create code is cleared and the previous string synced so the next _CheckCreateRace
        // sees no change; the join code is left as typed.
        m_createInputCode.text = null;
        m_prevInputCodeCreateStr = m_createInputCode.text;
        m_loadingLabel.text = null;
        m_buttonCancelContainer.SetActive(false);

        _HideRaceOptionsScreen(false);
    }

    /// <summary>
    /// Hide race options screen
    /// </summary>
    /// <param name="playerInfoHelperActive"></param>
    private void _HideRaceOptionsScreen(bool playerInfoHelperActive)
    {
        // The flag decides whether the player info helper is shown again: true only from Close.
        m_raceOptionsScreen.HideFromPrivateScreen();

        // player info helper
        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.gameObject.SetActive(playerInfoHelperActive);
        }
    }

    /// <summary>
    /// Check create race state
    /// </summary>
    private void _CheckCreateRace()
    {
        // Stays 0 for null or empty text, which disables the button.
        int numChars = 0;

        if (!string.IsNullOrEmpty(m_createInputCode.text))
        {
            // Normalised text is written back into the field each frame; for example " AbCd "
            // becomes "abcd", 4 characters, enough to enable the button.
            m_createInputCode.text = m_createInputCode.text.ToLower().Trim();

            numChars = m_createInputCode.text.Length;
        }

        // At least MinAccessCodeNumChars (4) characters are needed.
        m_createValidationButton.IsEnabled = numChars >= MinAccessCodeNumChars;

        // The error is cleared only when the text changes, so a message from a failed request
        // stays until the code is edited.
        if (m_prevInputCodeCreateStr != m_createInputCode.text)
        {
            m_createLabelError.text = null;
            m_prevInputCodeCreateStr = m_createInputCode.text;
        }
    }

    /// <summary>
    /// Check join race state
    /// </summary>
    private void _CheckJoinRace()
    {
        int numChars = 0;

        // Same normalisation and length rule as _CheckCreateRace, for the join code.
        if (!string.IsNullOrEmpty(m_joinInputCode.text))
        {
            m_joinInputCode.text = m_joinInputCode.text.ToLower().Trim();

            numChars = m_joinInputCode.text.Length;
        }

        m_joinValidationButton.IsEnabled = numChars >= MinAccessCodeNumChars;

        // A join error stays until the join code text changes.
        if (m_prevInputCodeJoinStr != m_joinInputCode.text)
        {
            m_joinLabelError.text = null;
            m_prevInputCodeJoinStr = m_joinInputCode.text;
        }
    }

    #endregion //Private methods
}
