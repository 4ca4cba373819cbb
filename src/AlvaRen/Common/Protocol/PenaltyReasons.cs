using System;

namespace AlvaRen.Common.Protocol
{
    /// <summary>
    /// Enumeration of rule violations.
    /// 
    /// This does not include penalties related to false start in the RRS.
    /// Actually RRS rule 30.1 - Flags "X-Ray" requires boats behind the line 
    /// to return to the correct side of the starting ine before the start.
    /// </summary>
    public enum PenaltyReasons : byte {
        /// <summary>
        /// Values are part of the protocol, and each rule reason is offset by 2 from its
        /// PriorityRuleIDs value, e.g. Rule10Violation 2 and Rule10 0.
        /// </summary>
        None = 0,

        /// <summary>
        /// Number of mark collisions is greater than an exception limit.
        /// </summary>
        MarkCollision = 1,

        /// <summary>
        /// Rule 10 - On same tack and overlapped.
        /// </summary>
        Rule10Violation = 2,

        /// <summary>
        /// Rule 11 - On different tacks.
        /// </summary>
        Rule11Violation = 3,
     
        /// <summary>
        /// Rule 12 - On same tack and not overlapped.
        /// </summary>
        Rule12Violation = 4,

        /// <summary>
        /// Rule 13 - While tacking & overlapped inside zone.
        /// </summary>
        Rule13Violation = 5,

        /// <summary>
        /// Rule 15 - Acquiring right-of-way.
        /// </summary>
        Rule15Violation = 6,

        /// <summary>
        /// Rule 16.1 - Change of course.
        /// </summary>
        Rule161Violation = 7,

        /// <summary>
        /// Rule 17 - On same tack; proper course.
        /// </summary>
        Rule17Violation = 8,

        /// <summary>
        /// Rule 18 - Mark Room.
        /// </summary>
        Rule18Violation = 9,

        /// <summary>
        /// Rule 22.2 - Required to keep clear.
        /// </summary>
        Rule222Violation = 10,

        /// <summary>
        /// Rule 22.3 - Required not to hinder (hail and avoid contact).
        /// </summary>
        Rule223Violation = 11
    }
}
