using UnityEngine;
using System.Collections.Generic;
using AlvaRen.Common;
using AlvaRen.Common.Config;

[System.Serializable]
public class PanicModeHelper
{
    [Header("Calculated Values")]
    [SerializeField]
    private float avgSpeed;

    [SerializeField]
    private float avgRotSpeed;

    [Header("Average values required")]
    [SerializeField]
    private Vector2 speedBounds = new Vector2(-0.5f,1f);

    [SerializeField]
    private float rotSpeedRatioMax = 0.1f;

    [SerializeField]
    private bool mustBeUntrimmed = true;

    /// <summary>
    /// Determines if states are occuring when a player is in panic mode.
    /// </summary>
    /// <param name="states"> List of the states up to 5 sec back in time.</param>
    public bool IsInPanicMode(List<AlvaRen.Common.BoatState> states)
    {
        // Returns false rather than throwing when there is no history or no local boat setup,
        // because the rotation ratio below divides by the setup's max panic rotation speed.
        if (states == null || states.Count < 1 
            || Singleton<UsersManager>.Instance.LocalUser == null
            || Singleton<UsersManager>.Instance.LocalUser.BoatData == null
            || Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup == null)
        {
            return false;
        }

        int stateCount = states.Count;

        // truly a penalty-day, if error occurs in the beginning AND at the end of a penalty
        if (states[0].Penalty.IsActive && states[stateCount-1].Penalty.IsActive)
        {
            return false;
        }

        // determine if a player was in panicmode
        float avgSpeed = 0;
        float avgRotSpeed = 0;

        int mul = 1;
        // A single trimmed state or a single state at 25 degrees TWA or wider rules out panic mode
        // for the whole window, since the player was not head to wind throughout.
        foreach (var state in states)
        {
            if (state.Action.Trim && mustBeUntrimmed)
            {
                return false;
            }

            if (Mathf.Abs(state.Wind.TwaDegrees) >= 25f)
            {
                return false;
            }

            // Update avgSpeed
            if (Mathf.Sign(avgSpeed) != Mathf.Sign(state.Advance.SpeedKnots))
            {
                avgSpeed = state.Advance.SpeedKnots * mul;
            }
            else
            {
                avgSpeed += state.Advance.SpeedKnots;
            }

            // Update avgRotSpeed
            if (Mathf.Sign(avgRotSpeed) != Mathf.Sign(state.Rotation.Speed))
            {
                avgRotSpeed = state.Rotation.Speed * mul;
            }
            else
            {
                // This branch adds the signed rotation speed, like the speed sum, so a
                // run of one sign keeps accumulating in that direction.
                avgRotSpeed += state.Rotation.Speed;
            }

            // hyperbol
            mul++;
        }

        this.avgSpeed = avgSpeed / stateCount;
        // Dividing by the setup's PanicModeMaxRotationSpeed makes the value a ratio to that speed,
        // which is then compared with rotSpeedRatioMax.
        this.avgRotSpeed = avgRotSpeed / stateCount / Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup.Rotation.PanicModeMaxRotationSpeed;

        // Determine is panicmode
        if (this.avgSpeed > this.speedBounds.y || this.avgSpeed < this.speedBounds.x)
        {
            return false;
        }

        if (this.avgRotSpeed > rotSpeedRatioMax)
        {
            return false;
        }

        return true;
    }
}
