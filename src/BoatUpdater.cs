/*
 * Fans boat state out to animation components under this GameObject. OnEnable finds each handler
 * component on this object and its children, inactive ones included, and adds its method to one
 * multicast delegate per kind of update. The protected On… methods, called from subclasses, then
 * invoke that delegate, so every handler of that kind gets the same values. OnDisable drops all
 * subscriptions, and the next OnEnable rebuilds them from whatever components exist then.
 */
using UnityEngine;

public class BoatUpdater : MonoBehaviour {

    /// <summary>
    /// The handler components use this to pick a local axis, mapping x, y and z to Vector3.right,
    /// up and forward.
    /// </summary>
    public enum Axis {
        x,
        y,
        z
    }

    /// <summary>
    /// Handlers run in the order OnEnable adds them. Heel goes to WakeTrail, then
    /// HeightOnHeelUpdate, then RotateOnHeelUpdate. Wind goes to RotateOnWindUpdate before
    /// ScaleOnWindUpdate.
    /// </summary>
    private System.Action<float>          onSpeedUpdated;
    private System.Action<float, bool, float> onWindUpdate;
    private System.Action<float, bool>    onHeelUpdate;
    private System.Action<float>          onRudderUpdate;
    private System.Action<float>          onBoardsUpdate;
    private System.Action<bool>           onSpiChange;
    private System.Action<Color>          onColorUpdate;

    /// <summary>
    /// Passing true to GetComponentsInChildren also collects handlers on inactive objects, so they
    /// keep receiving values while hidden. A subclass that overrides this must call the base
    /// method, or no handler is wired.
    /// </summary>
    protected virtual void OnEnable()
    {
        WakeTrail[] wakeTrails = GetComponentsInChildren<WakeTrail>(true);
        for (int i = 0; i < wakeTrails.Length; ++i)
        {
            onHeelUpdate += wakeTrails[i].OnHeelUpdate;
        }

        Wake[] wakes = GetComponentsInChildren<Wake>(true);
        for (int i = 0; i < wakes.Length; ++i)
        {
            onSpeedUpdated += wakes[i].OnSpeedUpdate;
        }

        ChangeOnSpiUpdate[] changeSpi = GetComponentsInChildren<ChangeOnSpiUpdate>(true);
        for (int i = 0; i < changeSpi.Length; ++i)
        {
            onSpiChange += changeSpi[i].OnSpiChange;
        }

        RotateOnWindUpdate[] windRotations = GetComponentsInChildren<RotateOnWindUpdate>(true);
        for (int i = 0; i < windRotations.Length; ++i)
        {
            onWindUpdate += windRotations[i].OnWindUpdate;
        }

        ScaleOnWindUpdate[] windScales = GetComponentsInChildren<ScaleOnWindUpdate>(true);
        for (int i = 0; i < windScales.Length; ++i)
        {
            onWindUpdate += windScales[i].OnWindUpdate;
        }

        HeightOnHeelUpdate[] heelHeights = GetComponentsInChildren<HeightOnHeelUpdate>(true);
        for (int i = 0; i < heelHeights.Length; ++i)
        {
            onHeelUpdate += heelHeights[i].OnHeelUpdate;
        }

        RotateOnRudderUpdate[] rudderRotations = GetComponentsInChildren<RotateOnRudderUpdate>(true);
        for (int i = 0; i < rudderRotations.Length; ++i)
        {
            onRudderUpdate += rudderRotations[i].OnRudderUpdate;
        }

        LiftBoardOnTackUpdate[] tackLifts = GetComponentsInChildren<LiftBoardOnTackUpdate>(true);
        for (int i = 0; i < tackLifts.Length; ++i)
        {
            onBoardsUpdate += tackLifts[i].OnBoardsUpdate;
        }

        MaterialOnColorUpdate[] materialColor = GetComponentsInChildren<MaterialOnColorUpdate>(true);
        for (int i = 0; i < materialColor.Length; ++i)
        {
            onColorUpdate += materialColor[i].OnColorUpdate;
        }

        RotateOnHeelUpdate[] heelRotations = GetComponentsInChildren<RotateOnHeelUpdate>(true);
        for (int i = 0; i < heelRotations.Length; ++i)
        {
            onHeelUpdate += heelRotations[i].OnHeelUpdate;
        }
    }

    /// <summary>
    /// Clearing the delegates here means a disable/enable cycle does not add every handler a second
    /// time.
    /// </summary>
    private void OnDisable()
    {
        this.onSpeedUpdated = null;
        this.onWindUpdate   = null;
        this.onHeelUpdate   = null;
        this.onRudderUpdate = null;
        this.onBoardsUpdate = null;
        this.onSpiChange    = null;
        this.onColorUpdate  = null;
    }

    /// <summary>
    /// Each broadcaster checks for null because a delegate with no subscribers is null. The
    /// defaults let a subclass omit the trim flag, the wind direction or the flying flag.
    /// </summary>
    protected void OnWindUpdate(float twa, bool trimmed = true, float twd = 0)
    {
        if (this.onWindUpdate != null)
        {
            this.onWindUpdate(twa, trimmed, twd);
        }
    }

    protected void OnHeelUpdate(float heel, bool flying = false)
    {
        if (this.onHeelUpdate != null)
        {
            this.onHeelUpdate(heel, flying);
        }
    }

    protected void OnRudderUpdate(float rudderAngle)
    {
        if (this.onRudderUpdate != null)
        {
            this.onRudderUpdate(rudderAngle);
        }
    }

    protected void OnBoardsUpdate(float twa)
    {
        if (this.onBoardsUpdate != null)
        {
            this.onBoardsUpdate(twa);
        }
    }

    protected void OnSpiChange(bool spiOn)
    {
        if (this.onSpiChange != null)
        {
            this.onSpiChange(spiOn);
        }
    }

    /// <summary>
    /// Speed arrives as a double and is narrowed to float for the Wake handlers.
    /// </summary>
    protected void OnSpeedUpdate(double speed)
    {
        if (this.onSpeedUpdated != null)
        {
            this.onSpeedUpdated((float)speed);
        }
    }

    protected void OnColorUpdate(Color newColor)
    {
        if (this.onColorUpdate != null)
        {
            this.onColorUpdate(newColor);
        }
    }
}
