/*
 * Measures how long the player spends in the top-down camera (counted as 2D) versus the other
 * camera (3D) while the race state stays within a set window, then reports a preferred view to
 * analytics once. Update starts recording when the network race state enters [min, max], and after
 * that calls _Compute on each camera switch. _Compute adds the elapsed time of the ending mode,
 * minus accumulated pause time, to that mode's total and stamps the start of the new mode.
 * OnApplicationPause accumulates paused time. SendToServer, which OnDestroy also calls, closes the
 * current interval and sends a ResultCompute classification once the totals reach the minimum.
 */
using AlvaRen.Common.Protocol;
using UnityEngine;

public class CameraViewAnalytics : Singleton<CameraViewAnalytics>
{
    public enum CameraViewUsage
    {
        _3D,
        _Mixed,
        _2D,
    }

    /// <summary>
    /// Turns the two time totals into fractions between 0 and 1 and classifies them against the two
    /// 3D bounds.
    /// </summary>
    public class ResultCompute
    {
        public float Percentage3D = float.NaN;
        public float Percentage2D = float.NaN;
        private float m_lower3DPCBound = float.NaN;
        private float m_upper3DPCBound = float.NaN;

        /// <summary>
        /// Null until Compute has run with a non-zero total. For example, with bounds 0.35 and
        /// 0.65, a 3D share of 0.5 or exactly 0.65 is Mixed, and exactly 0.35 is 2D.
        /// </summary>
        public CameraViewUsage? PreferredCameraView
        {
            get
            {
                if (float.IsNaN(Percentage3D) || float.IsNaN(Percentage2D))
                {
                    return null;
                }
                if (float.IsNaN(m_lower3DPCBound) || float.IsNaN(m_upper3DPCBound))
                {
                    return null;
                }
                if (Percentage3D > m_upper3DPCBound)
                {
                    return CameraViewUsage._3D;
                }
                if (Percentage3D > m_lower3DPCBound)
                {
                    return CameraViewUsage._Mixed;
                }
                return CameraViewUsage._2D;
            }
        }

        public void Compute(long timeIn3DS, long timeIn2DS, float lower3DPCBound, float upper3DPCBound)
        {
            m_lower3DPCBound = lower3DPCBound;
            m_upper3DPCBound = upper3DPCBound;

            double count3D = timeIn3DS;
            double total = count3D + timeIn2DS;

            // No recorded time gives NaN, so PreferredCameraView returns null.
            if (total == 0d)
            {
                Percentage2D = float.NaN;
                Percentage3D = float.NaN;
                return;
            }

            // For example, totals of 90 and 30 give 0.75 for 3D and 0.25 for 2D.
            Percentage3D = (float)(count3D / total);
            Percentage2D = 1f - Percentage3D;
        }

        /// <summary>
        /// Substring(1) strips the leading underscore from the enum name, so "_Mixed" prints as
        /// "Mixed".
        /// </summary>
        public override string ToString()
        {
            var preferred = PreferredCameraView;
            if (preferred == null)
            {
                return "2D : -%, 3D : -%";
            }

            return string.Format(
                "2D : {0}%, 3D : {1}% (preferred : {2})",
                float.IsNaN(Percentage2D) ? "-" : (Percentage2D * 100f).ToString(),
                float.IsNaN(Percentage3D) ? "-" : (Percentage3D * 100f).ToString(),
                preferred.Value.ToString().Substring(1)
            );
        }
    }

    [SerializeField]
    [Header("Setup")]
    private long m_minTimeInSeconds = 2 * 60;
    [SerializeField]
    private RaceStateIDs m_minRecordRaceState = RaceStateIDs.OneMinute;
    [SerializeField]
    private RaceStateIDs m_maxRecordRaceState = RaceStateIDs.Racing;
    [SerializeField]
    [Range(0f, 0.5f)]
    private float m_lower3DPCBound = 0.35f;
    [SerializeField]
    [Range(0.5f, 1f)]
    private float m_upper3DPCBound = 0.65f;

    [SerializeField]
    [Header("References")]
    private PlayerCameraController m_cameraController;
    private NetworkManager m_networkManager;

    private ResultCompute m_result = new ResultCompute();

    private long m_lastStart3DTS;
    private long m_lastStart2DTS;

    private long m_timeIn3DS;
    private long m_timeIn2DS;

    /// <summary>
    /// Pause time accumulated since the current interval began; it is subtracted when that interval
    /// is closed.
    /// </summary>
    private long m_lastPauseTimeS;
    /// <summary>
    /// The time the current pause began, or null when not paused.
    /// </summary>
    private long? m_lastPauseTS;
    private bool m_isPaused;

    private bool m_isLaunched;

    private bool m_isCameraTopDownCurrent;

