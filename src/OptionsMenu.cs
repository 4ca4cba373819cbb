/*
 * Settings panel pairing on/off toggles for music, sound, quality, reflections and debug rules. On
 * enable it hides the controls container, the listed transforms and the player info, then one
 * frame later reads each setting into its pair and starts listening. Setup order matters: toggles
 * are muted, values assigned, listeners added, then toggles unmuted, so the initial assignments
 * call no setter. Music, sound and quality are saved through their managers; reflections and debug
 * mode go to PlayerPrefs as 1 or 0. On disable it reactivates the listed transforms, shows player
 * info again in the lobby and removes the listeners.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Public so other code can read the same stored reflection setting.
    /// </summary>
    public const string PlayerPrefKey_Reflection = "obraren.quality.reflection";

    /// <summary>
    /// Each is deactivated in OnEnable and reactivated in OnDisable, whatever its active state was
    /// before.
    /// </summary>
    [SerializeField]
    private Transform[] m_transformsToHideOnEnable;

    [SerializeField]
    Toggle musicOn, musicOff;
    [SerializeField]
    Toggle soundOn, soundOff;
    [SerializeField]
    Toggle qualityOn, qualityOff;
    [SerializeField]
    Toggle debugRulesOn, debugRulesOff;

    [SerializeField]
    private Toggle m_reflectionsOn, m_reflectionsOff;

    [SerializeField]
    private GameObject m_controlsContainer;

    /// <summary>
    /// Null means the setting has not yet been read from PlayerPrefs.
    /// </summary>
    private bool? m_areReflectionsEnabled;

    const string debugModeKey = "_debugRules";
    public static bool DebugMode
    {
        get
        {
            // Defaults to 0, so debug mode is off until set; any non-zero value counts as on.
            // Unlike ReflectionEnabled, the setter does not call PlayerPrefs.Save.
            return PlayerPrefs.GetInt(debugModeKey, 0) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(debugModeKey, value ? 1 : 0);
        }
    }

    public bool ReflectionEnabled
    {
        get
        {
            if (!m_areReflectionsEnabled.HasValue)
            {
                // Read once, then served from the cache; only a stored value above 0 counts as
                // enabled.
                m_areReflectionsEnabled = PlayerPrefs.GetInt(PlayerPrefKey_Reflection, 0) > 0;
            }

            return m_areReflectionsEnabled.Value;
        }
        set
        {
            // Writes and saves only on the first set or a real change: with the cache already
            // true, setting true writes nothing.
            if (!m_areReflectionsEnabled.HasValue || value != m_areReflectionsEnabled.Value)
            {
                m_areReflectionsEnabled = value;

                PlayerPrefs.SetInt(PlayerPrefKey_Reflection, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    void OnEnable()
    {


        if (m_controlsContainer != null)
        {
            m_controlsContainer.SetActive(false);
        }

        //hide all
        if (m_transformsToHideOnEnable == null)
        {
            // An empty array lets this loop and the one in OnDisable run without a null check.
            m_transformsToHideOnEnable = new Transform[0];
        }

        foreach (Transform tr in m_transformsToHideOnEnable)
        {
            if (tr != null)
            {
                tr.gameObject.SetActive(false);
            }
        }

        PlayerInfoHelper playerInfos = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfos != null)
        {
            playerInfos.gameObject.SetActive(false);
        }

        // The coroutine belongs to this component, so deactivating the GameObject before the next
        // frame stops it and no listeners are added.
        StartCoroutine(_DelayedSetup());
    }


    void OnDisable()
    {
        //show all
        foreach (Transform tr in m_transformsToHideOnEnable)
        {
            if (tr != null)
            {
                tr.gameObject.SetActive(true);
            }
        }

        GameManager gameMgr = Singleton<GameManager>.Instance;
        SceneController scMgr = gameMgr != null ? gameMgr.SceneController : null;
        // Outside the lobby scene the player info stays hidden after the menu closes.
        if (scMgr != null && scMgr.IsInLobbyScene)
        {
            PlayerInfoHelper playerInfos = Singleton<PlayerInfoHelper>.Instance;
            if (playerInfos != null)
                playerInfos.Show();
        }


        //remove listeners
        if(musicOn)
        {
            // Removing here lets the next enable add each listener again without doubling it;
            // removing one that was never added has no effect.
            musicOn.onValueChanged.RemoveListener(SetMusic);
        }
        if(soundOn)
        {
            soundOn.onValueChanged.RemoveListener(SetSound);
        }
        if(qualityOn)
        {
            qualityOn.onValueChanged.RemoveListener(SetQualityLevel);
        }
        if(debugRulesOn)
        {
            debugRulesOn.onValueChanged.RemoveListener(SetDebugRulesMode);
        }

        if (m_reflectionsOn != null)
        {
            m_reflectionsOn.onValueChanged.RemoveListener(_SetReflectionsEnabled);
        }
    }

    //waiting for all managers to be done onEnable
    IEnumerator _DelayedSetup()
    {
        // One frame gives the managers time to run their own OnEnable.
        yield return null;

        // If any manager is missing, setup stops: toggles keep their serialized values and get no
        // listeners.
        if (Singleton<SoundsManager>.Instance == null
            || Singleton<InputManager>.Instance == null
            || Singleton<QualityManager>.Instance == null)
            yield break;

        //prevent toggle sound on init
        Singleton<SoundsManager>.Instance.MuteToggle(musicOn);
        Singleton<SoundsManager>.Instance.MuteToggle(musicOff);
        Singleton<SoundsManager>.Instance.MuteToggle(soundOn);
        Singleton<SoundsManager>.Instance.MuteToggle(soundOff);
        Singleton<SoundsManager>.Instance.MuteToggle(qualityOn);
        Singleton<SoundsManager>.Instance.MuteToggle(qualityOff);
        Singleton<SoundsManager>.Instance.MuteToggle(debugRulesOn);
        Singleton<SoundsManager>.Instance.MuteToggle(debugRulesOff);
        Singleton<SoundsManager>.Instance.MuteToggle(m_reflectionsOn);
        Singleton<SoundsManager>.Instance.MuteToggle(m_reflectionsOff);

        //setup displays toggles
        if(musicOn)
        {
            // Each Off toggle below is set to the inverse of its On partner after that partner is
            // assigned.
            musicOn.isOn = Singleton<SoundsManager>.Instance.MusicEnabled;
        }
        if(musicOff)
        {
            //inverted
            musicOff.isOn = !musicOn.isOn;
        }
        if(soundOn)
        {
            soundOn.isOn = Singleton<SoundsManager>.Instance.SoundEnabled;
        }
        if(soundOff)
        {
            //inverted
            soundOff.isOn = !soundOn.isOn;
        }
        if(qualityOn)
        {
            // fantastic = auto adjust off
            qualityOn.isOn = !Singleton<QualityManager>.Instance.AutoAdjust;
        }
        if(qualityOff)
        {
            //inverted
            qualityOff.isOn = !qualityOn.isOn;
        }
        if (m_reflectionsOn != null)
        {
            m_reflectionsOn.isOn = ReflectionEnabled;
        }
        if (m_reflectionsOff != null)
        {
            // inverted
            m_reflectionsOff.isOn = !m_reflectionsOn.isOn;
        }
        if (debugRulesOn)
        {
            debugRulesOn.isOn = DebugMode;
        }
        if (debugRulesOff)
        {
            //inverted
            debugRulesOff.isOn = !debugRulesOn.isOn;
        }


        //add listeners
        if(musicOn)
        {
            // Only the On toggle of each pair gets a listener, and it is added only after the
            // values above are set, so those assignments call none of the setters.
            musicOn.onValueChanged.AddListener(SetMusic);
        }
        if(soundOn)
        {
            soundOn.onValueChanged.AddListener(SetSound);
        }
        if(qualityOn)
        {
            qualityOn.onValueChanged.AddListener(SetQualityLevel);
        }
        if(debugRulesOn)
        {
            debugRulesOn.onValueChanged.AddListener(SetDebugRulesMode);
        }

        if (m_reflectionsOn != null)
        {
            m_reflectionsOn.onValueChanged.AddListener(_SetReflectionsEnabled);
        }

        // Unmuted only after values and listeners are in place.
        Singleton<SoundsManager>.Instance.UnmuteToggle(musicOn);
        Singleton<SoundsManager>.Instance.UnmuteToggle(musicOff);
        Singleton<SoundsManager>.Instance.UnmuteToggle(soundOn);
        Singleton<SoundsManager>.Instance.UnmuteToggle(soundOff);
        Singleton<SoundsManager>.Instance.UnmuteToggle(qualityOn);
        Singleton<SoundsManager>.Instance.UnmuteToggle(qualityOff);
        Singleton<SoundsManager>.Instance.UnmuteToggle(debugRulesOn);
        Singleton<SoundsManager>.Instance.UnmuteToggle(debugRulesOff);
        Singleton<SoundsManager>.Instance.UnmuteToggle(m_reflectionsOn);
        Singleton<SoundsManager>.Instance.UnmuteToggle(m_reflectionsOff);

    }

    /// <summary>
    /// Checked means no auto-adjust and a forced High level; unchecked re-enables auto-adjust and
    /// leaves the level to QualityManager. Either way the choice is saved at once.
    /// </summary>
    void SetQualityLevel(bool fantastic)
    {
        Singleton<QualityManager>.Instance.SetupAutoAdjust(!fantastic);
        if (fantastic)
        {
            Singleton<QualityManager>.Instance.SetQualityLevel(QualityManager.QualityLevel.High);
        }
        Singleton<QualityManager>.Instance.ForceSave();
    }

    /// <summary>
    /// Receives musicOn's isOn, the same value that was read from MusicEnabled at setup, passes it
    /// to SetupMusicEnabled and saves.
    /// </summary>
    void SetMusic(bool mute)
    {
        Singleton<SoundsManager>.Instance.SetupMusicEnabled(mute);
        Singleton<SoundsManager>.Instance.ForceSave();
    }

    /// <summary>
    /// Same as SetMusic for sound effects, using soundOn's value.
    /// </summary>
    void SetSound(bool mute)
    {
        Singleton<SoundsManager>.Instance.SetupSoundEnabled(mute);
        Singleton<SoundsManager>.Instance.ForceSave();
    }

    void SetDebugRulesMode(bool debugOn)
    {
        // Stored through the DebugMode setter in PlayerPrefs.
        DebugMode = debugOn;
    }

    void _SetReflectionsEnabled(bool value)
    {
        // Through the property, so an unchanged value writes no prefs.
        ReflectionEnabled = value;
    }
}
