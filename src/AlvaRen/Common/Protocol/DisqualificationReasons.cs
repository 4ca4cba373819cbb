/*
 * Byte-sized disqualification reason codes, numbered 0 to 3.
 */
namespace AlvaRen.Common.Protocol
{
    public enum DisqualificationReasons : byte {

        StartTimeout = 0,

        MaximumPenaltiesExceeded = 1,

        PenaltyRecoveryTimeout = 2,

        ExcludedFromChallenge = 3
    }
}
