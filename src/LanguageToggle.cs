/*
 * Makes a toggle stand for one SystemLanguage and keeps its look in step with TranslationManager's
 * current language: it is on only when the two languages match. While enabled it listens to
 * LanguageChanged, so a switch made through any toggle refreshes every enabled LanguageToggle. A
 * user change asks the manager to switch to this toggle's language and plays a child sound. The
 * child color helpers and sound player are looked up lazily and cached.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class LanguageToggle : ToggleHelper
{

    /// <summary>
    /// Compared against TranslationManager.CurrentLanguage to decide the on state, and passed to
    /// ChangeLanguage when the toggle is changed.
    /// </summary>
    [SerializeField]
    SystemLanguage language = SystemLanguage.English;

    public SystemLanguage Language
    {
        get
        {
            return language;
        }
    }


    /// <summary>
    /// Filled on first access by GetComponentInChildren; if no such child exists the field stays
    /// null, the lookup repeats on each access, and callers skip the null.
    /// </summary>
    ImageSwitchColor 	m_colorSwitchImage = null;
    ImageSwitchColor    _ColorSwitchImage
    {
        get
        {
            if(m_colorSwitchImage == null)
            {
                m_colorSwitchImage = GetComponentInChildren<ImageSwitchColor>();
            }
            return m_colorSwitchImage;
        }
    }

    TextColorHelper 	m_colorSwitchText = null;
    TextColorHelper    _ColorSwitchText
    {
        get
        {
            if(m_colorSwitchText == null)
            {
                m_colorSwitchText = GetComponentInChildren<TextColorHelper>();
            }
            return m_colorSwitchText;
        }
    }

    PlaySound m_soundPlayer = null;
    PlaySound _SoundPlayer
    {
        get
        {
            if(m_soundPlayer == null)
            {
                m_soundPlayer = GetComponentInChildren<PlaySound>();
            }
            return m_soundPlayer;
        }
    }

    void 	OnEnable()
    {
        Singleton<SoundsManager>.Instance.MuteToggle(GetComponent<Toggle>());
        Singleton<SoundsManager>.Instance.UnmuteToggle(GetComponent<Toggle>());

        // Refreshes the display before subscribing, so a language change made while this object
        // was disabled still shows up.
        _OnLanguageChanged();
        TranslationManager manager = Singleton<TranslationManager>.Instance;
        //if not exist (debug mode) we don't need listeners
        if(manager != null)
        {
            // Removing before adding keeps a single subscription even if OnEnable runs again
            // without a matching OnDisable.
            manager.LanguageChanged -= _OnLanguageChanged;
            manager.LanguageChanged += _OnLanguageChanged;
        }
    }

    void 	OnDisable()
    {
        TranslationManager manager = Singleton<TranslationManager>.Instance;
        //if not exist (debug mode) we don't need listeners
        if(manager != null)
        {
            manager.LanguageChanged -= _OnLanguageChanged;
        }
    }



    //override ForceOn for display feedback instantly
    protected override bool GetDefault()
    {
        // Recomputes the on state from the current language, so the value returned below is the
        // language-derived state rather than whatever the Toggle held before.
        _OnLanguageChanged();

        return Toggle.isOn;
    }


    /// <summary>
    /// The on argument is not read: any value change requests this toggle's language, unless the
    /// manager already uses it. A real change raises LanguageChanged, which sets the on state of
    /// each subscribed toggle.
    /// </summary>
    protected override void OnValueChanged(bool on)
    {
        TranslationManager manager = Singleton<TranslationManager>.Instance;
        //if device is already on that language, don't change lang
        if(manager != null && manager.CurrentLanguage != language)
        {
            //change language
            manager.ChangeLanguage(language);
        }

        PlaySound player = _SoundPlayer;
        if(player != null)
        {
            player.Play();
        }
    }

    void _OnLanguageChanged()
    {
        TranslationManager manager = Singleton<TranslationManager>.Instance;

        // With no manager every toggle computes false and shows off.
        bool isOn = manager != null && manager.CurrentLanguage == language;

        _OnLanguageChanged(isOn);
    }

    void _OnLanguageChanged(bool isOn)
    {
        ImageSwitchColor switchImage = _ColorSwitchImage;
        if(switchImage != null)
        {
            switchImage.SetOn(isOn);
        }
        TextColorHelper switchText = _ColorSwitchText;
        if(switchText != null)
        {
            switchText.SetOn(isOn);
        }

        // Colors are set first, then the computed state goes to ToggleHelper's ForceOn.
        ForceOn(isOn, false);
    }
}
