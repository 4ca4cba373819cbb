/*
 * Maps a user's challenge ranking from XML: global rank and points plus a list of per-race
 * details. Every number arrives as text and is parsed on every read. Absent or invalid text falls
 * back to 0, unlike the -1 used by the other rank wrappers.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class DataGetChallengeUserRankingDetailsRace
{
	// Attributes
	[XmlAttribute("rank")]
	public string	RankStr;

	[XmlIgnore]
	public int Rank {
		get
		{
			if (RankStr == null)	return 0;

			int		value;
			if (! int.TryParse(RankStr, out value))	return 0;

			return value;
		}
	}

	[XmlAttribute("state")]
	public string	State;

	[XmlAttribute("points")]
	public string PointsStr;

	[XmlIgnore]
	public float Points {
		get
		{
			if (PointsStr == null)	return 0.0f;

			float		value;
			// float.TryParse uses the current culture here, so whether "1.5" parses depends on the
			// device's decimal separator.
			if (! float.TryParse(PointsStr, out value))	return 0.0f;

			return value;
		}
	}

	[XmlAttribute("credits")]
	public string CreditsStr;

	[XmlIgnore]
	public int Credits {
		get
		{
			if (CreditsStr == null)	return 0;

			int		value;
			if (! int.TryParse(CreditsStr, out value))	return 0;

			return value;
		}
	}

	[XmlAttribute("distance")]
	public string DistanceStr;

	[XmlIgnore]
	public float Distance {
		get
		{
			if (DistanceStr == null)	return 0.0f;

			float		value;
			if (! float.TryParse(DistanceStr, out value))	return 0.0f;

			return value;
		}
	}

	[XmlAttribute("nb_penalties")]
	public string NumPenaltiesStr;

	/// <summary>
	/// Parses the text as an int and returns it widened to float, so "3" gives 3.0 and "2.5" gives
	/// 0.
	/// </summary>
	[XmlIgnore]
	public float NumPenalties {
		get
		{
			if (NumPenaltiesStr == null)	return 0.0f;

			int		value;
			if (! int.TryParse(NumPenaltiesStr, out value))	return 0.0f;

			return value;
		}
	}

	// Methods
	public DataGetChallengeUserRankingDetailsRace() : base() {}
}

[XmlRoot("result")]
public class ServiceResponseGetChallengeUserRanking : ServiceResponseBase
{
	// Attributes
	[XmlElement("global_ranking")]
	public string	GlobalRankingStr;

	[XmlIgnore]
	public int GlobalRanking {
		get
		{
			if (GlobalRankingStr == null)	return 0;

			int		value;
			if (! int.TryParse(GlobalRankingStr, out value))	return 0;

			return value;
		}
	}

	[XmlElement("global_points")]
	public string	GlobalPointsStr;

	[XmlIgnore]
	public float GlobalPoints {
		get
		{
			if (GlobalPointsStr == null)	return 0.0f;

			float		value;
			if (! float.TryParse(GlobalPointsStr, out value))	return 0.0f;

			return value;
		}
	}

	/// <summary>
	/// XmlArray with XmlArrayItem reads race elements nested under one races_details element. The
	/// list starts empty, so it stays non-null when that element is absent.
	/// </summary>
	[XmlArray("races_details")]
	[XmlArrayItem("race")]
	public List<DataGetChallengeUserRankingDetailsRace>		RacesDetails = new List<DataGetChallengeUserRankingDetailsRace>();

	// Methods
	public ServiceResponseGetChallengeUserRanking() : base() {}
}
