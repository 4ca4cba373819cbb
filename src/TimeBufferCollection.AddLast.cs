using System.Collections.Generic;

/// <summary>
/// Appending on the relative clock used by the boat prediction, where the present is time 0 and
/// older entries have negative stamps.
/// </summary>
public partial class TimeBufferCollection<TTimestampAware>
{
	/// <summary>
	/// Drops the oldest slot, shifts the others down and puts the node in the newest slot.
	/// <para>saveClone true is a forward step: the present has moved on by timeMs, so every stored
	/// stamp ages by timeMs, and a copy of the node goes in at time 0 (CopyTo does not carry the
	/// stamp). For example [E,-20,0] with timeMs 10 becomes [-30,-10,0].</para>
	/// <para>saveClone false is a replay step within the same present: the node instance itself is
	/// stored, keeping the stamp it holds, and nothing ages.</para>
	/// </summary>
	public void AddLast(TTimestampAware nodeValue, long timeMs, bool saveClone)
	{
		int last = this.collection.Length - 1;
		for (int i = 0; i < last; i++)
		{
			this.collection[i] = this.collection[i + 1];
		}

		if (saveClone)
		{
			// A replayed live instance can sit in several slots; it is aged once.
			HashSet<object> aged = new HashSet<object>(ReferenceEqualityComparer.Instance);
			for (int i = 0; i < last; i++)
			{
				TTimestampAware entry = this.collection[i];
				if (entry.TimeStampMs != EmptyTimeStampMs && aged.Add(entry))
				{
					entry.TimeStampMs -= timeMs;
				}
			}

			TTimestampAware clone = new TTimestampAware();
			nodeValue.CopyTo(clone);
			clone.TimeStampMs = 0;
			this.collection[last] = clone;
		}
		else
		{
			this.collection[last] = nodeValue;
		}
	}
}
