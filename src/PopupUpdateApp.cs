/*
 * Fills the app-update popup's two labels each time it is enabled. Loaded translations are used
 * first; otherwise built-in French or English text is chosen from the device language.
 */
using TMPro;
using UnityEngine;

public class PopupUpdateApp : MonoBehaviour
{
    public const string TagMainLabel = "app_update_desc";
    public const string TagButtonLabel = "app_update_title";

    [SerializeField] private TextMeshProUGUI m_labelMain;
    [SerializeField] private TextMeshProUGUI m_labelButton;

    private void OnEnable()
    {
        // get the preferred language of customer device
        SystemLanguage language;
        // The device language is used only when a TranslationManager exists and IsSupported
        // accepts it; every other case falls back to English.
        if (TranslationManager.Instance != null)
        {
            SystemLanguage? systemLanguage = Application.systemLanguage;
            if (systemLanguage != null)
            {
                SupportedLanguage supportedLanguage;
                if (systemLanguage.Value.IsSupported(out supportedLanguage))
                    language = systemLanguage.Value;
                else // Langauge not supported or unknown
                    language = SystemLanguage.English;
            }
            else // Langauge not supported or unknown
                language = SystemLanguage.English;
        }
        else // In case of translation error
            language = SystemLanguage.English;

        _SetTexts(language);
    }

    private void _SetTexts(SystemLanguage preferredLanguage)
    {
        bool isTranslationLoaded = TranslationManager.Instance != null && TranslationManager.Instance.IsCurrentLanguageLoaded;

        // A missing or empty translation falls back to the built-in text, so an empty entry still
        // shows a message.
        m_labelMain.text = isTranslationLoaded ? TranslationManager.Instance.Get(TagMainLabel) : null;
        if(string.IsNullOrEmpty(m_labelMain.text))
            m_labelMain.text = _GetDefaultMainLabel(preferredLanguage);

        m_labelButton.text = isTranslationLoaded ? TranslationManager.Instance.Get(TagButtonLabel) : null;
        if(string.IsNullOrEmpty(m_labelButton.text))
            m_labelButton.text = _GetDefaultButtonLabel(preferredLanguage);
    }

    /// <summary>
    /// Only French has its own text; every other language, supported or not, gets the English
    /// default.
    /// </summary>
    private string _GetDefaultMainLabel(SystemLanguage preferredLanguage)
    {
        switch (preferredLanguage)
        {
            case SystemLanguage.French: return "Veuillez mettre à jour le jeu pour profiter des dernières fonctionnalités";
            default: return "Please update the game to get the last features";
        }
    }

    private string _GetDefaultButtonLabel(SystemLanguage preferredLanguage)
    {
        switch (preferredLanguage)
        {
            case SystemLanguage.French: return "Mise à jour";
            default: return "App update";
        }
    }
}
