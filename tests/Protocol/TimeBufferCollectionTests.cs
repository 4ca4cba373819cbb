/*
 * Fills a five-slot TimeBufferCollection and reads it back by index: unfilled slots carry
 * int.MinValue and filled ones sit at the end in ascending time. Insert returns the slot of the
 * new state, which RemoveAllAfter takes.
 */
using AlvaRen.Common;
using Xunit;

namespace Tests.Protocol
{
	/// <summary>
	/// The ring of predicted boat states (BoatData.PredictedStates): a server state is inserted by
	/// time, then the predictions after it are dropped.
	/// </summary>
	public class TimeBufferCollectionTests
	{
		private static TimeBufferCollection<BoatState> Buffer(params long[] stamps)
		{
			// Capacity 5, matching the five slots Stamps reads.
			var buffer = new TimeBufferCollection<BoatState>(5);
			foreach (long stamp in stamps)
			{
				buffer.Insert(new BoatState { TimeStampMs = stamp });
			}
			return buffer;
		}

		private static long[] Stamps(TimeBufferCollection<BoatState> buffer)
		{
			var stamps = new long[5];
			for (int i = 0; i < 5; i++)
			{
				stamps[i] = buffer.GetByIndex(i).TimeStampMs;
			}
			return stamps;
		}

		[Fact]
		public void StatesAreKeptInTimeOrderAndFoundByNearestTime()
		{
			var buffer = Buffer(30, 10, 20);
			var again = new BoatState { TimeStampMs = 20 };
			again.Advance.SpeedKnots = 3;
			// A second state at 20 replaces the first: only three slots are filled, and slot 3
			// carries the new speed of 3.
			buffer.Insert(again);

			Assert.Equal(new long[] { int.MinValue, int.MinValue, 10, 20, 30 }, Stamps(buffer));
			Assert.Equal(3, buffer.GetByIndex(3).Advance.SpeedKnots);
			Assert.Equal(30, buffer.Last.TimeStampMs);
			// 14 is nearer 10, giving slot 2; 15 lies equally far from 10 and 20 and gets slot 3,
			// the later one; 99 lies past all and gets the last slot.
			Assert.Equal(2, buffer.GetNearestNodeByTimeMs(14));
			Assert.Equal(3, buffer.GetNearestNodeByTimeMs(15));
			Assert.Equal(4, buffer.GetNearestNodeByTimeMs(99));
		}

		[Fact]
		public void RemoveAllAfterKeepsTheInsertedStateAndOlderOnes()
		{
			var buffer = Buffer(10, 20, 30, 40, 50);
			var server = new BoatState { TimeStampMs = 25 };
			server.Advance.SpeedKnots = 6;
			// Inserting 25 into a full buffer drops 10; removing the states after it leaves 20 and
			// 25 in the last two slots.
			buffer.RemoveAllAfter(buffer.Insert(server));

			Assert.Equal(new long[] { int.MinValue, int.MinValue, int.MinValue, 20, 25 }, Stamps(buffer));
			Assert.Equal(6, buffer.Last.Advance.SpeedKnots);

			buffer = Buffer(10, 20, 30, 40, 50);
			// A state older than all the others still becomes Last once every later one is
			// removed.
			buffer.RemoveAllAfter(buffer.Insert(new BoatState { TimeStampMs = 5 }));

			Assert.Equal(5, buffer.Last.TimeStampMs);
		}
	}
}
