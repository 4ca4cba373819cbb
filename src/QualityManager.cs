/*
 * Steps a three-level quality setting from a rolling frame-rate average, and reports whether
 * network round-trip variance allows a proper game experience. Each frame, Update writes the
 * current FPS into a ring buffer and averages it. When auto adjust is on and the settle delay
 * since the last change or scene load has passed, it lowers the level below the min threshold or
 * raises it above the max. A coroutine checks the network every two seconds and raises the changed
 * event only when the result flips. AutoAdjust and the level are saved through the base class's
 * OnLoad and OnSave hooks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class QualityManager : PlayerPrefsManager<QualityManager>
{
    private const string QualitySettingsKey = "QualitySettings";
    private const string AutoAdjustKey = "AutoAdjust";

    private float changeSettingsTime;

    public float globalAverageFPS;
    /// <summary>
    /// Number of full buffer windows averaged into globalAverageFPS since the last scene load.
    /// </summary>
    private float fpsRangeIndex;
    private bool recordFps;

    private int fpsBufferIndex;

    private int frameRange = 60;
    private int[] fpsBuffer;

    public event UnityAction<bool> OnIsProperGameExperienceChanged
    {
        add
        {
            onIsProperGameExperienceChanged.AddListener(value);
        }
        remove
        {
            onIsProperGameExperienceChanged.RemoveListener(value);
        }
    }

    /// <summary>
    /// Threshold in milliseconds compared against NetworkManager.RoundTripVarianceTimeMs.
    /// </summary>
    [SerializeField] private int minPingForProperGameExperience = 200;
    [SerializeField] private float autoAdjustTimeAfterLevelLoad = 10;
    [SerializeField] private float minFpsToChangeSettings = 25;
    [SerializeField] private float maxFpsToChangeSettings = 60;
    [SerializeField] private bool defaultAutoAdjust = true;

    public bool IsProperGameExperience { get; private set; }

    private bool properGameExperienceEnabled = true;
    public bool ProperGameExperienceEnabled { get => properGameExperienceEnabled; set => properGameExperienceEnabled = value; }

    public bool AutoAdjust { get; private set; }
    public float Fps { get; private set; }

    [SerializeField] public UnityEventBool onIsProperGameExperienceChanged = new UnityEventBool();

    public enum QualityLevel
    {
        Low, Medium, High
    }

    private QualityLevel m_level = QualityLevel.High;
    /// <summary>
    /// The setter does no range check; SetQualityLevel allows only 0 to 2.
    /// </summary>
    public int Level { get => (int)m_level; private set => m_level = (QualityLevel)value; }
    public bool TrailsEnabled => Level > 0;
    public bool CloudsEnabled => Level > 0;
    public bool FXAAEnabled => Level > 0;

    protected override void OnAwake()
    {
        base.OnAwake(); 
        // With a frame cap, the raise threshold sits 5 below it so raising stays reachable; a cap
        // of 30 turns 60 into 25.
        if (Application.targetFrameRate > 0 && Application.targetFrameRate <= 60 && maxFpsToChangeSettings > Application.targetFrameRate - 5)
        {
            maxFpsToChangeSettings = Application.targetFrameRate - 5;
        }
        InitializeBuffer();
        StartCoroutine(CheckProperGameExperience());
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    private void InitializeBuffer()
    {
        if (frameRange <= 0)
        {
            frameRange = 1;
        }
        fpsBuffer = new int[frameRange];
        fpsBufferIndex = 0;
        fpsRangeIndex = 0;
    }
    private void Update()
    {
        UpdateBuffer();
        CalculateFPS();
        // At most one step per frame. Each change resets changeSettingsTime, so the next step
        // waits another autoAdjustTimeAfterLevelLoad seconds, and a step past Low or High is
        // ignored.
        if (AutoAdjust && Time.time - changeSettingsTime > autoAdjustTimeAfterLevelLoad)
        {
            if (Fps < minFpsToChangeSettings)
            {
                SetQualityLevel(Level - 1);
            }
            else if (Fps > maxFpsToChangeSettings)
            {
                SetQualityLevel(Level + 1);
            }
        }
    }

    private IEnumerator CheckProperGameExperience()
    {
        while (true)
        {
            yield return new WaitForSeconds(2f);

            if (Singleton<NetworkManager>.Instance == null)
            {
                continue; 
            }

            // When the check is disabled, the experience always counts as proper.
            var isProperGameExperience = !ProperGameExperienceEnabled || Singleton<NetworkManager>.Instance.RoundTripVarianceTimeMs < minPingForProperGameExperience;
            SetupIsProperGameExperience(isProperGameExperience);
        }
    }

    private void SetupIsProperGameExperience(bool isProperGameExperience)
    {
        if (isProperGameExperience != IsProperGameExperience)
        {
            IsProperGameExperience = isProperGameExperience;
            onIsProperGameExperienceChanged.Invoke(isProperGameExperience);
        }
    }

    private void CalculateFPS()
    {
        int sum = 0;
        for (int i = 0; i < frameRange; i++)
        {
            int frameRate = fpsBuffer[i];
            sum += frameRate;
        }

        // Until the buffer fills once, its zero slots pull the average down: 30 frames at 60 FPS
        // give 30.
        Fps = Mathf.RoundToInt((float)sum / frameRange);

        // The raise threshold only rises here, toward 5 below the measured FPS: with max 25 and
        // Fps 40 it becomes 35.
        if (Fps > maxFpsToChangeSettings + 5 && Fps <= 60)
        {
            maxFpsToChangeSettings = Fps - 5;
        }
    }

    private void UpdateBuffer()
    {
        // Unscaled delta keeps the time scale out of the measurement; the value is truncated to an
        // int.
        fpsBuffer[fpsBufferIndex++] = (int)(1f / Time.unscaledDeltaTime);
        if (fpsBufferIndex >= frameRange)
        {
            fpsBufferIndex = 0;
            if (recordFps)
            {
                AddToGlobalFPS();
            }
        }
    }

    private void AddToGlobalFPS()
    {
        // Incremental mean: a mean of 50 over 2 windows plus a new 56 gives (100 + 56) / 3 = 52.
        globalAverageFPS = (globalAverageFPS * fpsRangeIndex + Fps) / ++fpsRangeIndex;
    }


    public void SetQualityLevel(QualityLevel level)
    {
        SetQualityLevel((int)level);
    }
    public void SetQualityLevel(int level)
    {
        SetQualityLevel(level, false);
    }

    private void SetQualityLevel(int level, bool force)
    {
        // force lets loading apply a level even when it equals the current one.
        if (Level != level || force)
        {
            if (level >= 0 && level <= 2)
            {
                changeSettingsTime = Time.time;
                Debug.LogFormat("Changing quality settings from {0} to {1}", Level, level);
                Level = level;
            }
        }
    }



    public void SetupAutoAdjust(bool autoAdjust)
    {
        SetupAutoAdjust(autoAdjust, false);
    }

    private void SetupAutoAdjust(bool autoAdjust, bool force)
    {
        if (AutoAdjust != autoAdjust || force)
        {
            Debug.Log("Changing auto adjust settings from " + AutoAdjust + " to " + autoAdjust, this);
            AutoAdjust = autoAdjust;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Resetting the window count makes the next window restart the running mean, and the
        // settle delay restarts too.
        fpsRangeIndex = 0;
        changeSettingsTime = Time.time;
        recordFps = false;

        if (GameManager.Instance.SceneController.IsInGameplayScene)
        {
            recordFps = true;
        }
    }

    protected override void OnLoad()
    {
        // Booleans are stored as 1 or 0 ints.
        SetupAutoAdjust(GetInt(AutoAdjustKey, defaultAutoAdjust ? 1 : 0) > 0, true);
        SetQualityLevel(GetInt(QualitySettingsKey, (int)m_level), true);
    }

    protected override void OnSave()
    {
        SetInt(AutoAdjustKey, AutoAdjust ? 1 : 0);
        SetInt(QualitySettingsKey, Level);
    }


    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
