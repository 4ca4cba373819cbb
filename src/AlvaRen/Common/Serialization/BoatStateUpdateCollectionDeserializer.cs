/*
 * Turns boat-state messages into a BoatStateUpdateCollection. The byte array under key 0 of a
 * message dictionary is decompressed with ZipCompressor and read as a MessagePack map by the
 * nested MsgPackSerializer; an uncompressed stream can also be read directly. The serializer owns
 * one collection object, created once, and every unpack refills and returns that same instance,
 * reusing its arrays when lengths match. A result is therefore only valid until the next
 * Deserialize call on this deserializer. Each unpack first clears every Has flag and sets a flag
 * only for keys present in the map, so readers must test the flags before using a field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MsgPack;
using MsgPack.Serialization;
using AlvaRen.Common.Protocol;

namespace AlvaRen.Common.Serialization
{
	public class BoatStateUpdateCollectionDeserializer
	{
		/// <summary>
		/// Created once per deserializer, so every Deserialize call on this object shares the
		/// serializer's single collection instance.
		/// </summary>
		private MsgPackSerializer serializer;

		/// <summary>
		/// A fresh SerializationContext is handed to the nested serializer; nothing else is set up
		/// here.
		/// </summary>
		public BoatStateUpdateCollectionDeserializer()
		{
			serializer = new MsgPackSerializer(new SerializationContext()); 
		}

		/// <summary>
		/// Expects the compressed payload under key 0. The as cast yields null if that entry is not
		/// a byte array, and a missing key throws from the dictionary indexer.
		/// </summary>
		public BoatStateUpdateCollection Deserialize(Dictionary<byte,object> photonMessage)
		{
			byte[] compressed = photonMessage[0] as byte[];
			return Deserialize(compressed);
		}

		/// <summary>
		/// Decompresses the whole payload first, then unpacks exactly one object from the resulting
		/// bytes; the compressor is disposed after each call.
		/// </summary>
		public BoatStateUpdateCollection Deserialize(byte[] compressed)
		{
			using (var decompressor = new ZipCompressor())
			{
				byte[] decompressed = decompressor.Decompress(compressed);
				return serializer.UnpackSingleObject(decompressed);
			}
		}

		/// <summary>
		/// Reads straight from the stream with no decompression step, for data that was never
		/// zipped.
		/// </summary>
		public BoatStateUpdateCollection DeserializeUncompressed(Stream stream)
		{
			return serializer.Unpack(stream);
		}

		/// <summary>
		/// A decode-only MessagePack serializer that writes each map of byte keys into the shared
		/// Collection instead of allocating a new result each time.
		/// </summary>
		public class MsgPackSerializer : MessagePackSerializer<BoatStateUpdateCollection>
		{
			/// <summary>
			/// The returned object is always this field, so a caller holding an earlier result sees
			/// it overwritten by the next unpack.
			/// </summary>
			public readonly BoatStateUpdateCollection Collection;

			internal MsgPackSerializer(SerializationContext ownerContext) : base(ownerContext)
			{
				Collection = new BoatStateUpdateCollection();
			}

			/// <summary>
			/// Encoding is not supported; this type only decodes.
			/// </summary>
			protected override void PackToCore(Packer packer, BoatStateUpdateCollection objectTree)
			{
				throw new NotSupportedException();
			}

			protected override BoatStateUpdateCollection UnpackFromCore(Unpacker unpacker)
			{
				// The top level must be a map; any other MessagePack type fails immediately.
				if (!unpacker.IsMapHeader) throw SerializationExceptions.NewIsNotMapHeader();

				// Number of key/value pairs in the map, which bounds the loop below.
				var itemsCount = UnpackHelpers.GetItemsCount(unpacker);

				// Reset flags indicating whether values are specified or not
				Collection.HasActionTapCheck = false;
				Collection.HasActionXAxisSide = false;
				Collection.HasActionAngleTarget = false;
				Collection.HasActionIsAngleTargetHeading = false;
				Collection.HasActionTrim = false;
				Collection.HasActionSailSwitchToGennaker = false;
				Collection.HasActionPanicMode = false;
				Collection.HasSailsIsInGennaker = false;
				Collection.HasTrimRatio = false;
				Collection.HasRotationHeadingDegrees = false;
				Collection.HasRotationSpeed = false;
				Collection.HasAdvancePosition = false;
				Collection.HasAdvanceSpeedKnots = false;
				Collection.HasDriftSpeedKnots = false;
				Collection.HasDriftRatio = false;
				Collection.HasRuleLocalUserLastPenaltyAndCount = false;
				Collection.HasRuleLocalUserLastPenaltyTimeToRecover = false;
				Collection.HasRuleRaceStateID = false;
				Collection.HasRuleRaceStateTimeToTransition = false;
				Collection.HasRuleUserState = false;
				Collection.HasRulePriorityRule = false;
				Collection.HasRuleAllUsersLastPenaltyAndCount = false;
				Collection.HasRuleRaceStartTimeMs = false;
				Collection.HasRoomTimeMs = false;
				Collection.HasAllPriorityRules = false;

                // Each pass reads one byte key, then a value whose shape depends on that key.
                // Arrays hold one entry per actor, and scalars hold a single value for the whole
                // message.
                for (int i = 0; i < itemsCount; i++)
				{
					byte key;
					if (!unpacker.ReadByte(out key)) throw SerializationExceptions.NewUnexpectedEndOfStream();
					switch ((BoatStateUpdateCollection.PropertyKeys)key)
					{
						// Actor IDs have no Has flag. Instead, ActorCount is taken from this
						// array's length, so three IDs give ActorCount 3.
						case BoatStateUpdateCollection.PropertyKeys.ActorID:
							long arrayLength;
							// Passing the current array lets UnpackArray refill it in place when
							// the incoming length matches, which avoids a new allocation per
							// message.
							Collection.ActorIDsEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.ActorIDsEncoded);
							Collection.ActorCount = (int)arrayLength;
							break;
						case BoatStateUpdateCollection.PropertyKeys.ActionTapCheck:
							Collection.ActionTapCheckEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.ActionTapCheckEncoded);
							Collection.HasActionTapCheck = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.ActionXAxisSide:
							// Side values are read as signed bytes, unlike the flag arrays, which
							// are read as unsigned bytes.
							Collection.ActionXAxisSideEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadSByte, Collection.ActionXAxisSideEncoded);
							Collection.HasActionXAxisSide = true;
							break;
						// The ActionTwaTarget key fills the ActionAngleTarget fields, read as
						// signed 16-bit values.
						case BoatStateUpdateCollection.PropertyKeys.ActionTwaTarget:
							Collection.ActionAngleTargetEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadInt16, Collection.ActionAngleTargetEncoded);
							Collection.HasActionAngleTarget = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.ActionIsAngleTargetHeading:
							Collection.ActionIsAngleTargetHeadingEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.ActionIsAngleTargetHeadingEncoded);
							Collection.HasActionIsAngleTargetHeading = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.ActionTrim:
							Collection.ActionTrimEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.ActionTrimEncoded);
							Collection.HasActionTrim = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.ActionSailSwitchToGennaker:
							Collection.ActionSailSwitchToGennakerEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.ActionSailSwitchToGennakerEncoded);
							Collection.HasActionSailSwitchToGennaker = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.ActionPanicMode:
							Collection.ActionPanicModeEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.ActionPanicModeEncoded);
							Collection.HasActionPanicMode = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.SailsIsInGennaker:
							Collection.SailsAreInGennakerEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.SailsAreInGennakerEncoded);
							Collection.HasSailsIsInGennaker = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.TrimRatio:
							// Ratios are read as unsigned 16-bit values, while the heading,
							// rotation, position and speed arrays use signed 16-bit values.
							Collection.TrimRatioEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadUInt16, Collection.TrimRatioEncoded);
							Collection.HasTrimRatio = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RotationHeadingDegrees:
							Collection.RotationHeadingDegreesEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadInt16, Collection.RotationHeadingDegreesEncoded);
							Collection.HasRotationHeadingDegrees = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RotationSpeed:
							Collection.RotationSpeedEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadInt16, Collection.RotationSpeedEncoded);
							Collection.HasRotationSpeed = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.AdvancePosition:
							Collection.AdvancePositionEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadInt16, Collection.AdvancePositionEncoded);
							Collection.HasAdvancePosition = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.AdvanceSpeedKnots:
							Collection.AdvanceSpeedKnotsEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadInt16, Collection.AdvanceSpeedKnotsEncoded);
							Collection.HasAdvanceSpeedKnots = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.DriftSpeedKnots:
							Collection.DriftSpeedKnotsEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadInt16, Collection.DriftSpeedKnotsEncoded);
							Collection.HasDriftSpeedKnots = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.DriftRatio:
							Collection.DriftRatioEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadUInt16, Collection.DriftRatioEncoded);
							Collection.HasDriftRatio = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RuleUserState:
							Collection.UserRuleStatesEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.UserRuleStatesEncoded);
							Collection.HasRuleUserState = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RoomTimeMs:
							// Scalars are read straight into the collection field through out; a
							// short read throws instead of leaving the flag set.
							if (!unpacker.ReadInt64(out Collection.RoomTimeMsEncoded)) throw SerializationExceptions.NewUnexpectedEndOfStream();
							Collection.HasRoomTimeMs = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RuleLocalUserLastPenaltyAndCount:
							if (!unpacker.ReadByte(out Collection.LastPenaltyAndCountEncoded)) throw SerializationExceptions.NewUnexpectedEndOfStream();
							Collection.HasRuleLocalUserLastPenaltyAndCount = true;
							break;
						// The RuleLocalUserPenaltyTimer key fills LastPenaltyTimeToRecoverEncoded
						// and sets HasRuleLocalUserLastPenaltyTimeToRecover.
						case BoatStateUpdateCollection.PropertyKeys.RuleLocalUserPenaltyTimer:
							if (!unpacker.ReadInt32(out Collection.LastPenaltyTimeToRecoverEncoded)) throw SerializationExceptions.NewUnexpectedEndOfStream();
							Collection.HasRuleLocalUserLastPenaltyTimeToRecover = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RuleRaceStateID:
							if (!unpacker.ReadByte(out Collection.RaceStateIDEncoded)) throw SerializationExceptions.NewUnexpectedEndOfStream();
							Collection.HasRuleRaceStateID = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RuleRaceStateTimeToTransition:
							if (!unpacker.ReadInt32(out Collection.RaceStateTimeToTransitionMsEncoded)) throw SerializationExceptions.NewUnexpectedEndOfStream();
							Collection.HasRuleRaceStateTimeToTransition = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RulePriorityRule:
							Collection.PriorityRulesEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.PriorityRulesEncoded);
							Collection.HasRulePriorityRule = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RuleAllUsersLastPenaltyAndCount:
							Collection.AllUsersLastPenaltyAndCountEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadByte, Collection.AllUsersLastPenaltyAndCountEncoded);
							Collection.HasRuleAllUsersLastPenaltyAndCount = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.RuleRaceStartTimeMs:
							if (!unpacker.ReadInt64(out Collection.RaceStartTimeMsEncoded)) throw SerializationExceptions.NewUnexpectedEndOfStream();
							Collection.HasRuleRaceStartTimeMs = true;
							break;
						case BoatStateUpdateCollection.PropertyKeys.AllPriorityRules:
							// RulePriorityRule is read as unsigned bytes, but AllPriorityRules is
							// read as signed bytes.
							Collection.AllPriorityRulesEncoded = unpacker.UnpackArray(out arrayLength, unpacker.ReadSByte, Collection.AllPriorityRulesEncoded);
							Collection.HasAllPriorityRules = true;
							break;
					}
				}
				// Returns the shared instance. Fields whose key was absent keep the previous
				// message's values, but their Has flag is false.
				return Collection;
			}
		}
	}
}
