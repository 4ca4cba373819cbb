/*
 * Holds one user search result from XML. The rank attribute is kept as text, and Rank parses it,
 * returning -1 for missing, empty or non-numeric values.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataSearchUsersUser
{
	// Attributes
	[XmlAttribute("id_user")]
	public int		Id;

	[XmlAttribute("rank")]
	public string	RankStr;

	[XmlIgnore]
	public int		Rank {
		get
		{
			if (RankStr == null || RankStr.Length == 0)
				return -1;

			int		res;

			if (int.TryParse(RankStr, out res))
				return res;

			return -1;
		}

		set
		{
			RankStr = value.ToString();
		}
	}

	[XmlElement("pseudo")]
	public string	Pseudo;

	// Methods.
	public DataSearchUsersUser() : base() {}
}
