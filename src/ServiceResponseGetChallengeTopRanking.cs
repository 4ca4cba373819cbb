/*
 * Maps a challenge top ranking response. The root holds one ranking element with its challenge id
 * and repeated player elements, each carrying a rank, name, value and country code. Statut mirrors
 * the inherited State.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataGetChallengeTopRankingPlayer
{
		// Attributes
	[XmlAttribute("rank")]
	public int		Rank;

	[XmlAttribute("name")]
	public string	Name;

	[XmlAttribute("value")]
	public float	Value;

	[XmlAttribute("country")]
	public string	CountryISO;

	// Methods
	public DataGetChallengeTopRankingPlayer() : base() {}
}

public class DataGetChallengeTopRanking
{
	// Attributes
	[XmlAttribute("id_challenge")]
	public int		IdChallenge;

	/// <summary>
	/// XmlElement on an array reads each player element as a direct child, with no wrapping
	/// element.
	/// </summary>
	[XmlElement("player")]
	public DataGetChallengeTopRankingPlayer[]	Players;


	// Methods
	public DataGetChallengeTopRanking() : base() {}
}

[XmlRoot("result")]
public class ServiceResponseGetChallengeTopRanking : ServiceResponseBase
{
	// Attributes
	[XmlElement("statut")]
	public string Statut { get { return State; } set { State = value; } }
	
	[XmlElement("ranking")]
	public DataGetChallengeTopRanking	Ranking;

	// Methods
	public ServiceResponseGetChallengeTopRanking() : base() {}
}
