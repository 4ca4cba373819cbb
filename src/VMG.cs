/*
 * Tracks, each frame, the local boat's current velocity made good toward or away from the wind and
 * the true wind angle that would maximise it. The best angle comes from a 1° scan of the target
 * speed polar within a window. After each scan, the window narrows to ±15° around the result, so
 * later searches stay local. Negative angles are mirrored for the search and the sign is restored
 * on the result.
 */
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;

public class VMG : Singleton<VMG> {

    public const float CheckTwaExtentDegrees = 15;

    /// <summary>
    /// Holds the upwind window in x and y and the downwind window in z and w. _Refresh narrows it
    /// on every frame, and GetBestVmgTwa reads the same narrowed window.
    /// </summary>
    public Vector4 MinMaxTwasToCheck = new Vector4(0,90, 90,180);
    public Data Best = new Data();
    public Data Current = new Data();



    public float AngleDiffDegrees {
        get { return m_angleDiffDegrees; }
    }
    /// <summary>
    /// The boat counts as at best when its angle is within 1.5° of the best angle.
    /// </summary>
    public bool IsAtBest { get { return Mathf.Abs(m_angleDiffDegrees) < 1.5f; } }
    float m_angleDiffDegrees;


    User m_localUser;
    /// <summary>
    /// Looks up the local user lazily and caches it. Lookup is retried every frame while it is
    /// still null.
    /// </summary>
    private User _LocalUser {
        get {
            if(m_localUser == null) {
                var um = Singleton<UsersManager>.Instance;
                if (um != null)
                    m_localUser = um.LocalUser;
            }
            return m_localUser;
        }
    }

    public float GetVmgSpeed(float twa, BoatConfig boatConfig, float twsKnots, bool isDownwind) {
        return GetVmgSpeed(twa, BoatEngine.Instance.Sails.GetTargetSpeed(boatConfig, twa, twsKnots, isDownwind));
    }

    /// <summary>
    /// The speed component along the wind axis, always non-negative. For example, 45° at 8 kn gives
    /// about 5.66.
    /// </summary>
    public float GetVmgSpeed(float twa, float boatSpeedKnots) {
        return Mathf.Abs(Mathf.Cos(twa * Mathf.Deg2Rad) * boatSpeedKnots);
    }

    [System.Serializable]
    public class Data {
        public WindLegType WindLegType;
        public float SpeedKnots;
        public float TwaDegrees;
    }

    void Update() {
        if (_LocalUser == null || _LocalUser.BoatData == null || _LocalUser.BoatData.DisplayedState == null || _LocalUser.BoatData.Setup == null)
            return;
        _Refresh(_LocalUser.BoatData.DisplayedState, _LocalUser.BoatData.Setup);
    }

    void _Refresh(BoatState boatState, BoatConfig boatConfig) {

        if (BoatEngine.Instance == null)
            return;

        if (Best == null)
            Best = new Data();
        if (Current == null)
            Current = new Data();

        Current.TwaDegrees = boatState.Wind.TwaDegrees;
        Current.SpeedKnots = Mathf.Abs(boatState.Advance.SpeedKnots * Mathf.Cos(boatState.Wind.TwaDegrees * Mathf.Deg2Rad));


        float minTwaToCheck = MinMaxTwasToCheck.x;
        float maxTwaToCheck = MinMaxTwasToCheck.y;
        float signToBestResult = 1;

        var twaDegrees = boatState.Wind.TwaDegrees;
        // Port and starboard are searched alike over 0 to 180. The sign is restored only on
        // Best.TwaDegrees.
        if (twaDegrees < 0) {
            twaDegrees = -twaDegrees;
            signToBestResult = -1;
        }

        // Boats with a gennaker count as downwind by sail state. Other boats count as downwind
        // from 90° upward.
        bool isDownwind = boatConfig.Sails.HasGennaker && boatState.Sails.IsInGennaker || (!boatConfig.Sails.HasGennaker && twaDegrees >= 90f);
        if (isDownwind) {
            minTwaToCheck = MinMaxTwasToCheck.z;
            maxTwaToCheck = MinMaxTwasToCheck.w;
            Current.WindLegType = Best.WindLegType = WindLegType.Downwind;
        }
        else
            Current.WindLegType = Best.WindLegType = WindLegType.Upwind;

        bool hasGennaker = Best.WindLegType == WindLegType.Downwind && boatConfig.Sails.HasGennaker;

        float currentSpeedKnots;
        Best.SpeedKnots = -10000;
        // The upper bound is excluded. A 0 to 90 window tests 0 through 89.
        for (float twa = minTwaToCheck; twa < maxTwaToCheck; twa += 1) {
            if ((currentSpeedKnots = GetVmgSpeed(twa, boatConfig, boatState.Wind.TwsKnots, hasGennaker)) > Best.SpeedKnots) {
                Best.SpeedKnots = currentSpeedKnots;
                Best.TwaDegrees = twa;
            }
        }
        // Narrows the window around the best angle, clamped to its half of the range. For example,
        // an upwind best of 42 gives 27 to 57.
        if (!isDownwind) {
            MinMaxTwasToCheck.x = Mathf.Max(Best.TwaDegrees - CheckTwaExtentDegrees, 0);
            MinMaxTwasToCheck.y = Mathf.Min(Best.TwaDegrees + CheckTwaExtentDegrees, 90);
        }
        else if (isDownwind) {
            MinMaxTwasToCheck.z = Mathf.Max(Best.TwaDegrees - CheckTwaExtentDegrees, 90);
            MinMaxTwasToCheck.w = Mathf.Min(Best.TwaDegrees + CheckTwaExtentDegrees, 180);
        }
        Best.TwaDegrees = Best.TwaDegrees * signToBestResult;
        m_angleDiffDegrees = Best.TwaDegrees - Current.TwaDegrees;
    }

    /// <summary>
    /// Searches the current shared window without changing it. The result therefore depends on the
    /// window left by the last frame's refresh. Upwind always scans without gennaker, and leg types
    /// other than Upwind and Downwind throw.
    /// </summary>
    public float GetBestVmgTwa(BoatConfig boatConfig, float windSpeedKnots, WindLegType windLegType, float sign = 1) {

        if (BoatEngine.Instance == null) return 0f;

        float minTwaToCheck = MinMaxTwasToCheck.x;
        float maxTwaToCheck = MinMaxTwasToCheck.y;
        bool hasGennaker = false;
        switch (windLegType) {
            case WindLegType.Downwind:
                minTwaToCheck = MinMaxTwasToCheck.z;
                maxTwaToCheck = MinMaxTwasToCheck.w;
                hasGennaker = boatConfig.Sails.HasGennaker;
                break;
            case WindLegType.Upwind:
                break;
            default:
                throw new System.ArgumentOutOfRangeException("windLegType");
        }

        float currentSpeedKnots;
        var result = -10000f;
        float resultTwa = 0f;
        for (float twa = minTwaToCheck; twa < maxTwaToCheck; twa += 1) {
            if ((currentSpeedKnots = GetVmgSpeed(twa, boatConfig, windSpeedKnots, hasGennaker)) > result) {
                result = currentSpeedKnots;
                resultTwa = twa;
            }
        }

        return resultTwa * sign;
    }

}
