/*
 * Maps a penalty reason to its rule number as display text. Rule161Violation gives "16", the two
 * rule 22 reasons give "22.2" and "22.3", and MarkCollision gives "31". Any reason not listed
 * falls to the default and returns an empty string.
 */
using AlvaRen.Common.Protocol;

public static class Penalties {
	public static string GetPenaltyNumber(PenaltyReasons reason) {
		string number = string.Empty;

		switch (reason) {
		case PenaltyReasons.Rule10Violation:
			number = "10";
			break;
		case PenaltyReasons.Rule11Violation:
			number = "11";
			break;
		case PenaltyReasons.Rule12Violation:
			number = "12";
			break;
		case PenaltyReasons.Rule13Violation:
			number = "13";
			break;
		case PenaltyReasons.Rule15Violation:
			number = "15";
			break;
		case PenaltyReasons.Rule161Violation:
			number = "16";
			break;
		case PenaltyReasons.Rule17Violation:
			number = "17";
			break;
		case PenaltyReasons.Rule18Violation:
			number = "18";
			break;
		case PenaltyReasons.Rule222Violation:
			number = "22.2";
			break;
		case PenaltyReasons.Rule223Violation:
			number = "22.3";
			break;
		case PenaltyReasons.MarkCollision:
			number = "31";
			break;
		default:
			break;
		}

		return number;
	}
}
