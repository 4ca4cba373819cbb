/*
 * Supplies a fake rudder input that holds one of three angles (-50, 0 or 50) for a random run of
 * calls, and a debug option whose switch state is loaded from the quality manager's auto-adjust
 * flag.
 */
using System;
using UnityEngine;

internal class FakeClientBoatController
{
    private const int minIterationsBeforeChange = 50;
    private const int maxIterationsBeforeChange = 500;
    private int iterationsBetweenChanges = -1;
    private float[] rudderAngles = {-50.0f, 0.0f, 50.0f};
    private int drawIndex = 1;

    public FakeClientBoatController()
    {
    }

    public float GetRudderAngle()
    {
        if (iterationsBetweenChanges <= 0)
        {
            drawIndex = UnityEngine.Random.Range(0, rudderAngles.Length);
        }

        // The -1 sentinel means no run length has been drawn yet; the integer Random.Range
        // excludes its max, so runs last 50 to 499 calls.
        if (iterationsBetweenChanges <= -1)
        {
            iterationsBetweenChanges = UnityEngine.Random.Range(minIterationsBeforeChange, maxIterationsBeforeChange);
        }

        iterationsBetweenChanges--;
        return rudderAngles[drawIndex];
    }
}

public class DebuOptionQualityAutoAdjust : DebugOption
{
    protected override void Load()
    {
        Switch(Singleton<QualityManager>.Instance.AutoAdjust, true);
    }
}