    /// <summary>
    /// Reading this closes the current interval through _Compute before classifying.
    /// </summary>
    private CameraViewUsage? PreferedCameraViewUse
    {
        get
        {
            _Compute(m_isCameraTopDownCurrent);
            m_result.Compute(m_timeIn3DS, m_timeIn2DS, m_lower3DPCBound, m_upper3DPCBound);
            return m_result.PreferredCameraView;
        }
    }

    /// <summary>
    /// Destroying the component here fires OnDestroy. SendToServer then returns false, because
    /// recording never launched.
    /// </summary>
    private void Start()
    {
        if (m_cameraController == null)
        {
            Destroy(this);
            return;
        }

        var tutorial = TutorialManager.Instance;
        if (tutorial != null && tutorial.IsRunning)
        {
            Destroy(this);
            return;
        }

        m_networkManager = Singleton<NetworkManager>.Instance;
        if (m_networkManager == null || m_networkManager.GameMode == NetworkManager.Mode.Observation)
        {
            Destroy(this);
            return;
        }
    }

    private void OnDestroy()
    {
        SendToServer();

        m_isLaunched = false;
    }

    private void Update()
    {
        if (m_isPaused)
        {
            return;
        }

        if (m_networkManager == null)
        {
            Destroy(this);
            return;
        }

        // The assignment records the current mode. The _Compute call then only stamps its start,
        // since no start stamp is set yet.
        if (!m_isLaunched)
        {
            if (m_networkManager.LastRaceStateId >= m_minRecordRaceState
                && m_networkManager.LastRaceStateId <= m_maxRecordRaceState)
            {
                m_isLaunched = true;
                _Compute(m_isCameraTopDownCurrent = m_cameraController.IsUsingCameraTopDown);
            }

            return;
        }

        // Leaving the window destroys the component, and OnDestroy sends the result.
        if (m_networkManager.LastRaceStateId > m_maxRecordRaceState)
        {
            Destroy(this);
            return;
        }

        bool isCameraTopDownNew = m_cameraController.IsUsingCameraTopDown;
        if (isCameraTopDownNew == m_isCameraTopDownCurrent)
        {
            return;
        }

        _Compute(isCameraTopDownNew);
    }

    private void _Compute(bool isCameraTopDownNew)
    {
        if (!m_isLaunched)
        {
            return;
        }

        // A start stamp of 0 means no interval is open for that mode.
        long lastStart = m_isCameraTopDownCurrent ? m_lastStart2DTS : m_lastStart3DTS;
        if (lastStart != 0)
        {
            // For example, a start of 1000, a current time of 1500 and 200 of pause add 300.
            // Negative results are clamped to 0.
            long durationTS = (TimeUtils.UnixTimeStampNowByTicks - lastStart) - m_lastPauseTimeS;
            if (durationTS < 0)
            {
                durationTS = 0;
            }

            if (m_isCameraTopDownCurrent)
            {
                m_timeIn2DS += durationTS;
            }
            else
            {
                m_timeIn3DS += durationTS;
            }

            m_lastPauseTimeS = 0;
            m_lastPauseTS = null;
        }

        // next
        if (m_isCameraTopDownCurrent = isCameraTopDownNew)
        {
            // The condition above assigns the new mode. Only the new mode gets a non-zero start
            // stamp.
            m_lastStart2DTS = TimeUtils.UnixTimeStampNowByTicks;
            m_lastStart3DTS = 0;
        }
        else
        {
            m_lastStart3DTS = TimeUtils.UnixTimeStampNowByTicks;
            m_lastStart2DTS = 0;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        _OnPauseStatus(pauseStatus);
    }

    /// <summary>
    /// Returns true only when a result was sent. It then clears m_isLaunched, so OnDestroy does not
    /// send again and later _Compute calls do nothing.
    /// </summary>
    public bool SendToServer()
    {
        if (!m_isLaunched)
        {
            return false;
        }

        _Compute(m_isCameraTopDownCurrent);

        if (m_timeIn2DS + m_timeIn3DS < m_minTimeInSeconds)
        {
            return false;
        }

        var analytics = Singleton<AnalyticsManager>.Instance;
        if (analytics == null)
        {
            return false;
        }

        CameraViewUsage? result = PreferedCameraViewUse;
        if (result == null)
        {
            return false;
        }

        analytics.SendCameraViewUsage(result.Value);
        m_isLaunched = false;

        return true;
    }

    /// <summary>
    /// Repeated pause or resume events are ignored, and each completed pause adds its length to the
    /// accumulated pause time.
    /// </summary>
    private void _OnPauseStatus(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (m_isPaused)
            {
                return;
            }
            m_isPaused = true;
            m_lastPauseTS = TimeUtils.UnixTimeStampNowByTicks;
        }
        else
        {
            if (!m_isPaused)
            {
                return;
            }
            m_isPaused = false;

            if (m_lastPauseTS != null)
            {
                m_lastPauseTimeS += TimeUtils.UnixTimeStampNowByTicks - m_lastPauseTS.Value;
                m_lastPauseTS = null;
            }
        }
    }
}
