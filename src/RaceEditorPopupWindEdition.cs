/*
 * Edits a wind configuration through sliders and a name field. Show loads the simulator's current
 * config into WindEditable, whose setter fills every slider. ApplyChanges and ExportJson read its
 * getter, which builds a GSWindConfig from the slider values. Each EditableSlider keeps the value
 * it was initialised with and turns its label red once the value differs from it. Amplitude and
 * sinusoid groups find their sliders by child name under their root. ApplyChanges sends the built
 * config back to the simulator, and ExportJson copies its JSON to the clipboard and displays it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceEditorPopupWindEdition : MonoBehaviour
{
    [SerializeField] private WindSimulator windSim = null;

    /// <summary>
    /// Fetched from the WindManager singleton on each Show. The popup only loads and opens when the
    /// manager and its Wind exist.
    /// </summary>
    private WindManager windManager;

    [System.Serializable]
    public struct EditableSlider
    {
        public Slider slider;
        public string labelFormat;
        public TextMeshProUGUI labelText;

        /// <summary>
        /// Holds the value given to the last Init. CurrentValue falls back to it when there is no
        /// slider, and the label turns red whenever the shown value differs from it.
        /// </summary>
        private float initValue;

        public float CurrentValue
        {
            get
            {
                if (slider != null)
                {
                    return slider.value;
                }
                return initValue;
            }
        }

        /// <summary>
        /// When sliderRoot is given, the first Slider and TextMeshProUGUI below it, inactive ones
        /// included, replace the serialized references. A label format left empty is taken from the
        /// label's current text. Listeners are cleared before adding, so repeated Init calls do not
        /// stack handlers.
        /// </summary>
        public void Init(float defaultValue, Transform sliderRoot = null)
        {
            if (sliderRoot)
            {
                if (sliderRoot.GetComponentInChildren<Slider>(true))
                    slider = sliderRoot.GetComponentInChildren<Slider>(true);

                if (sliderRoot.GetComponentInChildren<TextMeshProUGUI>(true))
                {
                    labelText = sliderRoot.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (string.IsNullOrEmpty(labelFormat))
                        labelFormat = labelText.text;
                }
            }

            initValue = defaultValue;
            // Pushes the default into the slider and label. The label starts black because
            // newValue equals initValue.
            OnValueUpdated(defaultValue);
            if (slider)
            {
                slider.onValueChanged.RemoveAllListeners();
                slider.onValueChanged.AddListener(OnValueUpdated);
            }
        }

        public void OnValueUpdated(float newValue)
        {
            if (slider)
                slider.value = newValue;

            if (labelText)
            {
                // Example: with labelFormat "Speed {0}", an initial value of 10 and a new value of
                // 12.5, the label reads "Speed 12.5" in red.
                labelText.color = newValue != initValue ? Color.red : Color.black;
                // The "0.##" format shows at most two decimals and drops trailing zeros, so 3.10
                // becomes "3.1" and 4 becomes "4".
                string strValue = string.Format("{0:0.##}", newValue);
                labelText.text = !string.IsNullOrEmpty(labelFormat) ? string.Format(labelFormat, strValue) : strValue;
            }
        }
    }

    [System.Serializable]
    public struct EditableAmplitude
    {
        public Transform root;
        public EditableSlider tws;
        public EditableSlider dTws;
        public EditableSlider dTwd;

        private const string twsRootName = "twsValue";
        private const string dTwsRootName = "dTwsValue";
        private const string dTwdRootName = "dTwdValue";

        public void Init(GSWindConfig.GSWindConfigAmplitudeVsTWS ampConf)
        {
            // Transform.Find with a plain name searches only direct children. If it returns null,
            // the serialized slider and label are kept.
            tws.Init(ampConf.tws, root.Find(twsRootName));
            dTws.Init(ampConf.dTws, root.Find(dTwsRootName));
            dTwd.Init(ampConf.dTwd, root.Find(dTwdRootName));
        }

        public GSWindConfig.GSWindConfigAmplitudeVsTWS Get()
        {
            // Slider values are truncated toward zero into ints, so 7.9 becomes 7.
            GSWindConfig.GSWindConfigAmplitudeVsTWS ampConf = new GSWindConfig.GSWindConfigAmplitudeVsTWS
            {
                tws = (int)tws.CurrentValue,
                dTws = (int)dTws.CurrentValue,
                dTwd = (int)dTwd.CurrentValue
            };
            return ampConf;
        }
    }

    [System.Serializable]
    public struct EditableSinusoid
    {
        public Transform root;
        public EditableSlider periodMin;
        public EditableSlider periodMax;
        public EditableSlider twsCorr;
        public EditableSlider twdCorr;

        private const string periodMinName = "periodMinValue";
        private const string periodMaxName = "periodMaxValue";
        private const string twsCorrName = "twsCorrValue";
        private const string twdCorrName = "twdCorrValue";

        public void Init(GSWindConfig.GSWindConfigSinusoidItem sinItem)
        {
            periodMin.Init(sinItem.periodMin, root.Find(periodMinName));
            periodMax.Init(sinItem.periodMax, root.Find(periodMaxName));
            twsCorr.Init(sinItem.twsCorr, root.Find(twsCorrName));
            twdCorr.Init(sinItem.twdCorr, root.Find(twdCorrName));
        }

        public GSWindConfig.GSWindConfigSinusoidItem Get()
        {
            // Periods are truncated to ints and correlations keep their float values. wlCorr is
            // always written as 0.05, whatever the loaded config held.
            GSWindConfig.GSWindConfigSinusoidItem sinItem = new GSWindConfig.GSWindConfigSinusoidItem
            {
                periodMin = (int)periodMin.CurrentValue,
                periodMax = (int)periodMax.CurrentValue,
                twsCorr = twsCorr.CurrentValue,
                twdCorr = twdCorr.CurrentValue,
                wlCorr = 0.05f
            };
            return sinItem;
        }
    }

    [System.Serializable]
    public struct WindEditable
    {
        [Header("Global")]
        [SerializeField]
        public TMP_InputField windName;

        [SerializeField]
        public EditableSlider tws;
        [SerializeField]
        public EditableSlider twd;

        [SerializeField]
        public EditableAmplitude[] amplitudes;

        public EditableSinusoid[] meanSinusoids;
        public EditableSinusoid[] localSinusoids;

        private GSWindConfig _currentWindConfig;

        /// <summary>
        /// Each read copies the stored config, writes the slider values into the copy and returns
        /// it, so the config it was given (the simulator's) is never written.
        /// </summary>
        public GSWindConfig currentWindConfig
        {
            get
            {
                // Fields without a slider carry over through this JSON round trip. An empty name
                // field keeps the stored description.
                _currentWindConfig = JsonUtility.FromJson<GSWindConfig>(_currentWindConfig.ToString());
                if (windName != null && !string.IsNullOrEmpty(windName.text))
                {
                    _currentWindConfig.description = windName.text;
                }

                _currentWindConfig.WindSpeedMean = tws.CurrentValue;
                _currentWindConfig.WindDirectionMean = twd.CurrentValue;

                List<GSWindConfig.GSWindConfigAmplitudeVsTWS> amplitudeSinusoid = new List<GSWindConfig.GSWindConfigAmplitudeVsTWS>();

                // The lists are rebuilt from the editor arrays. The config therefore gets exactly
                // as many amplitude and sinusoid entries as there are editors, whatever counts it
                // was loaded with.
                for (int i = 0; i < amplitudes.Length; ++i)
                {
                    amplitudeSinusoid.Add(amplitudes[i].Get());
                }
                _currentWindConfig.wind_amplitude_vs_tws = amplitudeSinusoid;

                List<GSWindConfig.GSWindConfigSinusoidItem> meanSin = new List<GSWindConfig.GSWindConfigSinusoidItem>();

                for (int i = 0; i < meanSinusoids.Length; ++i)
                {
                    meanSin.Add(meanSinusoids[i].Get());
                }

                List<GSWindConfig.GSWindConfigSinusoidItem> localSin = new List<GSWindConfig.GSWindConfigSinusoidItem>();

                for (int i = 0; i < localSinusoids.Length; ++i)
                {
                    localSin.Add(localSinusoids[i].Get());
                }

                GSWindConfig.GSWindConfigSinusoid sinusoid = new GSWindConfig.GSWindConfigSinusoid
                {
                    mean = meanSin,
                    local = localSin
                };
                _currentWindConfig.sinusoid = sinusoid;

                return _currentWindConfig;
            }
            set
            {
                _currentWindConfig = value;
                if (windName != null)
                {
                    windName.text = _currentWindConfig.description;
                }

                // tws and twd are initialised without a root, so they keep their serialized slider
                // and label.
                tws.Init(_currentWindConfig.WindSpeedMean);
                twd.Init(_currentWindConfig.WindDirectionMean);

                if (amplitudes != null)
                {
                    for (int i = 0; i < amplitudes.Length; i++)
                    {
                        // Config entries beyond the editor count are ignored. Editors beyond the
                        // entry count keep their previous values.
                        if (_currentWindConfig.wind_amplitude_vs_tws.Count > i)
                        {
                            amplitudes[i].Init(_currentWindConfig.wind_amplitude_vs_tws[i]);
                        }
                    }
                }

                if (_currentWindConfig.sinusoid != null)
                {
                    if (_currentWindConfig.sinusoid.local != null && localSinusoids != null)
                    {
                        for (int i = 0; i < localSinusoids.Length; ++i)
                        {
                            if (_currentWindConfig.sinusoid.local.Count > i)
                            {
                                localSinusoids[i].Init(_currentWindConfig.sinusoid.local[i]);
                            }
                        }
                    }

                    if (_currentWindConfig.sinusoid.mean != null && meanSinusoids != null)
                    {
                        for (int i = 0; i < meanSinusoids.Length; ++i)
                        {
                            if (_currentWindConfig.sinusoid.mean.Count > i)
                            {
                                meanSinusoids[i].Init(_currentWindConfig.sinusoid.mean[i]);
                            }
                        }
                    }
                }
            }
        }
    }

    [Header("Wind params")]
    [SerializeField]
    private WindEditable windEditable;

    [Header("Other")]
    [SerializeField]
    private TextMeshProUGUI exportDone;

    #region methods
    [SerializeField]
    private GameObject exportWindow;

    [SerializeField]
    private TMP_InputField exportText;

    private void Awake()
    {
    }

    public void Show()
    {
        windManager = Singleton<WindManager>.Instance;
        if (windManager != null && windManager.Wind != null)
        {
            // The popup is refilled and opened only when a wind is active. The export notice is
            // hidden either way.
            windEditable.currentWindConfig = windSim.CurrentWindConfig;
            gameObject.SetActive(true);
        }
        if (exportDone)
        {
            exportDone.gameObject.SetActive(false);
        }
    }

    public void ApplyChanges()
    {
        // Each read of currentWindConfig builds a new config object from JSON, so the simulator
        // receives an object separate from the one Show loaded.
        windSim.SetupWind(windEditable.currentWindConfig);
    }

    public void ExportJson()
    {
        // The built config's ToString output serves as its JSON here, the same form the getter
        // parses.
        string json = windEditable.currentWindConfig.ToString();

        Debug.LogWarning(" Wind config JSON : " + json);

        if (!string.IsNullOrEmpty(json))
        {
            json.CopyToClipboard();
            if (exportText)
            {
                exportText.text = json;
            }
            if (exportWindow)
            {
                exportWindow.gameObject.SetActive(true);
            }
            if (exportDone)
            {                
                exportDone.gameObject.SetActive(true);
            }
        }
    }
    #endregion methods
}
