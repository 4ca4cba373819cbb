/*
 * Sorts room listings by race state, then by the T property, with null rooms last.
 */
using System.Collections;
using System.Collections.Generic;
using AlvaRen.Common.Protocol;

public class RoomSorter : IComparer, IComparer<RoomInfo>
{
	public int Compare(RoomInfo ri1, RoomInfo ri2)
	{
		if (ri1 == null)
		{
			if (ri2 == null)
			{
				return 0;
			}
			return 1;
		}
		else
		{
			if (ri2 == null)
			{
				return -1;
			}
			// A room with no "R" property ranks as Removed.
			RaceStateIDs raceStateIDs = ri1.customProperties.ContainsKey("R") ? ((RaceStateIDs)ri1.customProperties["R"]) : RaceStateIDs.Removed;
			RaceStateIDs raceStateIDs2 = ri2.customProperties.ContainsKey("R") ? ((RaceStateIDs)ri2.customProperties["R"]) : RaceStateIDs.Removed;
			// Pending and Finished rank together as the other states.
			if (raceStateIDs == RaceStateIDs.Finished) raceStateIDs = RaceStateIDs.Pending;
			if (raceStateIDs2 == RaceStateIDs.Finished) raceStateIDs2 = RaceStateIDs.Pending;
			if (raceStateIDs != raceStateIDs2)
			{
				// The rank order is OneMinute, Racing, Warning, then Pending and any other state,
				// then Removed; for example, Warning against Racing returns 1, so the Racing room
				// comes first.
				if (raceStateIDs == RaceStateIDs.OneMinute)
				{
					return -1;
				}
				if (raceStateIDs == RaceStateIDs.Racing)
				{
					if (raceStateIDs2 == RaceStateIDs.OneMinute)
					{
						return 1;
					}
					return -1;
				}
				else if (raceStateIDs == RaceStateIDs.Warning)
				{
					if (raceStateIDs2 == RaceStateIDs.Racing || raceStateIDs2 == RaceStateIDs.OneMinute)
					{
						return 1;
					}
					return -1;
				}
				else
				{
					if (raceStateIDs == RaceStateIDs.Removed)
					{
						return 1;
					}
					// Here the left room is Pending or another unlisted state, so it sorts before
					// a Removed room and after every other rank.
					return raceStateIDs2 == RaceStateIDs.Removed ? -1 : 1;
				}
			}
			else
			{
				if (raceStateIDs == RaceStateIDs.Removed)
				{
					return 0;
				}
				// For equal states the larger T comes first and a missing T counts as 0; T 5
				// against T 3 returns 3.CompareTo(5), which is negative, so the T 5 room comes
				// first.
				int num = ri1.customProperties.ContainsKey("T") ? ((int)ri1.customProperties["T"]) : 0;
				int num2 = ri2.customProperties.ContainsKey("T") ? ((int)ri2.customProperties["T"]) : 0;
				return num2.CompareTo(num);
			}
		}
	}

	int IComparer.Compare(object data1, object data2)
	{
		// The casts throw InvalidCastException for objects that are not RoomInfo; nulls pass
		// through to the null rules.
		return this.Compare((RoomInfo)data1, (RoomInfo)data2);
	}
}
