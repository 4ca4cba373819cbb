/*
 * Fills a language dropdown from the translation manager's supported languages, each entry with a
 * flag sprite downloaded by URL, and switches the language when the user picks another entry.
 * Start copies the language list and starts a coroutine. That coroutine loads the flags one after
 * another, waits until the current language is loaded, then builds the options and selects the
 * current language. Changing the language reruns the same coroutine, so the labels are rebuilt in
 * the new language.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LanguageSelector : MonoBehaviour
{

	[SerializeField]
	private TMP_Dropdown langDropdown;

	private TranslationManager translationManager;

	/// <summary>
	/// Stays an empty list when no translation manager exists, so the dropdown then gets no
	/// options; its order matches the option indices that OnLanguageChanged receives.
	/// </summary>
	private List<SupportedLanguage> langSupported;

	/// <summary>
	/// Keyed by system language; only the first sprite loaded for each language is kept.
	/// </summary>
	private Dictionary<SystemLanguage, Sprite> flagSprites;


	void Awake()
	{
		this.translationManager = Singleton<TranslationManager>.Instance;

		flagSprites = new Dictionary<SystemLanguage, Sprite>();

	}


	// Use this for initialization
	void Start()
	{
		langSupported = new List<SupportedLanguage>();
		if (this.translationManager != null)
		{
			this.langSupported = translationManager.SupportedLanguages;
		}

		if (langDropdown != null)
		{
			InitDropDown();
			langDropdown.onValueChanged.AddListener(OnLanguageChanged);
		}
	}

	private void InitDropDown()
	{
		StartCoroutine(SetDropDown());
	}

	private IEnumerator SetDropDown()
	{

		yield return LoadFlags();
		// Options are built only after the current language has loaded, so translated labels and
		// the current language are available for the selected index.
		yield return new WaitUntil(() => translationManager.IsCurrentLanguageLoaded);
		SetDropDownOptions();
	}


	private IEnumerator LoadFlags()
	{
		if (this.langSupported != null && this.langSupported.Count > 0)
		{
			foreach (SupportedLanguage lang in this.langSupported)
			{
				int tries = 0;
				if (lang.systemLanguage != SystemLanguage.Unknown)
				{
					string flagUrl = CountryHelper.GetFlagUrl(lang.code, CountryHelper.FlagSize.Fs64);
					yield return ImageUtils.LoadImage(flagUrl, (UnityEngine.Texture2D texture) =>
					{
						OnFlagLoaded(lang.systemLanguage, texture);
					});

					// Waits at most 100 frames for the callback to add the sprite before moving on
					// to the next language, which may then be listed without a flag.
					while (!flagSprites.ContainsKey(lang.systemLanguage) && tries < 100)
					{
						yield return new WaitForEndOfFrame();
						tries++;
					}

				}
			}
		}
	}

	private void OnFlagLoaded(SystemLanguage systemLanguage, Texture2D texture)
	{
		float flagSize = 64.0f;
		// Cuts a 64x64 pixel area from the texture's bottom-left corner, with a centered pivot and
		// 100 pixels per unit.
		Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, flagSize, flagSize), new Vector2(0.5f, 0.5f),
			100.0f);

		if (!this.flagSprites.ContainsKey(systemLanguage))
		{
			this.flagSprites.Add(systemLanguage, sprite);
		}
	}


	/// <summary>
	/// sets the options of language dropdown., including the corresponding flags
	/// </summary>
	private void SetDropDownOptions()
	{
		if (langDropdown != null)
		{
			// Stays -1 if the current language is not in the list, and then the dropdown's
			// selected value is left as it was.
			int index = -1;
			List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

			string optionText;
			int listIdx = 0;
			foreach (SupportedLanguage supLang in this.langSupported)
			{
				optionText = translationManager.Get(supLang.tag, string.Empty, supLang.label);
				if (flagSprites.ContainsKey(supLang.systemLanguage))
				{
					options.Add(new TMP_Dropdown.OptionData(optionText, flagSprites[supLang.systemLanguage]));
				}
				else
				{
					options.Add(new TMP_Dropdown.OptionData(optionText));
				}
				if (this.translationManager.CurrentLanguage == supLang.systemLanguage)
				{
					index = listIdx;
				}
				listIdx++;
			}

			langDropdown.options = options;

			if (index >= 0)
			{
				langDropdown.value = index;
			}
		}
	}
	/// <summary>
	/// called when the user has selected another language in the dropdown
	/// </summary>
	private void OnLanguageChanged(int langIdx)
	{
		SupportedLanguage selLang = this.langSupported[langIdx];
		// Picking the language that is already current does nothing; setting the dropdown value in
		// SetDropDownOptions also reaches this listener, and this check ignores that call.
		if (this.translationManager != null && this.translationManager.CurrentLanguage != selLang.systemLanguage)
		{
			this.translationManager.ChangeLanguage(selLang.systemLanguage);
			// Reruns flag loading and option building so the labels show in the new language.
			InitDropDown();
		}
	}

	private void OnDestroy()
	{
		if (langDropdown != null)
		{
			langDropdown.onValueChanged.RemoveListener(OnLanguageChanged);
		}
	}



}
