/*
 * Holds one frame of boat control input (tap, steering axis, angle target, trim, sail choice and
 * panic flag) with a timestamp, plus factory and copy helpers. Default leaves AngleTarget as NaN.
 * DifferentThanDefault sets the flags true, AngleTarget to 0 and both axes to Left, and
 * SerializableBoatAction uses it as its starting Previous state. CopyFrom and CopyTo move all
 * eight input fields but leave TimeStampMs untouched.
 */
using UnityEngine;

[System.Serializable]
public class BoatAction : ITimeStampAware<BoatAction>
{
	/// <summary>
	/// Byte keys used when the action is written into a dictionary; ActorIDs has no matching field
	/// in this class.
	/// </summary>
	public enum Fields : byte 
	{
		ActorIDs = 0,
		TapCheck = 1,
		XAxis = 2,
		AngleTarget = 3,
		IsAngleTargetHeading = 4,
		Trim = 5,
		SailSwitchToGennaker = 6,
		PanicMode = 7,
	}

	public bool TapCheck;
	public XAxis XAxis;
	public XAxis XAxisPrevious;
	/// <summary>
	/// NaN never equals itself, so any equality diff on this field must treat two NaNs specially,
	/// as SerializableBoatAction does.
	/// </summary>
	public float AngleTarget = float.NaN;
	public bool IsAngleTargetHeading;
	public bool Trim;
	public bool SailSwitchToGennaker;
	public bool PanicMode;

	#region ITimeStampAware<BoatAction>

	public long TimeStampMs
	{
		get; set;
	}

	#endregion

	// Returns a BoatAction with different variables than the default BoatAction
	public static BoatAction DifferentThanDefault()
	{
		return new BoatAction { TapCheck = true, XAxis = XAxis.Left, XAxisPrevious = XAxis.Left, AngleTarget = 0f, IsAngleTargetHeading = true, Trim = true, SailSwitchToGennaker = true, PanicMode = true };
	}

	// Returns the default BoatAction
	public static BoatAction Default()
	{
		return new BoatAction ();
	}

	/// <summary>
	/// The timestamp is not copied, so the target keeps its own TimeStampMs.
	/// </summary>
	public void CopyFrom(BoatAction other)
	{
		XAxis = other.XAxis;
		AngleTarget = other.AngleTarget;
		IsAngleTargetHeading = other.IsAngleTargetHeading;
		XAxisPrevious = other.XAxisPrevious;
		Trim = other.Trim;
		SailSwitchToGennaker = other.SailSwitchToGennaker;
		TapCheck = other.TapCheck;
		PanicMode = other.PanicMode;
	}

	public void CopyTo(BoatAction other)
	{
		other.XAxis = XAxis;
		other.XAxisPrevious = XAxisPrevious;
		other.AngleTarget = AngleTarget;
		other.IsAngleTargetHeading = IsAngleTargetHeading;
		other.Trim = Trim;
		other.SailSwitchToGennaker = SailSwitchToGennaker;
        other.TapCheck = TapCheck;
		other.PanicMode = PanicMode;
	}
}
