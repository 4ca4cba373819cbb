/*
 * Holds a user's last reported position from XML attributes, which are mostly floats. Only the
 * rank is kept as text.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataUserInfoPosition
{
	// Attributes
	[XmlAttribute("date")]
	public string		Date;

	[XmlAttribute("latitude")]
	public float		Latitude;

	[XmlAttribute("longitude")]
	public float		Longitude;
	
	[XmlAttribute("speed")]
	public float		Speed;

	[XmlAttribute("dtf")]
	public float		Dtf;

	[XmlAttribute("rank")]
	public string		RankStr;

	/// <summary>
	/// Parses RankStr, giving -1 when it is missing, empty or not an integer. The setter writes the
	/// number back as text.
	/// </summary>
	[XmlIgnore]
	public int			Rank {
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


	[XmlAttribute("ws")]
	public float		Ws;

	[XmlAttribute("twa")]
	public float		Twa;

	// Methods.
	public DataUserInfoPosition() : base() {}
}
