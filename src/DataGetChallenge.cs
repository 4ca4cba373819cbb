/*
 * Describes one challenge as returned by the service, with nested elements for wind, matchmaking,
 * pricing, ranking and description. Each date string is read through two derived properties. They
 * accept either a numeric Unix timestamp or text in "yyyy-MM-dd HH:mm:ss" form, which is parsed
 * with the fr-FR culture through TimeUtils. ToString prints the converted start and end timestamps
 * rather than the raw strings.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class DataGetChallenge : ServiceResponseBase
{
	[XmlElement("id_challenge")]
	public int ChallengeId;

	[XmlElement("name")]
	public string Name;

	[XmlElement("type")]
	public string Type;

	[XmlElement("isprivate")]
	public bool IsPrivate;

	[XmlElement("islocked")]
	public bool IsLocked;

	[XmlElement("date_start")]
	public string StartDateSr;

	[XmlElement("date_end")]
	public string EndDateStr;

	[XmlElement("id_vehicle")]
	public int VehicleId;

	[XmlElement("id_course")]
	public int RaceId;

	[XmlElement("wind")]
	public DataGetChallengeWind Wind;

	[XmlElement("matchmaking")]
	public DataGetChallengeMatchmaking Matchmaking;

	[XmlElement("pricing")]
	public DataGetChallengePricing Pricing;

	[XmlElement("ranking")]
	public DataGetChallengeRanking Ranking;

	[XmlElement("description")]
	public DataGetChallengeDescription Description;

	/// <summary>
	/// Tries a plain integer first, so "123456" is returned as is. Otherwise the text is parsed as
	/// a date and converted to Unix time. A null or unparsable value yields 0 instead of throwing.
	/// </summary>
	[XmlIgnore]
	public long StartDateTS { get {
		if(StartDateSr == null) {
			return 0;
		}
		long tsUnix;
		if(long.TryParse(StartDateSr, out tsUnix)) {
			return tsUnix;
		}
		DateTime? ts = TimeUtils.StringToDateTime(StartDateSr, "yyyy-MM-dd HH:mm:ss", "fr-FR");
		if(! ts.HasValue) {
			return 0;
		}
		return TimeUtils.DateTimeToTimeUnix(ts.Value);
	} }

	/// <summary>
	/// Uses the same two-step parse as StartDateTS but returns a nullable DateTime. A missing
	/// string gives null, and a numeric string goes through UnixTimeToDateTime.
	/// </summary>
	[XmlIgnore]
	public DateTime? StartDateTime { get {
		if(StartDateSr == null) {
			return null;
		}
		long tsUnix;
		if(long.TryParse(StartDateSr, out tsUnix)) {
			return TimeUtils.UnixTimeToDateTime(tsUnix);
		}
		return TimeUtils.StringToDateTime(StartDateSr, "yyyy-MM-dd HH:mm:ss", "fr-FR");
	} }

	/// <summary>
	/// Same rules as StartDateTS applied to EndDateStr: a number is returned unchanged, a date
	/// string is converted, and anything else gives 0.
	/// </summary>
	[XmlIgnore]
	public long EndDateTS { get {
		if(EndDateStr == null) {
			return 0;
		}
		long tsUnix;
		if(long.TryParse(EndDateStr, out tsUnix)) {
			return tsUnix;
		}
		DateTime? ts = TimeUtils.StringToDateTime(EndDateStr, "yyyy-MM-dd HH:mm:ss", "fr-FR");
		if(! ts.HasValue) {
			return 0;
		}
		return TimeUtils.DateTimeToTimeUnix(ts.Value);
	} }

	/// <summary>
	/// Mirrors StartDateTime for the end date, returning null when EndDateStr is absent.
	/// </summary>
	[XmlIgnore]
	public DateTime? EndDateTime { get {
		if(EndDateStr == null) {
			return null;
		}
		long tsUnix;
		if(long.TryParse(EndDateStr, out tsUnix)) {
			return TimeUtils.UnixTimeToDateTime(tsUnix);
		}
		return TimeUtils.StringToDateTime(EndDateStr, "yyyy-MM-dd HH:mm:ss", "fr-FR");
	} }


    public DataGetChallenge() {
    }

    /// <summary>
    /// Nested objects print through their own ToString overrides, and a null child prints as empty.
    /// Matchmaking and IsLocked are not part of this dump.
    /// </summary>
    public override string ToString() {
        string output = string.Empty;
        output += "ChallengeId: " + ChallengeId + "\n";
        output += "Name: " + Name + "\n";
        output += "Type: " + Type + "\n";
        output += "IsPrivate: " + IsPrivate + "\n";
        output += "StartDateTS: " + StartDateTS + "\n";
        output += "EndDate: " + EndDateTS + "\n";
        output += "VehicleId: " + VehicleId + "\n";
        output += "RaceId: " + RaceId + "\n";
        output += "Wind: " + Wind + "\n";
        output += "Pricing: " + Pricing + "\n";
        output += "Ranking: " + Ranking + "\n";
        output += "Description: " + Description + "\n";
        return output;
    }
}
