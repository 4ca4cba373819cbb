/*
 * Holds one boat's client-side data: its config, its scene object, the state being shown, and two
 * state buffers that are each created with 20 and seeded with the starting state.
 */
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;

public class BoatData
{
	public Boat BoatObject;

	public BoatConfig Setup;

    public BoatState DisplayedState;
    public TimeBufferCollection<BoatState> PredictedStates;
    public TimeBufferCollection<BoatState> LocalOnlyStates;

	public bool HasReceivedServerState = false;

	public BoatData(BoatConfig setup, BoatState state)
	{
		// A null state is replaced by a fresh BoatState, so the displayed state and both buffers
		// always start with an entry.
		if (state == null)
		{
			state = new BoatState();
		}

		Setup = setup;

		this.DisplayedState = state.Clone();
		this.PredictedStates = new TimeBufferCollection<BoatState>(20);
		this.PredictedStates.Insert(state);

		this.LocalOnlyStates = new TimeBufferCollection<BoatState>(20);
		this.LocalOnlyStates.Insert(state);
	}

	/// <summary>
	/// This reads PredictedStates only, never LocalOnlyStates.
	/// </summary>
	public BoatState LastNetworkState
	{
		get
		{
			return PredictedStates.Last;
		}
	}

	public void RemoveBoatObject()
	{
		if (BoatObject != null)
		{
			GameObject.Destroy(BoatObject.gameObject);
			BoatObject = null;
		}
	}

	/// <summary>
	/// The state buffers and DisplayedState are left untouched.
	/// </summary>
	public void Dispose()
	{
		this.Setup = null;
		RemoveBoatObject();
	}

	public void HardCorrect(BoatState state)
	{
        state.CopyTo(this.DisplayedState);
	}
}
