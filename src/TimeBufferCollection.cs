/*
 * A fixed-size buffer of timestamped entries, kept in ascending TimeStampMs order with the newest
 * in the last slot and empty slots, marked int.MinValue, at the front. The array's objects are
 * created once, and Insert and RemoveAllAfter move data between them through CopyTo. Insert finds
 * a slot with GetNearestYoungerNodeByTimeMs, then either overwrites an entry with the same
 * timestamp or shifts older data toward slot 0 to make room.
 */
using System;
using System.Text;

public partial class TimeBufferCollection<TTimestampAware> where TTimestampAware : ITimeStampAware<TTimestampAware>, new()
{
	private const long EmptyTimeStampMs = int.MinValue;

	public TimeBufferCollection(int size)
	{
		this.collection = new TTimestampAware[size];
		for (int i = 0; i < this.collection.Length; i++)
		{
			TTimestampAware entry = new TTimestampAware();
			entry.TimeStampMs = EmptyTimeStampMs;
			this.collection[i] = entry;
		}
	}

	/// <summary>
	/// This is the newest slot, and it can still hold the empty marker.
	/// </summary>
	public TTimestampAware Last
	{
		get
		{
			return this.collection[this.collection.Length - 1];
		}
	}

	public int Insert(TTimestampAware entity)
	{
		bool hadSameTimestamp;
		int index = this.GetNearestYoungerNodeByTimeMs(entity.TimeStampMs, out hadSameTimestamp);
		if (hadSameTimestamp)
		{
			this.Replace(index, entity);
		}
		else
		{
			this.AddAfter(index, entity);
		}
		return index;
	}

	public void RemoveAllAfter(int index)
	{
		// For example, with length 5 and index 2, slots 0–2 move to 2–4, then slots 0 and 1 are
		// marked empty.
		int shift = this.collection.Length - 1 - index;
		// Copying runs from high to low so each source slot is read before a shifted entry lands
		// on it.
		for (int i = index; i >= 0; i--)
		{
			this.collection[i].CopyTo(this.collection[i + shift]);
		}
		for (int i = 0; i < shift; i++)
		{
			this.collection[i].TimeStampMs = EmptyTimeStampMs;
		}
	}

	public TTimestampAware GetByIndex(int index)
	{
		return this.collection[index];
	}

	public int GetNearestNodeByTimeMs(long timeMs)
	{
		for (int i = 0; i < this.collection.Length; i++)
		{
			long timeStampMs = this.collection[i].TimeStampMs;
			if (timeStampMs == timeMs)
			{
				return i;
			}
			if (timeStampMs > timeMs)
			{
				if (i == 0)
				{
					return i;
				}
				// Ties go to the later slot: with 100 and 200 stored, time 150 returns the slot of
				// 200, while 140 returns the slot of 100.
				if (Math.Abs(timeStampMs - timeMs) > Math.Abs(this.collection[i - 1].TimeStampMs - timeMs))
				{
					return i - 1;
				}
				return i;
			}
		}
		return this.collection.Length - 1;
	}

	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendLine("------------TIME BUFFER COLLECTION BEGIN---------");
		foreach (TTimestampAware entry in this.collection)
		{
			builder.AppendLine(entry.ToString());
			builder.AppendLine("--");
		}
		builder.AppendLine("------------TIME BUFFER COLLECTION END---------");
		return builder.ToString();
	}

	private void Replace(int index, TTimestampAware entity)
	{
		entity.CopyTo(this.collection[index]);
	}

	private void AddAfter(int index, TTimestampAware entity)
	{
		// Moves slots 1 through index down by one and drops slot 0's data; with [E, E, 100, 200,
		// 300], inserting 250 at index 3 gives [E, 100, 200, 250, 300].
		for (int i = 0; i < index; i++)
		{
			this.collection[i + 1].CopyTo(this.collection[i]);
		}
		this.Replace(index, entity);
	}

	private int GetNearestYoungerNodeByTimeMs(long timeMs, out bool hadSameTimestamp)
	{
		hadSameTimestamp = false;
		for (int i = 0; i < this.collection.Length; i++)
		{
			long timeStampMs = this.collection[i].TimeStampMs;
			if (timeStampMs == timeMs)
			{
				hadSameTimestamp = true;
				return i;
			}
			if (timeStampMs > timeMs)
			{
				// When even slot 0 is newer than timeMs the result is 0, and AddAfter(0)
				// overwrites slot 0 without shifting anything.
				if (i != 0)
				{
					return i - 1;
				}
				return i;
			}
		}
		return this.collection.Length - 1;
	}

	private readonly TTimestampAware[] collection;
}
