/*
 * Drives the WindSimulator's playback from the UI. A timeline slider sets the simulated time, two
 * buttons step the time multiplier between 1 and 10, and a toggle switches contrast. Show rebinds
 * every listener, replacing earlier ones so repeated opens do not stack handlers. It then
 * refreshes the multiplier text and the timeline label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RaceEditorPopupWindTime : MonoBehaviour
{
    [SerializeField] private WindSimulator windSim = null;

    [SerializeField]
    private Slider timelineSlider;

    [SerializeField]
    private Button timeMultiplierIncrease;
    [SerializeField]
    private Button timeMultiplierDecrease;

    [SerializeField]
    private TextMeshProUGUI timeMultiplierText;

    [SerializeField]
    private TextMeshProUGUI timelineLabel;

    [SerializeField]
    private Toggle contrastToggle;

    private WindManager windManager;


    public bool IsContrastOn
    {
        get { return contrastToggle ? contrastToggle.isOn : false; }
        set
        {
            if (contrastToggle)
            {
                contrastToggle.isOn = value;
            }
        }
    }

    private void Awake()
    {
    }

    public void Show()
    {
        windManager = Singleton<WindManager>.Instance;
        if (windManager != null && windManager.Wind != null)
        {
            // The toggle is synced from the simulator before its listener is rebound below.
            IsContrastOn = windSim.isContrastOn;
            gameObject.SetActive(true);
        }
        if (contrastToggle)
        {
            contrastToggle.onValueChanged.RemoveAllListeners();
            contrastToggle.onValueChanged.AddListener(OnContrastToggled);
        }
        if (timelineSlider)
        {
            timelineSlider.onValueChanged.RemoveAllListeners();
            timelineSlider.onValueChanged.AddListener(OnTimelineUpdated);
        }
        if (timeMultiplierIncrease)
        {
            timeMultiplierIncrease.onClick.RemoveAllListeners();
            timeMultiplierIncrease.onClick.AddListener(() => { OnTimeMultiplierUpdated(1) ; });
        }

        if (timeMultiplierDecrease)
        {
            timeMultiplierDecrease.onClick.RemoveAllListeners();
            timeMultiplierDecrease.onClick.AddListener(() => { OnTimeMultiplierUpdated(-1); });
        }

        // A zero step only clamps the current multiplier and redraws the multiplier text and
        // timeline label.
        OnTimeMultiplierUpdated(0);
    }
    private void OnTimeMultiplierUpdated(int timeMultiplierIncrement)
    {
        windSim.timeMultiplier += timeMultiplierIncrement;

        if (windSim.timeMultiplier < 1.0f)
        {
            windSim.timeMultiplier = 1.0f;
        }

        if (windSim.timeMultiplier > 10.0f)
        {
            windSim.timeMultiplier = 10.0f;
        }

        // Example: at 10, a +1 step gives 11, which is clamped back to 10 and shown as "time x10".
        timeMultiplierText.text = string.Format("time x{0}", (int)windSim.timeMultiplier);
        

        OnTimelineUpdated(timelineSlider.value);
    }

    private void OnContrastToggled(bool contrastOn)
    {
        windSim.isContrastOn = contrastOn;
    }

    private void OnTimelineUpdated(float time)
    {
        
        if (timelineLabel)
        {
            // The label shows slider time scaled by the multiplier. For example, 45 at x3 gives
            // 135 seconds, shown as 02:15. roomTime still receives the unscaled slider value.
            float displayTime = time * windSim.timeMultiplier;
            int min = Mathf.FloorToInt(displayTime / 60.0f);
            int sec = (int)displayTime - min * 60;
            timelineLabel.text = string.Format("{0:00}:{1:00}", min, sec);
        }
        windSim.roomTime = time;
    }
}
