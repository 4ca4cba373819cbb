/*
 * Fills a TextMeshPro text from TranslationManager using the current id, an argument taken from a
 * second lookup on locaArg0 and arg0, and defaultStr, optionally uppercased. While enabled it
 * follows language changes, and on enable it translates only when the shown language differs from
 * the current one. Every step is skipped when isForMobiles is false.
 */
#pragma warning disable 0168

using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TranslatedText : TextHelper
{
	[SerializeField] protected bool isUppercase = false;
	[SerializeField] protected string translationId = string.Empty;

	[SerializeField] protected string arg0 = string.Empty;
	[SerializeField] protected string locaArg0 = string.Empty;

	[SerializeField] protected string defaultStr = "*Placeholder*";
	protected bool m_isInit = false;
	
	protected Nullable<SystemLanguage> m_displayedLanguage = null;

	[SerializeField] protected bool isForMobiles = true;
	[SerializeField] protected bool isForWeb = true;
	[SerializeField] protected bool isForStandalone = true;

	/// <summary>
	/// The id actually displayed: Awake seeds it from translationId, and SetTranslationId or
	/// subclasses replace it.
	/// </summary>
	protected string id = string.Empty;

    /// <summary>
    /// Returns false only when isForMobiles is cleared.
    /// </summary>
    private bool _PlateformCheck
    {
        get
        {
            if (!isForMobiles)
                return false;

			return true;
        }
    }

    private void Awake()
	{
		id = translationId;
	}

	private void OnEnable()
	{
        if (!_PlateformCheck)
            return;

		// Skips work when the text already shows the current language, for example after being
		// disabled and re-enabled with no language change.
		if (!m_displayedLanguage.HasValue
		||m_displayedLanguage != TranslationManager.Instance.CurrentLanguage)
		{
			Translate();
		}

		if (TranslationManager.Instance != null)
		{
			TranslationManager.Instance.LanguageChanged += Translate;
		}
	}

	private void OnDisable()
	{
        if (!_PlateformCheck)
            return;

        if (TranslationManager.Instance != null)
		{
			TranslationManager.Instance.LanguageChanged -= Translate;
		}
	}

	protected void Translate()
    {
        if (!_PlateformCheck)
            return;

        // If the manager is missing or its language is not loaded, the text is blanked and
        // m_displayedLanguage cleared, so the next OnEnable translates again.
        if (TranslationManager.Instance != null
        && TranslationManager.Instance.IsCurrentLanguageLoaded)
		{
			TextMeshProUGUI.text = TranslationManager.Instance.Get(id, 
				TranslationManager.Instance.Get(locaArg0, string.Empty, arg0), 
				defaultStr);

			if (isUppercase)
			{
				TextMeshProUGUI.text = TextMeshProUGUI.text.ToUpper();
			}
			
			m_displayedLanguage = TranslationManager.Instance.CurrentLanguage;
		}
		else
		{
            TextMeshProUGUI.text = string.Empty;
			
			m_displayedLanguage = null;
		}
	}

	public void SetTranslationId (string translationId)
	{
		id = translationId;
		Translate();
	}

	/// <summary>
	/// Falls back to the serialized translationId while id is still empty, for example before Awake
	/// has run.
	/// </summary>
	public string GetTranslationId ()
	{
		if (id != string.Empty)
		{
			return id;
		}

		return translationId;
	}

	public void Refresh ()
	{
		Translate();
	}
}
