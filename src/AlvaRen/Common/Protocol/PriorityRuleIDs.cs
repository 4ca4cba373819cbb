/*
 * Priority rule ids 0 to 9 with None at 10; each matching PenaltyReasons value is two higher.
 */
namespace AlvaRen.Common.Protocol
{

    public enum PriorityRuleIDs : int {
        Rule10  = 0,
        Rule11  = 1,
        Rule12  = 2,
        Rule13  = 3,
        Rule15  = 4,
        Rule161 = 5,
        Rule17  = 6,
        Rule18  = 7,
        Rule222 = 8,
        Rule223 = 9,
        None    = 10
    }
}
