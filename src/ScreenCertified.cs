/*
 * Runs a modal certification form with seven SetupInput fields whose contents, on validation, are
 * sent to the GameSparks backend. Open starts _Setup, which hides the player info helper, shows
 * the containers behind a blocker, resets the fields, and waits in _Init for player details,
 * translations and server settings before filling them. Close runs _TryClose: cancelling closes at
 * once, while validating chains _CheckValidation and _CheckIfDirty, which communicate through the
 * shared m_isValid flag, and closes only if that flag is still true. The blocker also disables
 * form navigation while waits and requests are in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameSparksJson;
using Services.GameSparks;

public class ScreenCertified : Singleton<ScreenCertified>
{
    /// <summary>
    /// Flags for the fields that have changed. None occupies bit 0 rather than zero, so every
    /// combination carries that bit; for example, with only Name dirty the value is 1 | 2 = 3, and
    /// a value equal to None means no field changed.
    /// </summary>
    [Flags]
    public enum DirtyState
    {
        None         = 1 << 0,
        Name         = 1 << 1,
        FirstName    = 1 << 2,
        FacebookPage = 1 << 3,
        TweetName    = 1 << 4,
        InstagramName = 1 << 5,
        Website      = 1 << 6,
        Description  = 1 << 7
    }

    private const string _MaxCharsFormat = "{0} max.";

    [Header("Containers")]
    [SerializeField]
    private GameObject m_contentContainer = null;
    [SerializeField]
    private GameObject m_overallContainer = null;

    [Header("Fields")]
    [SerializeField]
    private SetupInput m_fieldName = null;
    [SerializeField]
    private SetupInput m_fieldFirstName = null;
    [SerializeField]
    private SetupInput m_fieldFacebookPage = null;
    [SerializeField]
    private SetupInput m_fieldTweetName = null;
    [SerializeField]
    private SetupInput m_fieldInstagramName = null;
    [SerializeField]
    private SetupInput m_fieldWebsite = null;
    [SerializeField]
    private SetupInput m_fieldDescription = null;

    [Header("Navigation")]
    [SerializeField]
    private GameObject m_blocker = null;
    [SerializeField]
    private SpriteSwapButton m_buttonValidate = null;
    [SerializeField]
    private SpriteSwapButton m_buttonClose = null;
    [SerializeField]
    private FormNavigation m_formNavigation = null;

    [Header("Display")]
    [SerializeField]
    private SetupError m_setupError = null;
    [SerializeField]
    private TextMeshProUGUI m_labelMaxChars = null;

    /// <summary>
    /// Whether the player info helper was active before the form first opened. Null means nothing
    /// is recorded, and _OnClose restores the helper only when a value is stored.
    /// </summary>
    private bool? m_wasInfoHelperOpenNullable = null;
    private Action m_validateCallback = null;
    private Action m_cancelCallback = null;
    /// <summary>
    /// Result shared by _CheckValidation and _CheckIfDirty and read afterwards by _TryClose; it
    /// only holds a meaningful value after both have run, in that order.
    /// </summary>
    private bool m_isValid = false;

    public bool IsOpen
    {
        get { return m_overallContainer.activeInHierarchy; }
    }

    private DirtyState _DirtyState
    {
        get
        {
            // Starts from the None bit, so the result equals None exactly when no field reports a
            // change.
            DirtyState dirtyState = DirtyState.None;

            if (m_fieldName.IsDirty) { dirtyState |= DirtyState.Name; }
            if (m_fieldFirstName.IsDirty) { dirtyState |= DirtyState.FirstName; }
            if (m_fieldFacebookPage.IsDirty) { dirtyState |= DirtyState.FacebookPage; }
            if (m_fieldTweetName.IsDirty) { dirtyState |= DirtyState.TweetName; }
            if (m_fieldInstagramName.IsDirty) { dirtyState |= DirtyState.InstagramName; }
            if (m_fieldWebsite.IsDirty) { dirtyState |= DirtyState.Website; }
            if (m_fieldDescription.IsDirty) { dirtyState |= DirtyState.Description; }

            return dirtyState;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        // The validate and close buttons both go through Close and differ only in the isValidation
        // flag.
        m_buttonValidate.Button.onClick.AddListener(delegate
        {
            Close(true);
        });

        m_buttonClose.Button.onClick.AddListener(delegate
        {
            Close(false);
        });

        m_validateCallback = null;
        m_cancelCallback = null;
        // Starts hidden, with the blocker off, until Open is called.
        m_contentContainer.SetActive(false);
        m_overallContainer.SetActive(false);
        _SetBlockerEnabled(false);
    }

    public void Open(Action validateCallback = null, Action cancelCallback = null)
    {
        // Stops any running setup or close so the new opening replaces it; callbacks from an
        // earlier Open are overwritten.
        StopAllCoroutines();
        m_validateCallback = validateCallback;
        m_cancelCallback = cancelCallback;
        this.StopAndStartCoroutine("_Setup");
    }

    public void Close(bool isValidation)
    {
        // A running _Setup or earlier close is interrupted, and this close decides the final
        // state.
        StopAllCoroutines();
        this.StopAndStartCoroutine(_TryClose(isValidation));
    }

    public void SetErrorLog(string text)
    {
        m_setupError.Show(text);
    }

    private IEnumerator _Setup()
    {
        PlayerInfoHelper playerInfoHelper = PlayerInfoHelper.Instance;
        if(playerInfoHelper != null)
        {
            // Only the first opening records the helper's state; a reopening before any close
            // would otherwise record it as hidden, because this method hid it.
            if (m_wasInfoHelperOpenNullable == null)
            {
                m_wasInfoHelperOpenNullable = playerInfoHelper.gameObject.activeSelf;
            }

            playerInfoHelper.gameObject.SetActive(false);
        }
        else
        {
            m_wasInfoHelperOpenNullable = null;
        }

        // The overall container is shown, but the content stays hidden and the blocker stays
        // active until _Init completes.
        m_overallContainer.SetActive(true);
        m_contentContainer.SetActive(false);
        _SetBlockerEnabled(true);

        _Reset();

        yield return _Init();

        m_contentContainer.SetActive(true);

        _SetBlockerEnabled(false);
    }

    private IEnumerator _Init()
    {
        // Waiting for user details loaded.
        yield return new WaitUntil(() => { return GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null; });

        // Waits for the language only when a TranslationManager exists; otherwise it continues at
        // once.
        if(TranslationManager.Instance != null) yield return new WaitUntil(() => TranslationManager.Instance.IsCurrentLanguageLoaded);

        // Waiting for the server settings loaded.
        int descriptionNumChars = 500;

        // Checked every frame until server settings exist, then copies their description limit;
        // the wait does not end before that, so the default of 500 is always replaced.
        yield return new WaitUntil(() =>
        {
            GameManager gameManager = GameManager.Instance;
            ResponseServerSettings response = gameManager != null ? gameManager.ServerSettingsResponse : null;
            SerializableServerSettings serverSettings = response?.serverSettings;

            if (serverSettings != null)
            {
                descriptionNumChars = serverSettings.certifiedDescMaxNumChars;
                return true;
            }

            return false;
        });

        // Update max chars display label.
        m_labelMaxChars.text = string.Format(_MaxCharsFormat, descriptionNumChars);

        // Setting UI placeholder with available userInfos.
        PlayerDetails playerDetails = GameSparksManager.Instance.playerDetails;
        // Falls back to default user infos if the player details are gone by this point; only the
        // last and first name fields are prefilled.
        UserInfos userInfos = playerDetails != null ? playerDetails.userInfos : new UserInfos().FromDefault();

        m_fieldName.Init(userInfos.lastName);
        m_fieldFirstName.Init(userInfos.firstName);
        m_fieldFacebookPage.Init();
        m_fieldTweetName.Init();
        m_fieldInstagramName.Init();
        m_fieldWebsite.Init();
        // Only the description field gets a character limit, and it comes from the server
        // settings.
        m_fieldDescription.Init(charLimit: descriptionNumChars);

        m_contentContainer.SetActive(true);
    }

    private void _Reset()
    {
        m_fieldName.Reset();
        m_fieldFirstName.Reset();
        m_fieldFacebookPage.Reset();
        m_fieldTweetName.Reset();
        m_fieldInstagramName.Reset();
        m_fieldWebsite.Reset();
        m_fieldDescription.Reset();

        // Clears the max-chars label until _Init writes the server limit.
        m_labelMaxChars.text = null;
    }

    private IEnumerator _TryClose(bool isValidation)
    {
        if (isValidation)
        {
            _SetBlockerEnabled(true);

            // _CheckValidation must run first, because _CheckIfDirty returns early unless
            // m_isValid has been set to true.
            yield return _CheckValidation();
            yield return _CheckIfDirty();

            // When the form is invalid, it stays open with the blocker lifted so the player can
            // correct it.
            if (!m_isValid)
            {
                // Do not prevent closing if the validation is NOT required
                if (isValidation)
                {
                    _SetBlockerEnabled(false);
                    yield break;
                }

                _OnClose();
            }
            else
            {
                // The form is closed before the validate callback runs, so the callback sees it
                // already hidden.
                _OnClose();

                if (m_validateCallback != null)
                {
                    m_validateCallback();
                }
            }
        }
        else
        {
            // Cancelling skips every check and never contacts the server.
            _OnClose();

            if (m_cancelCallback != null)
            {
                m_cancelCallback();
            }
        }
    }

    private void _OnClose()
    {
        m_contentContainer.SetActive(false);
        m_overallContainer.SetActive(false);
        PlayerInfoHelper playerInfoHelper = PlayerInfoHelper.Instance;
        // Restores the helper to the state recorded on opening; if nothing was recorded, the
        // helper is left as it is.
        if (playerInfoHelper != null && m_wasInfoHelperOpenNullable != null)
        {
            playerInfoHelper.gameObject.SetActive((bool)m_wasInfoHelperOpenNullable);
        }

        m_wasInfoHelperOpenNullable = null;

        _SetBlockerEnabled(false);
    }

    private IEnumerator _CheckValidation()
    {
        // Fields are checked in this order: first name, name, description. Only the first invalid
        // one shakes, and the later ones are not checked.
        m_isValid = false;

        if (!m_fieldFirstName.IsValid)
        {
            m_fieldFirstName.Shake();
            yield break;
        }

        if (!m_fieldName.IsValid)
        {
            m_fieldName.Shake();
            yield break;
        }

        if (!m_fieldDescription.IsValid)
        {
            m_fieldDescription.Shake();
            yield break;
        }

        m_isValid = true;

        yield return null;
    }

    private IEnumerator _CheckIfDirty()
    {
        // Invalid form can't be sent.
        if (!m_isValid)
        {
            yield break;
        }

        // Missing forms can't be sent.
        DirtyState dirtyState = _DirtyState;
        // When no field has changed, nothing is sent, but m_isValid stays true, so _TryClose still
        // closes the form and runs the validate callback.
        if (dirtyState == DirtyState.None)
        {
            yield break;
        }

        // If there is no gamesparks manager, there is a problem with connection.
        if (GameSparksManager.Instance == null)
        {
            // Without the manager the request cannot be sent, so the form is treated as invalid
            // and stays open.
            m_isValid = false;
            yield break;
        }

        // Send Request to server for validation.
        UserInfos newUserInfos = new UserInfos().FromDefault();
        bool hasResponse = false;
        bool hasError = false;
        // The callback only records the outcome in local flags, which the coroutine polls below,
        // so the blocker stays up until a response arrives.
        GameSparksManager.Instance.RequestCertification(
            (ResponseCertificationRequest response) => 
            {
                if (response == null || !response.IsValid)
                {
                    // An error message is shown only when a TranslationManager exists, and that
                    // applies even to a message supplied by the server's RCError.
                    if (TranslationManager.Instance != null)
                    {
                        if(response != null && response.HasRCError)
                        {
                            Instance.SetErrorLog(response.RCError.Message);
                        }
                        else
                        {
                            Instance.SetErrorLog(TranslationManager.Instance.Get("error_generic"));
                        }
                    }

                    hasResponse = true;
                    hasError = true;
                }
                else // The response is valid and user has been edited on gamesparks.
                {
                    hasResponse = true;
                    hasError = false;
                }
            },
            new CertificationRequestFields(m_fieldFirstName.FilledText, m_fieldName.FilledText, m_fieldDescription.FilledText, m_fieldFacebookPage.FilledText, m_fieldTweetName.FilledText, m_fieldInstagramName.FilledText, m_fieldWebsite.FilledText));

        yield return new WaitUntil(() => { return hasResponse; });

        if (hasError)
        {
            // After the error is shown, m_isValid is cleared so _TryClose keeps the screen open.
            m_isValid = false;
            // In our solution, in case of error, we display label error but we don't close this screen.
            yield break;
        }

        yield return null;
    }

    /// <summary>
    /// Keeps the blocker and form navigation mutually exclusive: navigation only works while the
    /// blocker is hidden.
    /// </summary>
    private void _SetBlockerEnabled(bool value)
    {
        m_blocker.SetActive(value);
        m_formNavigation.enabled = !value;
    }
}
