/*
 * Holds one wind reading from an XML service response, inheriting state, checksum and error from
 * ServiceResponseBase. ToString lists the four wind values one per line for logging.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataGetChallengeWind : ServiceResponseBase
{
	// Attributes
	[XmlElement("id_wind")]
	public int	WindId;

	[XmlElement("wind_direction")]
	public int	WindDirection;

	[XmlElement("wind_speed")]
	public int	WindSpeed;

	[XmlElement("wind_variability")]
	public float	WindVariability;

	// Methods
	public DataGetChallengeWind() : base() {}

	public override string ToString()
	{
		string	str = string.Empty;

		str += "WindId: " + WindId + "\n";
		str += "WindDirection: " + WindDirection + "\n";
		str += "WindSpeed: " + WindSpeed + "\n";
		str += "WindVariability: " + WindVariability + "\n";

		return str;
	}
}
