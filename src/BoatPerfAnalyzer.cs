/*
 * Watches one user's displayed boat state each frame to time acceleration. It restarts a
 * speed-over-time curve whenever the boat nearly stops, adds keys while speed changes, and logs
 * how long the boat took to reach a steady speed. It also exposes the current speed, the
 * modification ratios and a table of speeds for ratio increases of 0 to 10 percent in serialized
 * fields. Init must set the user before Update runs, since Update reads it without a null check.
 */
using AlvaRen.Common;

using UnityEngine;

public class BoatPerfAnalyzer : Singleton<BoatPerfAnalyzer>
{
    User analyzedUser;
    AlvaRen.Common.BoatState userBoatState;

    [SerializeField]
    AnimationCurve speedCurve;

    [SerializeField]
    string ModSpeed;

    [SerializeField]
    Vector3 ModRatios = new Vector3();

    [SerializeField]
    string[] ModSpeeds;

    [SerializeField]
    bool snapShot = false;

    /// <summary>
    /// Time of the last near stop, in seconds; -1 means no run is being timed.
    /// </summary>
    [SerializeField]
    float lastStopTime = -1;
    /// <summary>
    /// Speed from the previous frame; an exactly repeated value is taken as the top speed having
    /// been reached.
    /// </summary>
    float previousSpeed = -1;

    public void Init(User analyzedUser)
    {
        this.analyzedUser = analyzedUser;
    }

    void Start()
    {
        speedCurve = new AnimationCurve();
        ModSpeeds = new string[11];
    }

    void Update()
    {
        if (analyzedUser.BoatData != null && analyzedUser.BoatData.DisplayedState != null)
        {
            bool toggleStopTime = false;
            userBoatState = analyzedUser.BoatData.DisplayedState;
            // At 0.5 knots or below, the timer restarts and any recorded curve is discarded.
            if (userBoatState.Advance.SpeedKnots <= 0.5)
            {
                lastStopTime = Time.time;
                if (speedCurve.keys.Length > 0)
                {
                    speedCurve = new AnimationCurve();
                }
            }
            else if(previousSpeed == userBoatState.Advance.SpeedKnots)
            {
                toggleStopTime = true;
            }
            else if (lastStopTime > 0)
            {
                speedCurve.AddKey(Time.time - lastStopTime, userBoatState.Advance.SpeedKnots);
            }

            // Example: the boat stops at t=10 and its speed repeats exactly at t=18.5, so 8.50s is
            // logged and the timer is cleared, giving one log per run.
            if(lastStopTime > 0 && toggleStopTime)
            {
                float time = Time.time - lastStopTime;
                Debug.LogWarningFormat("Max speed {0:0.00} reached in {1:0.00}s", previousSpeed, time);
                lastStopTime = -1;
            }
            previousSpeed = userBoatState.Advance.SpeedKnots;

            // Divides the speed by the upwind ratio when the absolute true wind angle is under 90
            // degrees, otherwise by the downwind ratio.
            float baseModSpeed = previousSpeed / (Mathf.Abs(userBoatState.Wind.TwaDegrees) < 90 ? userBoatState.BoatModification.UpwindSpeedRatio : userBoatState.BoatModification.DownwindSpeedRatio);
            ModSpeed = userBoatState.Advance.SpeedKnots.ToString("0.##");
            ModRatios = new Vector3(userBoatState.BoatModification.UpwindSpeedRatio, userBoatState.BoatModification.DownwindSpeedRatio, userBoatState.BoatModification.RotationSpeedRatio);
            string snapList = string.Empty;
            for (int i = 0; i <= 10; ++i)
            {
                // Example: a base of 10 knots gives the entries 10, 10.1, and so on up to 11 for i
                // from 0 to 10.
                ModSpeeds[i] = (baseModSpeed * (1 + i * 0.01)).ToString("0.##");
                snapList += ModSpeeds[i] + "\n";
            }

            // The table is logged once each time snapShot is set, and the flag is then cleared.
            if (snapShot)
            {
                Debug.LogWarning("Snap:\n" + snapList);
                snapShot = false;
            }
        }
    }
}
