/*
 * Drives the account settings panel. Show picks registered or unregistered content, and for
 * registered players Init fills the fields from GameSparksManager player details and PlayerPrefs,
 * fetching the country list once and caching it. Saving builds a UserInfos from the selected
 * country, the CGU toggle and the chosen sex and sends it through SetUserInfos. OnUserInfosSet
 * then either restores the toggle after an error or merges and refreshes the player details. The
 * change-email and delete-account popups, wired in OnAwake, follow the same pattern: check the
 * inputs, raise m_blocker, call the manager and handle the reply in one callback.
 */
using Services.GameSparks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsScreen : Singleton<SettingsScreen>
{
    [Header("Info modifier")]
    [SerializeField] private TextMeshProUGUI mailText = null;
    [SerializeField] private Button mailButton = null;
    [SerializeField] private TextMeshProUGUI pseudoText = null;
    [SerializeField] private Button pseudoButton = null;
    [SerializeField] private Image pseudoAlreadyChangedImage = null;
    [SerializeField] private TextMeshProUGUI passText = null;
    [SerializeField] private Button passButton = null;
    [SerializeField] private Button sexButtonM = null;
    [SerializeField] private Button sexButtonF = null;
    /// <summary>
    /// Sex chosen through SetSexButtonColor. Null or empty counts as unset: TryValidateCGU then
    /// refuses CGU acceptance, and OnSaveSettings leaves sex out of the request.
    /// </summary>
    private string m_mySex = null;
    /// <summary>
    /// Color.white marks "not yet captured"; the first Init replaces it with the M button image's
    /// color and later calls keep it.
    /// </summary>
    private Color sexColorGray = Color.white;
    [SerializeField] private Color sexColorGreen;
    [SerializeField] private TMP_Dropdown countryDropdown = null;
    [SerializeField] private Toggle infoVirtualToggle = null;
    [SerializeField] private Toggle infoPartnerToggle = null;
    [SerializeField] private Toggle CGU_Toggle = null;
    [SerializeField] private Image CGU_ToggleImageToDisable = null;
    [SerializeField] private Button CGU_Button = null;

    [Header("Display and events")]
    [SerializeField] private GameObject rootContent = null;
    [SerializeField] private GameObject unregisteredContent = null;
    [SerializeField] private GameObject registeredContent = null;
    [SerializeField] private LobbyMenuScreen menuScreen = null;
    [SerializeField] private GameObject m_blocker = null;
    /// <summary>
    /// Raised when an unregistered player saves, or after a successful save when keepOpen is false.
    /// </summary>
    [SerializeField] private UnityEvent OnSettingsValidated = new UnityEvent();

    /// <summary>
    /// Server country list, null until a GetCountries response with data arrives. Entries with an
    /// empty name or _id get no dropdown option, so option indices and list indices can differ.
    /// </summary>
    private List<DataCountry> countries = null;
    /// <summary>
    /// Kept as a field so OnUserInfosSet can merge the same values once the server answers.
    /// </summary>
    private UserInfos newUserInfos;
    /// <summary>
    /// CGU acceptance held in player details just before a save; the toggle is put back to it if
    /// the save fails.
    /// </summary>
    private bool m_savedCGU = false;

    [Header("Email change")]
    [SerializeField] private GameObject m_popupGameObjectChangeEmail = null;
    [SerializeField] private GameObject m_popupGameObjectChangeEmailConfirm = null;
    [SerializeField] private Button m_buttonValidateChangeEmail = null;
    [SerializeField] private Button m_buttonCancelChangeEmail = null;
    [SerializeField] private Button m_buttonResendChangeEmail = null;
    [SerializeField] private TMP_InputField m_inputChangeEmailPassword = null;
    [SerializeField] private TMP_InputField m_inputChangeEmailNewEmail = null;
    [SerializeField] private TextMeshProUGUI m_labelErrorLogChangeEmail = null;
    [SerializeField] private TextMeshProUGUI m_labelChangeEmailConfirm = null;

    [Header("Delete account")]
    [SerializeField] private GameObject m_popupGameObjectDeleteAccount = null;
    [SerializeField] private Button m_buttonValidateDeleteAccount = null;
    [SerializeField] private TMP_InputField m_inputDeleteAccountPassword = null;
    [SerializeField] private TextMeshProUGUI m_labelErrorLogDelecteAccount = null;
    [SerializeField] private Toggle m_toggleConfirmationDeletAccount = null;

    protected override void OnAwake()
    {
        m_buttonValidateChangeEmail.onClick.AddListener(_OnValidateChangeEmail);
        // The resend button reuses the validate handler, so it submits the current password and
        // new email fields again.
        m_buttonResendChangeEmail.onClick.AddListener(_OnValidateChangeEmail);
        m_buttonCancelChangeEmail.onClick.AddListener(_OnCancelChangeEmail);
        m_buttonValidateDeleteAccount.onClick.AddListener(_OnValidateDeleteAccount);
    }

    private void Init()
    {
        m_blocker.SetActive(false);

        mailText.text = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey);

        pseudoText.text = GameSparksManager.Instance.playerDetails.DisplayName;

        // A non-null oldDisplayName shows the already-changed marker and hides the rename button;
        // exactly one of the two is visible.
        pseudoAlreadyChangedImage.gameObject.SetActive(GameSparksManager.Instance.playerDetails.oldDisplayName != null);
        pseudoButton.gameObject.SetActive(GameSparksManager.Instance.playerDetails.oldDisplayName == null);

        // Shows one asterisk per stored password character, for example 8 characters give
        // "********". An empty stored password gives an empty label.
        string pass = string.Empty;
        for (int i = 0; i < PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey).Length; i++)
        {
            pass += "*";
        }
        passText.text = pass;

        if (sexButtonF != null && sexButtonM != null)
        {
            if(sexColorGray == Color.white) sexColorGray = sexButtonM.GetComponent<Image>().color;
            SetSexButtonColor(GameSparksManager.Instance.playerDetails.sex);
        }

        // The dropdown stays disabled until InitCountriesDropDown rebuilds it and turns it back
        // on. After a cached list exists, it is rebuilt at once.
        if (countries == null)
        {
            countryDropdown.interactable = false;
            GameSparksManager.Instance.GetCountries(InitCountries);
        }
        else
        {
            InitCountriesDropDown();
        }

        // Both info toggles are reset to off on every Init.
        infoVirtualToggle.isOn = false;
        infoPartnerToggle.isOn = false;

        CGU_Toggle.interactable = true;
        CGU_ToggleImageToDisable.enabled = true;
        CGU_Toggle.isOn = GameSparksManager.Instance.playerDetails.HasAcceptedTALRIRIXRules;
    }

    /// <summary>
    /// "M" or "F" highlights that button and grays the other; any other value, including null,
    /// grays both. The value is stored in every case, so a non-empty value other than "M" or "F"
    /// still counts as set for TryValidateCGU.
    /// </summary>
    public void SetSexButtonColor(string valueSex)
    {
        if (valueSex == "M")
        {
            sexButtonM.GetComponent<SpriteSwapButton>().MainColor = sexColorGreen;
            sexButtonF.GetComponent<SpriteSwapButton>().MainColor = sexColorGray;
        }
        else if (valueSex == "F")
        {
            sexButtonM.GetComponent<SpriteSwapButton>().MainColor = sexColorGray;
            sexButtonF.GetComponent<SpriteSwapButton>().MainColor = sexColorGreen;
        }
        else
        {
            sexButtonM.GetComponent<SpriteSwapButton>().MainColor = sexColorGray;
            sexButtonF.GetComponent<SpriteSwapButton>().MainColor = sexColorGray;
        }
        m_mySex = valueSex;
    }

    /// <summary>
    /// A null response or null Data leaves countries null, so the next Init fetches again. A
    /// non-null list is cached even when empty, but the dropdown is built only when it has entries.
    /// </summary>
    void InitCountries(ResponseGetCountries response)
    {
        if (response != null)
        {
            if (response.Data != null)
            {
                countries = response.Data;

                if (countries.Count > 0)
                {
                    InitCountriesDropDown();
                }
            }
        }
    }

    private void InitCountriesDropDown()
    {
        countryDropdown.ClearOptions();

        List<TMP_Dropdown.OptionData> optionDatas = new List<TMP_Dropdown.OptionData>();
        // Stays -1 when the player's country id is not among the usable entries; the dropdown
        // value is then left unchanged.
        int indexCountryValue = -1;

        DataCountry countryCurrent;

        for (int i = 0; i < countries.Count; i++)
        {
            countryCurrent = countries[i];

            if (string.IsNullOrEmpty(countryCurrent.name) || string.IsNullOrEmpty(countryCurrent._id))
            {
                continue;
            }

            optionDatas.Add(new TMP_Dropdown.OptionData(countryCurrent.name));

            if (countryCurrent._id == GameSparksManager.Instance.playerDetails.country)
            {
                // The option just added is the player's country.
                indexCountryValue = optionDatas.Count - 1;
            }
        }

        countryDropdown.AddOptions(optionDatas);

        if (indexCountryValue >= 0)
        {
            countryDropdown.value = indexCountryValue;
        }

        countryDropdown.interactable = true;
    }

    /// <summary>
    /// Maps a dropdown option index back to its countries index by repeating the filter used to
    /// build the options. For example, with countries [A, empty-name, B], options are [A, B], and
    /// option 1 is reached at i = 2, so it returns 2. With no match it returns optionIndex
    /// unchanged.
    /// </summary>
    private int GetCountryListIndex(int optionIndex)
    {
        int option = -1;
        for (int i = 0; i < countries.Count; i++)
        {
            if (string.IsNullOrEmpty(countries[i].name) || string.IsNullOrEmpty(countries[i]._id))
            {
                continue;
            }
            option++;
            if (option == optionIndex)
            {
                return i;
            }
        }
        return optionIndex;
    }

    /// <summary>
    /// Accepting the CGU needs a sex first. If the toggle is on while m_mySex is null or empty, it
    /// shows an error popup and turns the toggle back off.
    /// </summary>
    public void TryValidateCGU()
    {
        bool toggleValue = CGU_Toggle.isOn;

        if (toggleValue && string.IsNullOrEmpty(m_mySex))
        {
            var translationManager = TranslationManager.Instance;
            var title = translationManager != null
                ? translationManager.Get("error_talririx_sex_title", string.Empty, "Error")
                : "Error";
            var description = translationManager != null
                ? translationManager.Get("error_talririx_sex_desc", string.Empty, "An error occurred")
                : "You didn't set your sex, which is required to accept the CGU";
            var action = translationManager != null
                ? translationManager.Get("error_generic_try_again", string.Empty, "Please try again")
                : "Please try again";

            SimpleTextPopupDialog.Instance.Show(title, description, action);
            CGU_Toggle.isOn = false;

            return;
        }

        CGU_Toggle.isOn = toggleValue;
    }

    public void OnSaveSettings(bool keepOpen)
    {
        OnSaveSettings(keepOpen, false);
    }

    /// <summary>
    /// Only registered players send anything. An unregistered player just raises
    /// OnSettingsValidated, whatever keepOpen says. A registered player whose country list is
    /// missing or fails the check below gets neither a request nor the event.
    /// </summary>
    public void OnSaveSettings(bool keepOpen, bool shouldShowAdvanceProfile)
    {
        if (GameSparksManager.Instance.IsPlayerRegistered == true)
        {
            // Guards the dropdown index against the list length; the lookup below maps the option
            // index to its list entry.
            if (countries != null && countries.Count >= countryDropdown.value + 1)
            {
                newUserInfos = new UserInfos().FromDefault();
                newUserInfos.country = countries[GetCountryListIndex(countryDropdown.value)]._id;
                newUserInfos.talririx = CGU_Toggle.isOn;

                // With no sex chosen, the field keeps whatever FromDefault gave it.
                if (!string.IsNullOrEmpty(m_mySex))
                    newUserInfos.sex = m_mySex;

                // Taken before the MergeWith call below, which writes newUserInfos into player
                // details before the server replies.
                m_savedCGU = GameSparksManager.Instance.playerDetails.HasAcceptedTALRIRIXRules;
                // The blocker stays up until OnUserInfosSet runs.
                m_blocker.SetActive(true);
                GameSparksManager.Instance.SetUserInfos((response) => { OnUserInfosSet(response, keepOpen, shouldShowAdvanceProfile); }, newUserInfos);
                GameSparksManager.Instance.playerDetails.MergeWith(newUserInfos);
            }
        }
        else if (OnSettingsValidated != null)
        {
            OnSettingsValidated.Invoke();
        }
    }

    /// <summary>
    /// A null response only lowers the blocker and hides the unregistered content. After an error,
    /// the toggle and talririx.isRegistred go back to the saved value and a generic error popup is
    /// shown. After success, the details are merged and refreshed, but only when both player
    /// details and PlayerManager exist.
    /// </summary>
    void OnUserInfosSet(ResponseSetUserInfos response, bool keepOpen = false, bool shouldShowAdvanceProfile = false)
    {
        m_blocker.SetActive(false);
        if (response != null)
        {
            var gameSparksManager = GameSparksManager.Instance;
            var playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;

            if (response.HasError)
            {
                Debug.LogWarning("Error: " + response.ErrorMessage);
                // On error the toggle is restored to the value held before the save.
                CGU_Toggle.isOn = m_savedCGU;

                if (playerDetails != null && playerDetails.talririx != null)
                {
                    GameSparksManager.Instance.playerDetails.talririx.isRegistred = CGU_Toggle.isOn;
                }

                GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("error_generic_title"), TranslationManager.Instance.Get("error_generic"), null, true);
            }
            else 
            {
                if (playerDetails != null)
                {
                    var playerManager = PlayerManager.Instance;
                    if (playerManager != null)
                    {
                        playerDetails.MergeWith(newUserInfos);
                        if (playerDetails.talririx != null)
                        {
                            playerDetails.talririx.isRegistred = CGU_Toggle.isOn;
                        }

                        playerManager.RefreshPlayerDetails(playerDetails);

                        if(OnSettingsValidated != null && keepOpen == false)
                        {
                            OnSettingsValidated.Invoke();
                        }

                        if (shouldShowAdvanceProfile == true && ScreenRegister.Instance != null)
                        {
                            // Reopens the profile part of ScreenRegister, with a callback that
                            // reruns Init to refresh this panel.
                            ScreenRegister.Instance.Open(ScreenRegister.Mode.Profile, () => Init(), null);
                        }
                    }
                }
            }
        }
        // Runs on every path, including a null response.
        if (unregisteredContent != null)
        {
            unregisteredContent.SetActive(false);
        }
    }

    public void OpenPopupChangeName()
    {
        GSLoginMenuSingleton.Instance.DisplayChangeNamePopup();
    }
    public void OpenPopupChangePass()
    {
        GSLoginMenuSingleton.Instance.DisplayChangePassPopup();
    }


    public void OpenPopupChangeAccount()
    {
        GSLoginMenuSingleton.Instance.DisplayChangeAccountPopup();
    }

    /// <summary>
    /// keepOpen = true holds back OnSettingsValidated, and shouldShowAdvanceProfile opens the
    /// profile screen after a successful save.
    /// </summary>
    public void OpenAdvancedProfile()
    {
        OnSaveSettings(true, true);
    }

    public void Show()
    {
        // Stops a pending _HideBlockerInSecs so it cannot act after the blocker is reset below.
        StopAllCoroutines();
        menuScreen.HideListScreen();
        rootContent.SetActive(true);

        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.gameObject.SetActive(false);
        }

        m_blocker.SetActive(false);
        m_popupGameObjectChangeEmail.SetActive(false);
        m_popupGameObjectChangeEmailConfirm.SetActive(false);
        m_labelErrorLogChangeEmail.text = null;
        m_popupGameObjectDeleteAccount.SetActive(false);
        m_labelErrorLogDelecteAccount.text = null;
        m_toggleConfirmationDeletAccount.isOn = false;

        if (GameSparksManager.Instance.IsPlayerRegistered == true)
        {
            if (unregisteredContent != null)
            {
                unregisteredContent.SetActive(false);
            }
            if (registeredContent != null)
            {
                registeredContent.SetActive(true);
            }
            // Init runs only for registered players, so the unregistered view never touches player
            // details or the country list.
            Init();
        }
        else
        {
            if (unregisteredContent != null)
            {
                unregisteredContent.SetActive(true);
            }
            if (registeredContent != null)
            {
                registeredContent.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Puts the player info helper back and closes the menu screens. It also clears both popups,
    /// which stops any pending blocker timer.
    /// </summary>
    public void Hide()
    {
        rootContent.SetActive(false);

        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.Show();
        }

        if (menuScreen != null)
        {
            menuScreen.CloseAll();
        }

        HideChangeEmailPopups();
        HideDeleteAccountPopup();

        m_blocker.SetActive(false);
    }

    public void HideChangeEmailPopups()
    {
        m_popupGameObjectChangeEmail.SetActive(false);
        m_popupGameObjectChangeEmailConfirm.SetActive(false);
        m_labelErrorLogChangeEmail.text = null;
        m_inputChangeEmailNewEmail.text = null;
        m_inputChangeEmailPassword.text = null;
    }

    public void HideDeleteAccountPopup()
    {
        m_popupGameObjectDeleteAccount.SetActive(false);
        m_labelErrorLogDelecteAccount.text = null;
        m_inputDeleteAccountPassword.text = null;
        m_toggleConfirmationDeletAccount.isOn = false;

        // cancel waiting timer
        StopAllCoroutines();
    }

    /// <summary>
    /// Each failed precondition goes through _OnUserChangeEmail(null), which shows the generic
    /// error in the popup's label. Empty inputs therefore look the same as a failed request.
    /// </summary>
    void _OnValidateChangeEmail()
    {
        string userPassword = m_inputChangeEmailPassword.text;
        if (string.IsNullOrEmpty(userPassword))
        {
            Debug.LogWarning("[_OnValidateChangeEmail] password is null or empty".ColorTo("f2ad24"));
            _OnUserChangeEmail(null);
            return;
        }

        string newUserEmail = m_inputChangeEmailNewEmail.text;
        if (string.IsNullOrEmpty(newUserEmail))
        {
            Debug.LogWarning("[_OnValidateChangeEmail] new email is null or empty".ColorTo("f2ad24"));
            _OnUserChangeEmail(null);
            return;
        }

        if (GameSparksManager.Instance == null)
        {
            Debug.LogWarning("[_OnValidateChangeEmail] could not find GameSparks manager".ColorTo("f2ad24"));
            _OnUserChangeEmail(null);
            return;
        }

        m_blocker.SetActive(true);
        m_labelErrorLogChangeEmail.text = null;
        // The same handler is passed for both delegate arguments, so it tells success from failure
        // by inspecting the response. The new email is lowercased before it is sent.
        GameSparksManager.Instance.UserChangeEmail(_OnUserChangeEmail, userPassword, newUserEmail.ToLower(), _OnUserChangeEmail);
    }

    /// <summary>
    /// A null response or HasError counts as failure and keeps the change-email popup open with a
    /// message. Anything else swaps to the confirmation popup and clears the error label.
    /// </summary>
    void _OnUserChangeEmail(ResponseUserChangeEmail response)
    {
        m_blocker.SetActive(false);

        string errorMessage = null;
        var hasErrorWithoutMessage = response == null || response.HasError;
        // The assignment inside the condition stores the RCError message in errorMessage when one
        // is present. The generic text below replaces it only when no message was found.
        var hasErrorWithMessage = response != null && response.HasRCError && !string.IsNullOrEmpty(errorMessage = response.RCError.Message);

        if (hasErrorWithoutMessage == true)
        {
            if (hasErrorWithMessage == false)
            {
                errorMessage = TranslationManager.Instance != null
                    ? TranslationManager.Instance.Get("error_generic", string.Empty, "An error occurred")
                    : "An error occurred";
            }
        }
        else
        {
            // Rebuilds the address from the input, lowercased to match what was sent. A
            // placeholder phrase is used when the field is empty.
            string newUserEmail = m_inputChangeEmailNewEmail != null ? m_inputChangeEmailNewEmail.text : null;
            newUserEmail = !string.IsNullOrEmpty(newUserEmail) 
                ? newUserEmail.ToLower() 
                : TranslationManager.Instance != null ? TranslationManager.Instance.Get("generic_your_email_address", string.Empty, "your email address") : "your email address";

            m_labelChangeEmailConfirm.text = TranslationManager.Instance != null 
                ? TranslationManager.Instance.Get("profile_change_email_confirm_explanation", newUserEmail, "An email has been sent at <b>{0}</b>. Please check your mails and click on the link in this email to finalize the process.") 
                : string.Format("An email has been sent at <b>{0}</b>. Please check your mails and click on the link in this email to finalize the process.", newUserEmail);

            m_popupGameObjectChangeEmail.SetActive(false);
            m_popupGameObjectChangeEmailConfirm.SetActive(true);
        }

        // On success errorMessage is null unless an RCError message was stored above.
        m_labelErrorLogChangeEmail.text = errorMessage;
    }

    void _OnCancelChangeEmail()
    {
        if (GameSparksManager.Instance == null)
        {
            Debug.LogWarning("[_OnCancelChangeEmail] could not find GameSparks manager".ColorTo("f2ad24"));
            _OnUserCancelChangeEmail(null);
            return;
        }

        m_blocker.SetActive(true);
        GameSparksManager.Instance.UserCancelChangeEmail(_OnUserCancelChangeEmail);
    }

    /// <summary>
    /// The confirmation popup closes only on a valid response; otherwise it stays open with no
    /// message.
    /// </summary>
    void _OnUserCancelChangeEmail(ResponseUserCancelChangeEmail response)
    {
        m_blocker.SetActive(false);

        if (response != null && response.IsValid)
        {
            m_popupGameObjectChangeEmailConfirm.SetActive(false);
        }
    }

    /// <summary>
    /// Same checks as the change-email flow; each failure goes through _OnUserDeleteAccount(null)
    /// to show the generic error.
    /// </summary>
    void _OnValidateDeleteAccount()
    {
        string userPassword = m_inputDeleteAccountPassword.text;
        if (string.IsNullOrEmpty(userPassword))
        {
            Debug.LogWarning("[_OnValidateDeleteAccount] password is null or empty".ColorTo("f2ad24"));
            _OnUserDeleteAccount(null);
            return;
        }

        if (GameSparksManager.Instance == null)
        {
            Debug.LogWarning("[_OnValidateChangeEmail] could not find GameSparks manager".ColorTo("f2ad24"));
            _OnUserDeleteAccount(null);
            return;
        }

        m_blocker.SetActive(true);
        m_labelErrorLogDelecteAccount.text = null;
        GameSparksManager.Instance.UserDeleteAccount(_OnUserDeleteAccount, userPassword, _OnUserDeleteAccount);
    }

    /// <summary>
    /// On failure the blocker drops at once and an error is shown. On success the blocker stays up
    /// and _HideBlockerInSecs lowers it after 5 seconds. StopAllCoroutines first keeps a second
    /// success from running two timers.
    /// </summary>
    void _OnUserDeleteAccount(ResponseUserDeleteAccount response)
    {
        string errorMessage = null;
        var hasErrorWithoutMessage = response == null || response.HasError;
        var hasErrorWithMessage = response != null && response.HasRCError && !string.IsNullOrEmpty(errorMessage = response.RCError.Message);

        if (hasErrorWithoutMessage == true)
        {
            m_blocker.SetActive(false);

            if (hasErrorWithMessage == false)
            {
                errorMessage = TranslationManager.Instance != null
                    ? TranslationManager.Instance.Get("error_generic", string.Empty, "An error occurred")
                    : "An error occurred";
            }
        }
        else
        {
            m_blocker.SetActive(true);
            StopAllCoroutines();
            StartCoroutine(_HideBlockerInSecs());
        }

        m_labelErrorLogDelecteAccount.text = errorMessage;
    }

    /// <summary>
    /// Default delay is 5 seconds. Hide, HideDeleteAccountPopup and Show cancel it through
    /// StopAllCoroutines.
    /// </summary>
    IEnumerator _HideBlockerInSecs(float delayS = 5)
    {
        yield return new WaitForSeconds(delayS);
        m_blocker.SetActive(false);
    }

    /// <summary>
    /// Asks for confirmation first. On confirm, Hide runs before DisconnectUser, so the panel is
    /// closed and the popups are cleared before the user is disconnected.
    /// </summary>
    public void LogOut()
    {
        GenericPopupDialog.Instance.Show(TranslationManager.Instance.Get("logOut"), TranslationManager.Instance.Get("generic_are_you_sure"), 
            () => 
            {
                Hide();
                GameSparksManager.Instance.DisconnectUser();
            }, false);
    }
}
