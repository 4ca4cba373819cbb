/*
 * Packs the state of every boat in a room, plus race-wide rule data, into compact fixed-point and
 * bit-field arrays and writes them as a MessagePack map. Resize sizes the per-actor arrays; slots
 * are then filled through the Set…ByIndex helpers or SetByBoatStateAndIndex. The Has flags pick
 * which properties PackToMessage writes, and ActorID is written every time. Each float is
 * multiplied by a constant, rounded and stored as a 16-bit integer, and the Get methods divide it
 * back, so values lose precision and must stay in range. User states, penalties and priority rules
 * are squeezed into single bytes by the encode and decode helpers near the end.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MsgPack;

using AlvaRen.Common;
using AlvaRen.Common.Serialization;


namespace AlvaRen.Common.Protocol {
	/// <summary>
	/// Slot i of each per-actor array belongs to the actor whose id is in ActorIDsEncoded[i], and
	/// those arrays are sized by Resize to ActorCount.
	/// </summary>
	public class BoatStateUpdateCollection : IPackable {

	    /// <summary>
	    /// Each property goes on the wire as this byte value ahead of its data. Values follow
	    /// declaration order from 0, so reordering or inserting entries changes the keys that peers
	    /// read. COUNT is 26, one past the last key.
	    /// </summary>
	    public enum PropertyKeys : byte {
            ActorID,
            RoomTimeMs,
            ActionTapCheck,
            ActionXAxisSide,
            ActionTwaTarget,
            ActionIsAngleTargetHeading,
            ActionTrim,
            ActionSailSwitchToGennaker,
            ActionPanicMode,
            SailsIsInGennaker,
            TrimRatio,
            RotationHeadingDegrees,
            RotationSpeed,
            AdvancePosition,
            AdvanceSpeedKnots,
            DriftSpeedKnots,
            DriftRatio,
            RuleRaceStateID,
            RuleRaceStateTimeToTransition,
            RuleUserState,
            RuleLocalUserLastPenaltyAndCount,
            RuleLocalUserPenaltyTimer,
            RulePriorityRule,
            RuleAllUsersLastPenaltyAndCount,
            RuleRaceStartTimeMs,
            AllPriorityRules,

            COUNT
        };

        /// <summary>
        /// Fixed-point scales: a float is multiplied by its scale, rounded and kept as Int16, so
        /// the step is 1/scale and the range about ±32767/scale. Speed 500 gives steps of 0.002
        /// knots up to about 65.5, rotation speed 100 gives ±327.67, and position 30 gives about
        /// ±1092 in steps of 0.033.
        /// </summary>
        private const float SPEED_ENCODE_MULTIPLIER = 500;
        private const float ROTATION_SPEED_ENCODE_MULTIPLIER = 100;
        private const float POSITION_ENCODE_MULTIPLIER = 30;
        /// <summary>
        /// Angles use 180, giving 1/180-degree steps and a range of about ±182 degrees; the
        /// angle-target getter also uses 180 as its NaN cutoff.
        /// </summary>
        private const float ANGLE_ENCODE_MULTIPLIER = 180;
        private const float DURATION_ENCODE_MULTIPLIER = 1000;

        /// <summary>
        /// A user-state byte holds the state id in bits 7–5, a 4-bit data value in bits 4–1 and the
        /// penalty flag in bit 0.
        /// </summary>
        private const byte USER_STATE_DATA_MASK = 0xF;  // 0b0001111;
        private const byte USER_HAS_PENALTY_MASK = 0x1; // 0b0000001;
        private const byte USER_STATE_ID_OFFSET = 5;
        private const byte USER_STATE_DATA_OFFSET = 1;

        /// <summary>
        /// Number of actor slots; only Resize sets it, and Size returns it.
        /// </summary>
        internal int ActorCount;

        internal byte[]     ActorIDsEncoded;
        internal byte[]     ActionTapCheckEncoded;
        internal sbyte[]    ActionXAxisSideEncoded;
        /// <summary>
        /// Holds target angles in 1/180-degree steps, with 32580 marking "no target".
        /// </summary>
        internal Int16[]    ActionAngleTargetEncoded;
        internal byte[]     ActionIsAngleTargetHeadingEncoded;
        internal byte[]     ActionTrimEncoded;
        internal byte[]     ActionSailSwitchToGennakerEncoded;
        internal byte[]     ActionPanicModeEncoded;
        internal byte[]     SailsAreInGennakerEncoded;
        internal UInt16[]   TrimRatioEncoded;
        internal Int16[]    RotationHeadingDegreesEncoded;
        internal Int16[]    RotationSpeedEncoded;
        internal Int16[]    AdvancePositionEncoded;
        internal Int16[]    AdvanceSpeedKnotsEncoded;
        internal Int16[]    AdvanceSpeedRatioEncoded;
        internal Int16[]    DriftSpeedKnotsEncoded;
        internal UInt16[]   DriftRatioEncoded;

        /// <summary>
        /// One packed user-state byte per actor, laid out as the mask and offset constants
        /// describe.
        /// </summary>
        internal byte[] UserRuleStatesEncoded;

        internal long RoomTimeMsEncoded;

        internal byte RaceStateIDEncoded;
        /// <summary>
        /// Stays -1 until SetByRaceStateInfo stores a value.
        /// </summary>
        internal int RaceStateTimeToTransitionMsEncoded = -1;

        /// <summary>
        /// The count and reason of the local user's latest penalty share one byte, as count × 100
        /// plus reason.
        /// </summary>
        internal byte LastPenaltyAndCountEncoded;
        /// <summary>
        /// Stays -1 until SetByPenaltyCollectionForLocalUser runs, which sets 0 when it sees no
        /// penalties.
        /// </summary>
        internal int LastPenaltyTimeToRecoverEncoded = -1;

        /// <summary>
        /// One byte per actor: the rule id sits in the low 7 bits, and the has-priority flag is set
        /// through BitFieldHelper at bit 7 + 8·index.
        /// </summary>
        internal byte[] PriorityRulesEncoded;
        /// <summary>
        /// A Size × Size matrix flattened as index1 + Size·index2; each entry is a signed rule code
        /// that DecodePriorityRule reads.
        /// </summary>
        internal sbyte[] AllPriorityRulesEncoded;

        /// <summary>
        /// One count × 100 + reason byte per actor, like LastPenaltyAndCountEncoded but with no
        /// timer beside it.
        /// </summary>
        internal byte[] AllUsersLastPenaltyAndCountEncoded;

        internal long RaceStartTimeMsEncoded;

        /// <summary>
        /// These flags are all false by default. PackToMessage writes a property only when its flag
        /// is set, and CountEnabledProperties must check the same set.
        /// </summary>
        public bool HasActionTapCheck;
        public bool HasActionXAxisSide;
        public bool HasActionAngleTarget;
        public bool HasActionIsAngleTargetHeading;
        public bool HasActionTrim;
        public bool HasActionSailSwitchToGennaker;
        public bool HasActionPanicMode;
        public bool HasSailsIsInGennaker;
        public bool HasTrimRatio;
        public bool HasRotationHeadingDegrees;
        public bool HasRotationSpeed;
        public bool HasAdvancePosition;
        public bool HasAdvanceSpeedKnots;
        public bool HasDriftSpeedKnots;
        public bool HasDriftRatio;
        public bool HasRoomTimeMs;
        public bool HasRuleUserState;
        public bool HasRuleRaceStateID;
        public bool HasRuleRaceStateTimeToTransition;
        public bool HasRuleLocalUserLastPenaltyAndCount;
        public bool HasRuleLocalUserLastPenaltyTimeToRecover;
        public bool HasRulePriorityRule;
        public bool HasAllPriorityRules;
        public bool HasRuleAllUsersLastPenaltyAndCount;
        public bool HasRuleRaceStartTimeMs;

        /// <summary>
        /// Starts with one slot so every array exists before any Resize call.
        /// </summary>
        public BoatStateUpdateCollection(){
            Resize(1);
        }

		public int Size  {
			get { return ActorCount; }
		}

        /// <summary>
        /// Builds a text dump of the priority matrix, one text row per index2. Each cell shows both
        /// actor ids, the decoded rule and the flag.
        /// </summary>
        public string AllPriorityRulesString {
            get {
                string none = "88888811";
                string full = "FFFFFF";
                string rows = "\n";
                int focusedUser = -1;

                // Returns an empty string when there is no UsersManager singleton.
                if (Singleton<UsersManager>.Instance == null) {
                    return String.Empty;
                }

                // Takes the local user's id, else the focused user's id, else -1; index2 + 1 is
                // never below 1, so -1 marks no row.
                focusedUser = Singleton<UsersManager>.Instance.LocalUser != null
                    ? Singleton<UsersManager>.Instance.LocalUser.Id
                    : (Singleton<UsersManager>.Instance.FocusedUser != null
                        ? Singleton<UsersManager>.Instance.FocusedUser.Id
                        : -1);

                // An empty matrix leaves only the leading newline.
                if (AllPriorityRulesEncoded != null && AllPriorityRulesEncoded.Length > 0)
                {
                    int index1 = 0;
                    PriorityRuleIDs priority;
                    bool hasPriority = false;
                    int index2 = 0;
                    string characterFormat;
                    foreach (var val in AllPriorityRulesEncoded)
                    {
                        priority = DecodePriorityRule(val, out hasPriority);
                        // Cells with no rule use the first format string, and every other cell
                        // uses the second.
                        characterFormat = priority == PriorityRuleIDs.None ? none : full;

                        // index1 moves across a row and index2 down the rows, matching the order
                        // of GetAllPriorityRulesGlobalIndex.
                        var id1 = GetActorIDByIndex(index1);
                        var id2 = GetActorIDByIndex(index2);
                        // Ids are zero-padded to two digits, and the cell text is passed through
                        // ColorTo with the chosen format.
                        rows += String.Format((" {0:00}//{1:00}:[{2}:{3}] |").ColorTo(characterFormat), id1, id2, priority, hasPriority);
                        index1++;

                        // A row ends after every Size cells: index1 goes back to 0 and index2
                        // moves on. With Size 3 that gives three rows of three cells.
                        if (index1 % Size == 0)
                        {
                            rows += "\n";
                            index1 = 0;
                            index2++;

                            // The marker is added after a row break, so it leads the row that
                            // starts next. With Size 3 and focusedUser 2, it comes before the
                            // second row (index2 = 1).
                            if (index2 + 1 == focusedUser)
                            {
                                rows += "-->";
                            }
                        }
                    }
                }

                return rows;
            }
        }

        /// <summary>
        /// Estimates the byte size from Size alone and ignores the Has flags. It equals
        /// GetPerBoatSize() plus GetStaticSize(), since 2 + 16 + 8 = 26. For Size 4: 36 + 2 + 4 +
        /// 16 + 40 + 16 + 24 + 16 + 8 = 162.
        /// </summary>
        public int GetTotalSize() {

		    return  (Size * 9) + 2 +
                    Size +
                    (Size * Size) +
                    (2 * Size * 5) +
                    (2 * Size * 2) +
                    (2 * Size * 3)
                    + 16 + 8;
		}

        /// <summary>
        /// Gives the Size-dependent part of GetTotalSize; for Size 4 it is 36 + 4 + 16 + 40 + 16 +
        /// 24 = 136.
        /// </summary>
        public int GetPerBoatSize() {

            return (Size * 9) +
                    Size +
                    (Size * Size) +
                    (2 * Size * 5) +
                    (2 * Size * 2) +
                    (2 * Size * 3);
        }   

        /// <summary>
        /// Gives the constant part of GetTotalSize, matching its 2 + 16 + 8.
        /// </summary>
        public int GetStaticSize() {
            return 26;
        }

        /// <summary>
        /// Casts the stored byte back to the enum; the value is written through SetByRaceStateInfo.
        /// </summary>
        public RaceStateIDs RaceStateID {
            get { return (RaceStateIDs) RaceStateIDEncoded; }
        }

        public int RaceStateTimeToTransitionMs {
            get { return RaceStateTimeToTransitionMsEncoded; }
        }

        public Int64 RoomTimeMs {
            get { return RoomTimeMsEncoded; }
            set { RoomTimeMsEncoded = value; }
        }

        public Int64 RaceStartTimeMs
        {
            get { return RaceStartTimeMsEncoded; }
            set { RaceStartTimeMsEncoded = value; }
        }

        /// <summary>
        /// Reads 0, 1 or 2, because the count is capped at 2 when it is encoded.
        /// </summary>
        public int PenaltiesCount {
            get { return DecodePenaltiesCount(LastPenaltyAndCountEncoded); }
        }

        /// <summary>
        /// Builds a new PenaltyInfo on each read from the packed reason and the stored recovery
        /// timer.
        /// </summary>
        public PenaltyInfo LastPenalty {
            get { return DecodePenaltyInfo(LastPenaltyAndCountEncoded, LastPenaltyTimeToRecoverEncoded); }
        }

        /// <summary>
        /// Replaces the per-actor arrays with new ones of the new length, so all slot data is lost;
        /// call it before filling slots. AdvancePosition gets two Int16 values per actor (x and z),
        /// and AllPriorityRules gets Size × Size entries.
        /// </summary>
        public void Resize(int size) {

            ActionTapCheckEncoded = BitFieldHelper.Create(size);
            ActionXAxisSideEncoded = new sbyte[size];
            ActionAngleTargetEncoded = new Int16[size];
            ActionIsAngleTargetHeadingEncoded = BitFieldHelper.Create(size);
            ActionTrimEncoded = BitFieldHelper.Create(size);
            ActionSailSwitchToGennakerEncoded = BitFieldHelper.Create(size);
            ActionPanicModeEncoded = BitFieldHelper.Create(size);

            SailsAreInGennakerEncoded = BitFieldHelper.Create(size);

            TrimRatioEncoded = new UInt16[size];

            RotationHeadingDegreesEncoded = new Int16[size];
            RotationSpeedEncoded = new Int16[size];

            AdvancePositionEncoded = new Int16[size * 2];
            AdvanceSpeedKnotsEncoded = new Int16[size];

            DriftSpeedKnotsEncoded = new Int16[size];
            DriftRatioEncoded = new UInt16[size];

            ActorIDsEncoded = new byte[size];
            UserRuleStatesEncoded = new byte[size];

            PriorityRulesEncoded = new byte[size];
            AllPriorityRulesEncoded = new sbyte[size * size];

            AllUsersLastPenaltyAndCountEncoded = new byte[size];

            ActorCount = size;
        }
        
        public int GetActorIDByIndex(int index)
        {
            return ActorIDsEncoded[index];
        }

        /// <summary>
        /// Ids are stored as bytes, so only 0–255 survive the cast.
        /// </summary>
        public void SetActorIDByIndex(int index, int value)
        {
            ActorIDsEncoded[index] = (byte) value;
        }

        public bool GetActionTapCheckByIndex(int index)
        {
			return BitFieldHelper.GetBit (index, ActionTapCheckEncoded);
        }

        public void SetActionTapCheckByIndex(int index, bool value)
        {
            BitFieldHelper.SetBit(index, ActionTapCheckEncoded, value);
        }

        /// <summary>
        /// -1 decodes to Left and 1 to Right; any other stored value, 0 included, decodes to None.
        /// </summary>
        public XAxis GetActionXAxisByIndex(int index) {

            if (ActionXAxisSideEncoded[index] == -1) {
                return XAxis.Left;
            }

            if (ActionXAxisSideEncoded[index] == 1) {
                return XAxis.Right;
            }

            return XAxis.None;
        }

        public void SetActionXAxisByIndex(int index, XAxis value) {

            if (value == XAxis.Left) {
                ActionXAxisSideEncoded[index] = -1;
            } else if (value == XAxis.Right) {
                ActionXAxisSideEncoded[index] = 1;
            } else {
                ActionXAxisSideEncoded[index] = 0;
            }
        }

        /// <summary>
        /// Divides by 180 to get degrees and treats any magnitude above 180 as no target. For
        /// example, the marker 32580 / 180 = 181, which is above 180, so the getter returns NaN.
        /// </summary>
        public float GetActionAngleTarget(int index) {

            float value = ActionAngleTargetEncoded[index] / ANGLE_ENCODE_MULTIPLIER;

            if (Math.Abs(value) > ANGLE_ENCODE_MULTIPLIER) {
                return Single.NaN;
            }

            return value;
        }

        public void SetActionAngleTarget(int index, float value) {
            // NaN is stored as the marker 32580, and other values are rounded to 1/180 degree, so
            // 45.5 becomes 8190. A real target of 181 degrees also encodes as 32580 and reads back
            // as NaN, so targets must stay within ±180.
            ActionAngleTargetEncoded[index] = 
                Single.IsNaN(value) ? (short)32580 : (Int16)Math.Round(value * ANGLE_ENCODE_MULTIPLIER);
        }

        public bool GetIsActionAngleTargetHeadingByIndex(int index)
        {
            return BitFieldHelper.GetBit(index, ActionIsAngleTargetHeadingEncoded);
        }

        public void SetIsActionAngleTargetHeadingByIndex(int index, bool value)
        {
            BitFieldHelper.SetBit(index, ActionIsAngleTargetHeadingEncoded, value);
        }


        public bool GetActionTrimByIndex(int index)
        {
            return BitFieldHelper.GetBit(index, ActionTrimEncoded);
        }

        public void SetActionTrimByIndex(int index, bool value)
        {
            BitFieldHelper.SetBit(index, ActionTrimEncoded, value);
        }

        public bool GetActionSailSwitchToGennakerByIndex(int index)
        {
            return BitFieldHelper.GetBit(index, ActionSailSwitchToGennakerEncoded);
        }

        public void SetActionSailSwitchToGennakerByIndex(int index, bool value)
        {
            BitFieldHelper.SetBit(index, ActionSailSwitchToGennakerEncoded, value);
        }

        public bool GetActionPanicModeByIndex(int index)
        {
            return BitFieldHelper.GetBit(index, ActionPanicModeEncoded);
        }

        public void SetActionPanicModeByIndex(int index, bool value)
        {
            BitFieldHelper.SetBit(index, ActionPanicModeEncoded, value);
        }

        public bool GetSailsIsInGennakerByIndex(int index)
        {
            return BitFieldHelper.GetBit(index, SailsAreInGennakerEncoded);
        }

        public void SetSailsIsInGennakerByIndex(int index, bool value)
        {
            BitFieldHelper.SetBit(index, SailsAreInGennakerEncoded, value);
        }

        /// <summary>
        /// Ratios from 0 to 1 use the whole UInt16 range: 0.5 becomes round(32767.5) = 32768, which
        /// reads back as about 0.500008.
        /// </summary>
        public float GetTrimRatioByIndex(int index) {
            return TrimRatioEncoded[index] / ((float)UInt16.MaxValue);
        }

        public void SetTrimRatioByIndex(int index, float value) {
            TrimRatioEncoded[index] = (UInt16)Math.Round(value * UInt16.MaxValue);
        }

        public float GetRotationHeadingDegreesByIndex(int index) {
            return RotationHeadingDegreesEncoded[index] / ANGLE_ENCODE_MULTIPLIER;
        }

        /// <summary>
        /// Stores the heading in 1/180-degree steps, so 90 becomes 16200.
        /// </summary>
        public void SetRotationHeadingDegreesByIndex(int index, float value) {
            RotationHeadingDegreesEncoded[index] = (Int16)Math.Round(value * ANGLE_ENCODE_MULTIPLIER);
        }

        public float GetRotationSpeedByIndex(int index) {
            return RotationSpeedEncoded[index] / ROTATION_SPEED_ENCODE_MULTIPLIER;
        }

        /// <summary>
        /// Stores rotation speed in 0.01 steps, so 1.234 becomes 123 and reads back as 1.23.
        /// </summary>
        public void SetRotationSpeedByIndex(int index, float value) {
            RotationSpeedEncoded[index] = (Int16)Math.Round(value * ROTATION_SPEED_ENCODE_MULTIPLIER);
        }

        /// <summary>
        /// Reads the x and z pair stored at 2·index and 2·index + 1; y is not sent, so it comes
        /// back as 0.
        /// </summary>
        public void GetAvancePositiondByIndex(int index, out Vector3D position) {

            index *= 2;

            position.x = AdvancePositionEncoded[index] / POSITION_ENCODE_MULTIPLIER;
            position.y = 0;
            position.z = AdvancePositionEncoded[index + 1] / POSITION_ENCODE_MULTIPLIER;
        }

        /// <summary>
        /// Stores only x and z and drops value.y.
        /// </summary>
        public void SetAvancePositiondByIndex(int index, Vector3D value) {

            index *= 2;

            AdvancePositionEncoded[index] = (Int16)Math.Round(value.x * POSITION_ENCODE_MULTIPLIER);
            AdvancePositionEncoded[index + 1] = (Int16)Math.Round(value.z * POSITION_ENCODE_MULTIPLIER);
        }

        public float GetAdvanceSpeedKnotsByIndex(int index) {
            return AdvanceSpeedKnotsEncoded[index] / SPEED_ENCODE_MULTIPLIER;
        }

        public void SetAdvanceSpeedKnotsByIndex(int index, float value) {
            // Stores speed in 0.002-knot steps, so 12.3 becomes 6150.
            AdvanceSpeedKnotsEncoded[index] = (Int16)Math.Round(value * SPEED_ENCODE_MULTIPLIER);
        }

        public float GetDriftSpeedKnotsByIndex(int index) {
            return DriftSpeedKnotsEncoded[index] / SPEED_ENCODE_MULTIPLIER;
        }

        public void SetDriftSpeedKnotsByIndex(int index, float value) {
            DriftSpeedKnotsEncoded[index] = (Int16)Math.Round(value * SPEED_ENCODE_MULTIPLIER);
        }

        public float GetDriftRatioByIndex(int index) {
            return DriftRatioEncoded[index] / ((float)UInt16.MaxValue);
        }

        public void SetDriftRatioByIndex(int index, float value) {
            // Uses the same 0–1 to UInt16 scaling as the trim ratio.
            DriftRatioEncoded[index] = (UInt16)Math.Round(value * UInt16.MaxValue);
        }

        /// <summary>
        /// Copies one BoatState into slot index through the single-field setters. It sets no Has
        /// flags and leaves the rule, penalty and priority fields as they were.
        /// </summary>
        public void SetByBoatStateAndIndex(int index, int actorNumber, BoatState state) {

            SetActorIDByIndex(index, actorNumber);

            SetActionTapCheckByIndex(index, state.Action.TapCheck);
            SetActionXAxisByIndex(index, state.Action.XAxis);
            SetActionAngleTarget(index, state.Action.AngleTarget);
            SetIsActionAngleTargetHeadingByIndex(index, state.Action.IsAngleTargetHeading);
            SetActionTrimByIndex(index, state.Action.Trim);
            SetActionSailSwitchToGennakerByIndex(index, state.Action.SailSwitchToGennaker);
            SetActionPanicModeByIndex(index, state.Action.PanicMode);

            SetSailsIsInGennakerByIndex(index, state.Sails.IsInGennaker);

            SetTrimRatioByIndex(index, state.Trim.Ratio);

            SetRotationHeadingDegreesByIndex(index, state.Rotation.HeadingDegrees);
            SetRotationSpeedByIndex(index, state.Rotation.Speed);

            SetAvancePositiondByIndex(index, state.Advance.Position);
            SetAdvanceSpeedKnotsByIndex(index, state.Advance.SpeedKnots);
            SetDriftSpeedKnotsByIndex(index, state.Drift.SpeedKnots);
            SetDriftRatioByIndex(index, state.Drift.Ratio);
        }

        /// <summary>
        /// timeToTransition defaults to -1, the same value the field starts with.
        /// </summary>
        public void SetByRaceStateInfo(RaceStateIDs id, int timeToTransition = -1) {
            RaceStateIDEncoded = (byte)id;
            RaceStateTimeToTransitionMsEncoded = timeToTransition;
        }

        /// <summary>
        /// Shifting off five bits leaves the top three, so state ids range from 0 to 7.
        /// </summary>
        public UserStateIDs GetUserStateByIndex(int index) {
            return (UserStateIDs) (byte) (UserRuleStatesEncoded[index] >> 5);
        }

        public byte GetUserStateDataByIndex(int index) {
            // Skips the penalty bit and keeps the next four bits, giving 0 to 15.
            return (byte) ((UserRuleStatesEncoded[index] >> 1) & 0xF);
        }

        public bool GetUserStateHasPenaltyByIndex(int index) {
            return (UserRuleStatesEncoded[index] & 0x1) != 0;
        }

        /// <summary>
        /// Packs the state id, the 4-bit data and the penalty flag into one byte. For example, id
        /// 2, data 5 and penalty true give 64 | 10 | 1 = 75, which the getters read back as 2, 5
        /// and true. Ids above 7 lose their high bits in the byte cast, and data above 15 is masked
        /// off.
        /// </summary>
        public void SetByUserStateAndIndex(int index, UserStateIDs stateID, byte stateData, bool hasPenalty) {

            byte encoded = (byte) (((byte) stateID) << USER_STATE_ID_OFFSET);
            encoded |= (byte) ((stateData & USER_STATE_DATA_MASK) << USER_STATE_DATA_OFFSET);
            encoded |= (byte) ((hasPenalty ? 1 : 0) & USER_HAS_PENALTY_MASK);

            UserRuleStatesEncoded[index] = encoded;
        }

        /// <summary>
        /// Keeps only the list's count, capped at 2, and its last entry. Three penalties whose last
        /// has reason 7 and 1500 ms to recover store byte 207 and timer 1500; an empty list stores
        /// 0 and 0. Reasons must stay below 100 for the % 100 decode, and below 56 when the count
        /// is 2, so the byte sum stays under 256.
        /// </summary>
        public void SetByPenaltyCollectionForLocalUser(LinkedList<PenaltyInfo> penalties) {

            LastPenaltyAndCountEncoded = EncodePenaltyCount(penalties.Count);
            
            if (LastPenaltyAndCountEncoded > 0) {

                var penalty = penalties.Last.Value;
            
                LastPenaltyAndCountEncoded += EncodePenaltyReason(penalty.Reason);
                LastPenaltyTimeToRecoverEncoded = penalty.TimeToRecoverMs;
            }
            else {
                LastPenaltyAndCountEncoded = 0;
                LastPenaltyTimeToRecoverEncoded = 0;
            }
        }

        public PriorityRuleIDs GetPriorityRuleByIndex(int index)
        {
            // The low 7 bits hold the rule id, and masking drops the high bit, which is the
            // has-priority flag.
            return (PriorityRuleIDs) (PriorityRulesEncoded[index] & 0x7f);
        }

        public bool GetHasPriorityByIndex(int index)
        {
            // The flag's bit position is 7 + 8·index, so index 2 uses bit 23.
            return BitFieldHelper.GetBit((7 + (index * 8)), PriorityRulesEncoded);
        }

        public void SetPriorityRuleByIndex(int index, PriorityRuleIDs priorityRule, bool priorityOverCurrentPlayer)
        {
            // The whole byte is written before the flag bit because the assignment would otherwise
            // clear the flag. Rule ids must fit in 7 bits, since the getter masks them with 0x7f.
            PriorityRulesEncoded[index] = (byte) priorityRule;
            BitFieldHelper.SetBit((7 + (index * 8)), PriorityRulesEncoded, priorityOverCurrentPlayer);
        }

        /// <summary>
        /// Flattens a pair into the matrix; with Size 3, (1, 2) maps to 1 + 3·2 = 7.
        /// </summary>
        private int GetAllPriorityRulesGlobalIndex(int index1, int index2) {
            return index1 + Size*index2;
        }

        /// <summary>
        /// Zero means None with no priority. A positive value n means rule n − 1 with priority, and
        /// a negative value −n means rule n − 1 without; for example, −4 gives rule 3 and false.
        /// </summary>
        public PriorityRuleIDs DecodePriorityRule(sbyte encodedSbyte, out bool hasPriority)
        {
            var priority = PriorityRuleIDs.None;
            hasPriority = false;

            if (encodedSbyte < 0)
            {
                priority = (PriorityRuleIDs)(-encodedSbyte - 1);
                hasPriority = false;
            }
            else if (encodedSbyte > 0)
            {
                priority = (PriorityRuleIDs) (encodedSbyte - 1);
                hasPriority = true;
            }
            return priority;
        }

        public PriorityRuleIDs GetPriorityRuleByIndexes(int index1, int index2, out bool hasPriority)
        {

            int index = GetAllPriorityRulesGlobalIndex(index1, index2);
            var priority = PriorityRuleIDs.None;
            hasPriority = false;

            // Checks only the upper bound: a flat index at or past the end returns None with false
            // instead of throwing.
            if (index < AllPriorityRulesEncoded.Length)
            {
                return DecodePriorityRule(AllPriorityRulesEncoded[index], out hasPriority);
            }

            return priority;
        }

        public void SetAllPriorityRuleByIndexes(int index1, int index2, PriorityRuleIDs priorityRule, bool priorityOverCurrentPlayer)
        {
            int index = GetAllPriorityRulesGlobalIndex(index1, index2);
            // Writes past the end of the matrix are skipped without error.
            if (index < AllPriorityRulesEncoded.Length)
            {
                // Stores ±(rule + 1) so that rule 0 stays distinct from an empty 0. Rule 3 with
                // priority becomes +4, and without priority −4. rule + 1 must fit in an sbyte, so
                // it can be at most 127.
                AllPriorityRulesEncoded[index] = (sbyte) ((priorityOverCurrentPlayer == true ? 1 : -1)* (((int) priorityRule) + 1));
            }
        }

        public PenaltyInfo GetLastPenaltyByIndex(int index) {
            // The per-actor byte has no timer, so TimeToRecoverMs comes back as 0.
            return DecodePenaltyInfo(AllUsersLastPenaltyAndCountEncoded[index], 0);
        }

        public int GetPenaltyCountByIndex(int index)
        {
            return DecodePenaltiesCount( AllUsersLastPenaltyAndCountEncoded[index]);
        }

        /// <summary>
        /// Uses the same count × 100 + reason encoding as the local-user version, stored per actor
        /// and with no timer.
        /// </summary>
        public void SetByPenaltyCollectionAndIndex(int index, LinkedList<PenaltyInfo> penalties) {

            byte penaltyAndCountEncoded = EncodePenaltyCount(penalties.Count);
            AllUsersLastPenaltyAndCountEncoded[index] = penaltyAndCountEncoded;
        
            if (penaltyAndCountEncoded > 0) {

                var penalty = penalties.Last.Value;

                AllUsersLastPenaltyAndCountEncoded[index] += EncodePenaltyReason(penalty.Reason);
            }
            else {
                AllUsersLastPenaltyAndCountEncoded[index] = 0;
            }
        }

        /// <summary>
        /// Writes a MessagePack map whose size is the number of set flags plus one for ActorID,
        /// which is written first. Each entry is a PropertyKeys byte followed by an array or a
        /// single value, in this code's order rather than the enum's. The map size must match the
        /// pairs written, so any property added here needs the same flag check in
        /// CountEnabledProperties.
        /// </summary>
        public void PackToMessage(Packer packer, PackingOptions options) {

		    int total_customerized_properties = CountEnabledProperties();

		    packer.PackMapHeader(total_customerized_properties + 1);

            this.PackArrayToKeyValue(packer, PropertyKeys.ActorID, ActorIDsEncoded);

		    if(HasActionTapCheck) {
			    this.PackArrayToKeyValue (packer, PropertyKeys.ActionTapCheck, ActionTapCheckEncoded);
		    }

		    if(HasActionXAxisSide) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.ActionXAxisSide, ActionXAxisSideEncoded);
		    }

		    if(HasActionAngleTarget) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.ActionTwaTarget, ActionAngleTargetEncoded);
		    }

            if (HasActionIsAngleTargetHeading)
            {
                this.PackArrayToKeyValue(packer, PropertyKeys.ActionIsAngleTargetHeading, ActionIsAngleTargetHeadingEncoded);
            }

            if (HasActionSailSwitchToGennaker)
		    {
			    this.PackArrayToKeyValue (packer, PropertyKeys.ActionSailSwitchToGennaker, ActionSailSwitchToGennakerEncoded);
		    }

            if (HasActionTrim)
            {
                this.PackArrayToKeyValue(packer, PropertyKeys.ActionTrim, ActionTrimEncoded);
            }
                
            if (HasActionPanicMode)
            {
                this.PackArrayToKeyValue (packer, PropertyKeys.ActionPanicMode, ActionPanicModeEncoded);
            }

            if (HasSailsIsInGennaker)
            {
                this.PackArrayToKeyValue (packer, PropertyKeys.SailsIsInGennaker, SailsAreInGennakerEncoded);
            }

            if (HasTrimRatio)
            {
                this.PackArrayToKeyValue(packer, PropertyKeys.TrimRatio, TrimRatioEncoded);
            }

		    if(HasRotationHeadingDegrees) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.RotationHeadingDegrees, RotationHeadingDegreesEncoded);
		    }

		    if(HasRotationSpeed) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.RotationSpeed, RotationSpeedEncoded);
		    }

		    if(HasAdvancePosition) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.AdvancePosition, AdvancePositionEncoded);
		    }

		    if(HasAdvanceSpeedKnots) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.AdvanceSpeedKnots, AdvanceSpeedKnotsEncoded);
		    }

		    if(HasDriftSpeedKnots) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.DriftSpeedKnots, DriftSpeedKnotsEncoded);
		    }

		    if(HasDriftRatio) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.DriftRatio, DriftRatioEncoded);
		    }

		    if(HasRuleUserState) {
			    this.PackArrayToKeyValue(packer, PropertyKeys.RuleUserState, UserRuleStatesEncoded);
		    }

            // The entries below, apart from the rule arrays, are single values rather than
            // per-actor arrays.
            if (HasRoomTimeMs)
            {
                this.PackSingleToKeyValue(packer, PropertyKeys.RoomTimeMs, RoomTimeMsEncoded);
            }

            if (HasRuleLocalUserLastPenaltyAndCount) {
			    this.PackSingleToKeyValue(packer, PropertyKeys.RuleLocalUserLastPenaltyAndCount, LastPenaltyAndCountEncoded);
		    }

		    if(HasRuleLocalUserLastPenaltyTimeToRecover) {
			    this.PackSingleToKeyValue(packer, PropertyKeys.RuleLocalUserPenaltyTimer, LastPenaltyTimeToRecoverEncoded);
		    }

		    if(HasRuleRaceStateID) {
			    this.PackSingleToKeyValue(packer, PropertyKeys.RuleRaceStateID, RaceStateIDEncoded);
		    }

		    if(HasRuleRaceStateTimeToTransition) {
                this.PackSingleToKeyValue(packer, PropertyKeys.RuleRaceStateTimeToTransition, RaceStateTimeToTransitionMsEncoded);
		    }

		    if(HasRulePriorityRule) {
                this.PackArrayToKeyValue(packer, PropertyKeys.RulePriorityRule, PriorityRulesEncoded);
		    }

		    if(HasRuleAllUsersLastPenaltyAndCount) {
                this.PackArrayToKeyValue(packer, PropertyKeys.RuleAllUsersLastPenaltyAndCount, AllUsersLastPenaltyAndCountEncoded);
            }

            if (HasRuleRaceStartTimeMs)
            {
                this.PackSingleToKeyValue(packer, PropertyKeys.RuleRaceStartTimeMs, RaceStartTimeMsEncoded);
            }

            if (HasAllPriorityRules)
            {
                this.PackArrayToKeyValue(packer, PropertyKeys.AllPriorityRules, AllPriorityRulesEncoded);
            }
        }

        /// <summary>
        /// Counts the set Has flags; each check must match one conditional block in PackToMessage.
        /// </summary>
        private int CountEnabledProperties() {

            int counter = 0;

            if(HasActionTapCheck) {
                counter += 1;
            }

            if(HasActionXAxisSide) {
                counter += 1;
            }

            if(HasActionAngleTarget) {
                counter += 1;
            }

            if (HasActionIsAngleTargetHeading)
            {
                counter += 1;
            }

            if(HasActionSailSwitchToGennaker) {
                counter += 1;
            }

            if (HasActionTrim) {
                counter += 1;
            }

            if (HasActionPanicMode) {
                counter += 1;
            }

            if (HasSailsIsInGennaker) {
                counter += 1;
            }

            if(HasTrimRatio) {
                counter += 1;
            }

            if(HasRotationHeadingDegrees) {
                counter += 1;
            }

            if(HasRotationSpeed) {
                counter += 1;
            }

            if(HasAdvancePosition) {
                counter += 1;
            }

            if(HasAdvanceSpeedKnots) {
                counter += 1;
            }

            if(HasDriftSpeedKnots) {
                counter += 1;
            }

            if(HasDriftRatio) {
                counter += 1;
            }

            if(HasRuleUserState) {
                counter += 1;
            }

            if (HasRoomTimeMs)
            {
                counter += 1;
            }

            if(HasRuleRaceStateID) {
                counter += 1;
            }

            if(HasRuleRaceStateTimeToTransition) {
                counter += 1;
            }

            if(HasRuleLocalUserLastPenaltyAndCount) {
                counter += 1;
            }

            if(HasRuleLocalUserLastPenaltyTimeToRecover) {
                counter += 1;
            }

            if(HasRulePriorityRule) {
                counter += 1;
            }

            if(HasRuleAllUsersLastPenaltyAndCount) {
                counter += 1;
            }
            if (HasRuleRaceStartTimeMs)
            {
                counter += 1;
            }
            if (HasAllPriorityRules)
            {
                counter += 1;
            }
            return counter;
        }

        /// <summary>
        /// Writes the key's byte value, then the whole array as one MessagePack array.
        /// </summary>
        private void PackArrayToKeyValue<T>(Packer packer, PropertyKeys key, T[] arrayProperty) {

            packer.Pack((byte)key);
            packer.PackArray(arrayProperty);
        }

        /// <summary>
        /// Writes the key's byte value, then the single value.
        /// </summary>
        private void PackSingleToKeyValue<T>(Packer packer, PropertyKeys key, T singleProperty)
        {
            packer.Pack((byte)key);
            packer.Pack(singleProperty);
        }

        /// <summary>
        /// Takes the reason as the byte modulo 100, which removes the count part because it is a
        /// multiple of 100; 207 gives reason 7.
        /// </summary>
        private PenaltyInfo DecodePenaltyInfo(byte penaltyAndCountEncoded, int timeToRecoverEncoded) {

            var penaltyInfo = new PenaltyInfo {
                Reason = (PenaltyReasons) ((byte) (penaltyAndCountEncoded % 100)), 
                TimeToRecoverMs = timeToRecoverEncoded
            };
            return penaltyInfo;
        }
        
        /// <summary>
        /// Integer division drops the reason, so 207 / 100 = 2.
        /// </summary>
        private int DecodePenaltiesCount(byte penaltyAndCountEncoded)
        {
            return penaltyAndCountEncoded / 100;
        }

        private byte EncodePenaltyCount(int count) {
            // 300 would not fit in the byte, so the count stops at 2.
            return (byte) (Math.Min(count, 2) * 100);
        }

        /// <summary>
        /// Adds the reason to the count byte as its raw enum value.
        /// </summary>
        private byte EncodePenaltyReason(PenaltyReasons reason) {
            return (byte) reason;
        }
    }
}
