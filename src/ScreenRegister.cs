using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Account form, the popup object itself, in three modes:
/// - Registration ends a sign-up: the player picks a nickname, and the e-mail and password of the
///   temporary credentials become the account's; the player then signs in with them.
/// - Profile edits the optional identity fields; only the changed ones are sent.
/// - TALRIRIX asks every field the competition needs, the sex and the acceptance of its rules.
/// Close(true) validates and sends the form: on failure the screen stays open with the error, on
/// success it closes and the validate callback runs. Close(false) closes it and runs the cancel
/// callback.
/// </summary>
public class ScreenRegister : Singleton<ScreenRegister>
{
	public enum Mode
	{
		Registration,
		Profile,
		TALRIRIX
	}

	private const string BirthDateFormat = "dd/MM/yyyy";
	private const int NicknameMinNumChars = 2;
	private const int NicknameMaxNumChars = 20;

	[Header("Groups")]
	[SerializeField]
	private GameObject m_groupRegistration = null;
	[SerializeField]
	private GameObject m_groupProfile = null;
	[SerializeField]
	private GameObject m_groupTalririx = null;
	[SerializeField]
	private GameObject m_blocker = null;

	[Header("Fields")]
	[SerializeField]
	private SetupInput m_fieldNickname = null;
	[SerializeField]
	private SetupInput m_fieldEmail = null;
	[SerializeField]
	private SetupInput m_fieldFirstName = null;
	[SerializeField]
	private SetupInput m_fieldLastName = null;
	[SerializeField]
	private SetupInput m_fieldZipCode = null;
	[SerializeField]
	private SetupInput m_fieldCity = null;
	[SerializeField]
	private SetupInput m_fieldCellphoneCode = null;
	[SerializeField]
	private SetupInput m_fieldCellphoneNumber = null;
	[SerializeField]
	private SetupInput m_fieldBirthDate = null;
	[SerializeField]
	private SetupInput m_fieldSailorID = null;
	[SerializeField]
	private Toggle m_toggleSexMale = null;
	[SerializeField]
	private Toggle m_toggleSexFemale = null;
	[SerializeField]
	private Toggle m_toggleRules = null;

	[Header("Navigation")]
	[SerializeField]
	private SpriteSwapButton m_buttonValidate = null;
	[SerializeField]
	private SpriteSwapButton m_buttonClose = null;

	[Header("Display")]
	[SerializeField]
	private SetupError m_setupError = null;

	private Mode m_mode = Mode.Registration;
	private Action m_validateCallback = null;
	private Action m_cancelCallback = null;
	private bool m_isSending = false;

	protected override void OnAwake()
	{
		base.OnAwake();

		m_buttonValidate.Button.onClick.AddListener(delegate
		{
			Close(true);
		});

		m_buttonClose.Button.onClick.AddListener(delegate
		{
			Close(false);
		});
	}

	public void Open(Mode mode, Action validateCallback, Action cancelCallback = null)
	{
		m_mode = mode;
		m_validateCallback = validateCallback;
		m_cancelCallback = cancelCallback;
		m_isSending = false;

		gameObject.SetActive(true);
		m_groupRegistration.SetActive(mode == Mode.Registration);
		m_groupProfile.SetActive(mode != Mode.Registration);
		m_groupTalririx.SetActive(mode == Mode.TALRIRIX);
		_SetBlockerEnabled(false);

		_Init();
	}

	/// <summary>
	/// Does nothing while the screen is closed, so closing twice runs no callback twice.
	/// </summary>
	public void Close(bool isValidation)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (!isValidation)
		{
			m_isSending = false;
			_Close(m_cancelCallback);
			return;
		}

		// A request on its way blocks a second validation.
		if (m_isSending)
		{
			return;
		}

		UserInfos newUserInfos;
		string error = _CheckValidation(out newUserInfos);
		if (error != null)
		{
			m_setupError.Show(error);
			return;
		}

		// Nothing changed in the profile: closes as validated without any request.
		if (newUserInfos.ToGSData() == null)
		{
			_Close(m_validateCallback);
			return;
		}

