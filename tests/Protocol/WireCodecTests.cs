/*
 * Round-trips BoatStateUpdateCollection through MsgPack packing, zip compression and the
 * deserializer, using a message dictionary with the zipped bytes under key 0. ToMessage builds
 * such a message, and SendEveryProperty turns on every Has flag so that each property is packed.
 * Within a test one deserializer reads every message, which lets the second test check that flags
 * from one message do not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Serialization;
using MsgPack;
using Xunit;

namespace Tests.Protocol
{
	/// <summary>
	/// The server's messages as NetworkManager receives them: a Photon dictionary whose key 0 holds
	/// the zipped payload.
	/// </summary>
	public class WireCodecTests
	{
		/// <summary>
		/// One instance per test, reused across the two messages of
		/// KeysAbsentFromTheNextMessageAreNotReportedAgain.
		/// </summary>
		private readonly BoatStateUpdateCollectionDeserializer m_deserializer = new BoatStateUpdateCollectionDeserializer();

		/// <summary>
		/// Packs and zips a collection as the server sends it.
		/// </summary>
		private static Dictionary<byte, object> ToMessage(BoatStateUpdateCollection collection)
		{
			using (var stream = new MemoryStream())
			using (var compressor = new ZipCompressor())
			{
				// Packing fills the stream, then ToArray hands every written byte to the
				// compressor whatever the stream position.
				collection.PackToMessage(Packer.Create(stream), new PackingOptions());
				return new Dictionary<byte, object> { { 0, compressor.Compress(stream.ToArray()) } };
			}
		}

		private static void SendEveryProperty(BoatStateUpdateCollection collection)
		{
			// Reflection over public fields: every bool whose name starts with "Has" is set true,
			// so a new Has flag is covered without editing the test.
			foreach (var field in typeof(BoatStateUpdateCollection).GetFields())
			{
				if (field.FieldType == typeof(bool) && field.Name.StartsWith("Has"))
					field.SetValue(collection, true);
			}
		}

		[Fact]
		public void BoatStatesSurvivePackZipAndDeserialize()
		{
			var sent = new BoatStateUpdateCollection();
			// Three boats, each value derived from i so that a mix-up between indexes shows in the
			// checks.
			sent.Resize(3);
			for (int i = 0; i < 3; i++)
			{
				var state = new BoatState(-170 + i * 100, new Vector3D(100.5f * i, 0, -30 * i));
				state.Action.TapCheck = i == 1;
				state.Action.XAxis = i == 0 ? XAxis.Left : XAxis.Right;
				// Boat 2 sends NaN; the float equality in the later assert counts NaN as equal to
				// NaN.
				state.Action.AngleTarget = i == 2 ? float.NaN : 45 * i;
				state.Action.IsAngleTargetHeading = i == 1;
				state.Action.Trim = i != 1;
				state.Action.SailSwitchToGennaker = i == 2;
				state.Sails.IsInGennaker = i == 2;
				state.Trim.Ratio = 0.25f * i;
				state.Rotation.Speed = -3.5f + i;
				state.Advance.SpeedKnots = 6.5f + i;
				state.Drift.SpeedKnots = 0.5f * i;
				state.Drift.Ratio = 0.5f;
				// Actor ids 7, 8 and 9.
				sent.SetByBoatStateAndIndex(i, 7 + i, state);
				sent.SetByUserStateAndIndex(i, (UserStateIDs)(i + 1), (byte)(3 * i), i == 2);
				sent.SetPriorityRuleByIndex(i, (PriorityRuleIDs)i, i == 0);
				// Each boat gets a Rule18 relation toward boat 2 minus i, with priority only for
				// boat 1.
				sent.SetAllPriorityRuleByIndexes(i, 2 - i, PriorityRuleIDs.Rule18, i == 1);
			}
			sent.SetByRaceStateInfo(RaceStateIDs.Racing, 4500);
			sent.RoomTimeMs = 123456789L;
			sent.RaceStartTimeMs = 120000L;
			SendEveryProperty(sent);

			var got = m_deserializer.Deserialize(ToMessage(sent));

			// The digits passed to Assert.Equal allow rounding: 4 decimals for ratios, 2 for
			// heading and speeds, 1 for positions.
			Assert.Equal(3, got.Size);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(7 + i, got.GetActorIDByIndex(i));
				Assert.Equal(i == 1, got.GetActionTapCheckByIndex(i));
				Assert.Equal(i == 0 ? XAxis.Left : XAxis.Right, got.GetActionXAxisByIndex(i));
				Assert.Equal(i == 2 ? float.NaN : 45 * i, got.GetActionAngleTarget(i));
				Assert.Equal(i == 1, got.GetIsActionAngleTargetHeadingByIndex(i));
				Assert.Equal(i != 1, got.GetActionTrimByIndex(i));
				Assert.Equal(i == 2, got.GetActionSailSwitchToGennakerByIndex(i));
				Assert.Equal(i == 2, got.GetSailsIsInGennakerByIndex(i));
				Assert.Equal(0.25f * i, got.GetTrimRatioByIndex(i), 4);
				Assert.Equal(-170 + i * 100, got.GetRotationHeadingDegreesByIndex(i), 2);
				Assert.Equal(-3.5f + i, got.GetRotationSpeedByIndex(i), 2);
				Vector3D position;
				got.GetAvancePositiondByIndex(i, out position);
				Assert.Equal(100.5f * i, position.x, 1);
				Assert.Equal(-30 * i, position.z, 1);
				Assert.Equal(6.5f + i, got.GetAdvanceSpeedKnotsByIndex(i), 2);
				Assert.Equal(0.5f * i, got.GetDriftSpeedKnotsByIndex(i), 2);
				Assert.Equal(0.5f, got.GetDriftRatioByIndex(i), 4);
				Assert.Equal((UserStateIDs)(i + 1), got.GetUserStateByIndex(i));
				Assert.Equal(3 * i, got.GetUserStateDataByIndex(i));
				Assert.Equal(i == 2, got.GetUserStateHasPenaltyByIndex(i));
				Assert.Equal((PriorityRuleIDs)i, got.GetPriorityRuleByIndex(i));
				Assert.Equal(i == 0, got.GetHasPriorityByIndex(i));
				bool hasPriority;
				Assert.Equal(PriorityRuleIDs.Rule18, got.GetPriorityRuleByIndexes(i, 2 - i, out hasPriority));
				Assert.Equal(i == 1, hasPriority);
			}
			Assert.Equal(RaceStateIDs.Racing, got.RaceStateID);
			Assert.Equal(4500, got.RaceStateTimeToTransitionMs);
			Assert.Equal(123456789L, got.RoomTimeMs);
			Assert.Equal(120000L, got.RaceStartTimeMs);
		}

		[Fact]
		public void KeysAbsentFromTheNextMessageAreNotReportedAgain()
		{
			var first = new BoatStateUpdateCollection();
			first.RoomTimeMs = 1000;
			first.HasRoomTimeMs = true;
			first.HasAllPriorityRules = true;
			first.HasAdvanceSpeedKnots = true;
			var second = new BoatStateUpdateCollection();
			second.SetByRaceStateInfo(RaceStateIDs.Warning);
			second.HasRuleRaceStateID = true;

			// The first message sets room time, all priority rules and advance speed, the second
			// only the race state; read by the same deserializer, the second result must report
			// none of the first message's keys.
			Assert.True(m_deserializer.Deserialize(ToMessage(first)).HasRoomTimeMs);
			var got = m_deserializer.Deserialize(ToMessage(second));

			Assert.True(got.HasRuleRaceStateID);
			Assert.False(got.HasAdvanceSpeedKnots);
			Assert.False(got.HasRoomTimeMs);
			Assert.False(got.HasAllPriorityRules);
		}

		[Fact]
		public void TruncatedPayloadThrowsInsteadOfHanging()
		{
			var collection = new BoatStateUpdateCollection();
			collection.Resize(8);
			SendEveryProperty(collection);
			var zipped = (byte[])ToMessage(collection)[0];
			// Keeps only the first half of the zipped bytes.
			var truncated = new Dictionary<byte, object> { { 0, zipped[..(zipped.Length / 2)] } };

			// Decoding runs on another task with 10 seconds to finish; it must end first and fail
			// with InvalidDataException, so a decoder that loops on short input fails the test
			// instead of blocking it.
			var decoding = Task.Run(() => m_deserializer.Deserialize(truncated));

			Assert.Same(decoding, Task.WhenAny(decoding, Task.Delay(TimeSpan.FromSeconds(10))).Result);
			Assert.IsType<InvalidDataException>(decoding.Exception?.InnerException);
		}

		[Fact]
		public void ThirdPenaltyDoesNotWrapTheCountToZero()
		{
			// Three penalties, the last a Rule11Violation with 4000 ms to recover, sent both for
			// the local user and for boat 0.
			var penalties = new LinkedList<PenaltyInfo>();
			penalties.AddLast(new PenaltyInfo { Reason = PenaltyReasons.MarkCollision, TimeToRecoverMs = 0 });
			penalties.AddLast(new PenaltyInfo { Reason = PenaltyReasons.Rule10Violation, TimeToRecoverMs = 0 });
			penalties.AddLast(new PenaltyInfo { Reason = PenaltyReasons.Rule11Violation, TimeToRecoverMs = 4000 });
			var sent = new BoatStateUpdateCollection();
			sent.SetByPenaltyCollectionForLocalUser(penalties);
			sent.SetByPenaltyCollectionAndIndex(0, penalties);
			sent.HasRuleLocalUserLastPenaltyAndCount = true;
			sent.HasRuleLocalUserLastPenaltyTimeToRecover = true;
			sent.HasRuleAllUsersLastPenaltyAndCount = true;

			var got = m_deserializer.Deserialize(ToMessage(sent));

			// The byte holds the count in hundreds, so the most it carries is 2 (the third
			// penalty disqualifies); the last reason stays readable.
			Assert.Equal(2, got.PenaltiesCount);
			Assert.Equal(PenaltyReasons.Rule11Violation, got.LastPenalty.Reason);
			Assert.Equal(4000, got.LastPenalty.TimeToRecoverMs);
			Assert.Equal(2, got.GetPenaltyCountByIndex(0));
			Assert.Equal(PenaltyReasons.Rule11Violation, got.GetLastPenaltyByIndex(0).Reason);
		}
	}
}
