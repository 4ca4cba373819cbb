/*
 * Pairs a penalty's reason with the milliseconds left until recovery.
 */
namespace AlvaRen.Common.Protocol {
	public class PenaltyInfo {
		public int TimeToRecoverMs;
		public PenaltyReasons Reason;
	}
}