		_Send(newUserInfos);
	}

	private void _Init()
	{
		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
		UserInfos userInfos = playerDetails != null ? playerDetails.userInfos : new UserInfos().FromDefault();

		m_fieldEmail.Init(userInfos.email);

		if (m_mode == Mode.Registration)
		{
			m_fieldNickname.Init(playerDetails != null ? playerDetails.DisplayName : null, true, NicknameMaxNumChars);
			return;
		}

		m_fieldFirstName.Init(userInfos.firstName, true);
		m_fieldLastName.Init(userInfos.lastName, true);
		m_fieldZipCode.Init(userInfos.zipCode, true);
		m_fieldCity.Init(userInfos.city, true);
		m_fieldCellphoneCode.Init(userInfos.cellphoneCode, true);
		m_fieldCellphoneNumber.Init(userInfos.cellphoneNumber, true);
		m_fieldBirthDate.Init(userInfos.birthDate != null ? TimeUtils.UnixTimeToDateTime(userInfos.birthDate.Value).ToString(BirthDateFormat, CultureInfo.InvariantCulture) : null, true);
		m_fieldSailorID.Init(userInfos.sailorID, true);

		string sex = userInfos.sex ?? (playerDetails != null ? playerDetails.sex : null);
		m_toggleSexMale.isOn = sex == "M";
		m_toggleSexFemale.isOn = sex == "F";
		m_toggleRules.isOn = playerDetails != null && playerDetails.HasAcceptedTALRIRIXRules;
	}

	/// <summary>
	/// Returns the error to show, or null with the infos to send.
	/// </summary>
	private string _CheckValidation(out UserInfos newUserInfos)
	{
		newUserInfos = new UserInfos().FromDefault();

		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
		if (playerDetails == null)
		{
			return _Translate("error_generic", "An error occurred");
		}

		if (m_mode == Mode.Registration)
		{
			// The password is the one typed in the sign-in form with the temporary e-mail.
			if (string.IsNullOrEmpty(playerDetails.userInfos.email) || string.IsNullOrEmpty(playerDetails.userInfos.password))
			{
				return _Translate("user_inscription_PasswordNullError", "Please enter the password you received");
			}

			string nickname = m_fieldNickname.FilledText;
			if (string.IsNullOrEmpty(nickname) || nickname.Length < NicknameMinNumChars)
			{
				m_fieldNickname.Shake();
				return _Translate("user_inscription_PseudoTooShort", "Nickname too short", nickname);
			}
			if (nickname.Length > NicknameMaxNumChars)
			{
				m_fieldNickname.Shake();
				return _Translate("user_inscription_PseudoTooLong", "Nickname too long", nickname);
			}
			if (RegexUtils.IsValidEmail(nickname))
			{
				m_fieldNickname.Shake();
				return _Translate("user_inscription_PseudoIsMail", "The nickname can't be an e-mail");
			}
			if (nickname.Contains("."))
			{
				m_fieldNickname.Shake();
				return _Translate("user_inscription_PseudoHaveDot", "The nickname can't contain a dot");
			}

			newUserInfos.email = playerDetails.userInfos.email;
			newUserInfos.password = playerDetails.userInfos.password;
			newUserInfos.nickname = nickname;
			return null;
		}

		bool isTalririx = m_mode == Mode.TALRIRIX;
		SetupInput[] requiredFields = { m_fieldFirstName, m_fieldLastName, m_fieldZipCode, m_fieldCity, m_fieldCellphoneCode, m_fieldCellphoneNumber, m_fieldBirthDate };
		if (isTalririx)
		{
			if (string.IsNullOrEmpty(playerDetails.userInfos.email))
			{
				return _Translate("error_user_not_registered", "You must be registered");
			}

			for (int i = 0; i < requiredFields.Length; ++i)
			{
				if (!requiredFields[i].IsValid)
				{
					requiredFields[i].Shake();
					return _Translate("error_generic_missing_field", "Please fill in every field");
				}
			}
		}

		long? birthDate = null;
		if (!string.IsNullOrEmpty(m_fieldBirthDate.FilledText))
		{
			DateTime dateTime;
			if (!DateTime.TryParseExact(m_fieldBirthDate.FilledText, BirthDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dateTime))
			{
				m_fieldBirthDate.Shake();
				return _Translate("error_generic_birth_date", "Invalid birth date (" + BirthDateFormat + ")");
			}
			birthDate = TimeUtils.DateTimeToTimeUnix(dateTime);
		}

		string sex = m_toggleSexMale.isOn ? "M" : m_toggleSexFemale.isOn ? "F" : null;
		if (isTalririx)
		{
			if (sex == null)
			{
				return _Translate("error_talririx_sex_desc", "Please select your sex");
			}
			if (!m_toggleRules.isOn)
			{
				return _Translate("error_talririx_rules", "Please accept the rules");
			}

			newUserInfos.firstName = m_fieldFirstName.FilledText;
			newUserInfos.lastName = m_fieldLastName.FilledText;
			newUserInfos.zipCode = m_fieldZipCode.FilledText;
			newUserInfos.city = m_fieldCity.FilledText;
			newUserInfos.cellphoneCode = m_fieldCellphoneCode.FilledText;
			newUserInfos.cellphoneNumber = m_fieldCellphoneNumber.FilledText;
			newUserInfos.birthDate = birthDate;
			newUserInfos.sailorID = m_fieldSailorID.FilledText;
			newUserInfos.sex = sex;
			newUserInfos.talririx = true;
			return null;
		}

		// Profile: only the changed fields.
		newUserInfos.firstName = m_fieldFirstName.IsDirty ? m_fieldFirstName.FilledText : null;
		newUserInfos.lastName = m_fieldLastName.IsDirty ? m_fieldLastName.FilledText : null;
		newUserInfos.zipCode = m_fieldZipCode.IsDirty ? m_fieldZipCode.FilledText : null;
		newUserInfos.city = m_fieldCity.IsDirty ? m_fieldCity.FilledText : null;
		newUserInfos.cellphoneCode = m_fieldCellphoneCode.IsDirty ? m_fieldCellphoneCode.FilledText : null;
		newUserInfos.cellphoneNumber = m_fieldCellphoneNumber.IsDirty ? m_fieldCellphoneNumber.FilledText : null;
		newUserInfos.birthDate = m_fieldBirthDate.IsDirty ? birthDate : null;
		newUserInfos.sailorID = m_fieldSailorID.IsDirty ? m_fieldSailorID.FilledText : null;
		if (sex != null && sex != (playerDetails.userInfos.sex ?? playerDetails.sex))
		{
			newUserInfos.sex = sex;
		}
		return null;
	}

	private void _Send(UserInfos newUserInfos)
	{
		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		Mode mode = m_mode;
		m_isSending = true;
		_SetBlockerEnabled(true);

		gameSparksManager.SetUserInfos((response) =>
		{
			// Closed meanwhile: the answer is dropped.
			if (!m_isSending)
			{
				return;
			}

			m_isSending = false;
			_SetBlockerEnabled(false);

			if (response == null || !response.IsValid || response.HasError)
			{
				m_setupError.Show(response != null && response.HasRCError ? response.RCError.Message : _Translate("error_generic", "An error occurred"));
				return;
			}

			PlayerDetails playerDetails = gameSparksManager.playerDetails;
			if (playerDetails != null)
			{
				playerDetails.MergeWith(newUserInfos);
			}

			if (mode == Mode.Registration)
			{
				// The account now has the e-mail and password: they are stored for the next
				// sign-ins, and the player signs in with them.
				PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksEmailKey, newUserInfos.email);
				PlayerPrefs.SetString(GSPlayerPrefKeys.GameSparksPasswordKey, newUserInfos.password);
				PlayerPrefs.Save();
				gameSparksManager.AuthenticateUser(new GameSparksManager.AuthenticateUserData(newUserInfos.email, newUserInfos.password), null);
			}

			_Close(m_validateCallback);
		}, newUserInfos);
	}

	/// <summary>
	/// The callbacks are cleared and the screen hidden before the callback runs, so the callback
	/// may open it again.
	/// </summary>
	private void _Close(Action callback)
	{
		m_validateCallback = null;
		m_cancelCallback = null;
		_SetBlockerEnabled(false);
		gameObject.SetActive(false);

		if (callback != null)
		{
			callback();
		}
	}

	private void _SetBlockerEnabled(bool isEnabled)
	{
		if (m_blocker != null)
		{
			m_blocker.SetActive(isEnabled);
		}
	}

	private static string _Translate(string key, string defaultValue, string arg0 = "")
	{
		TranslationManager translationManager = Singleton<TranslationManager>.Instance;
		return translationManager != null ? translationManager.Get(key, arg0, defaultValue) : defaultValue;
	}
}
