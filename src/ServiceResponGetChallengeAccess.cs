/*
 * Maps a challenge access result. The statut element reads and writes the inherited State, so both
 * names share one value. ToString prints only the access data.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponGetChallengeAccess : ServiceResponseBase
{
	// Attributes
	[XmlElement("statut")]
	public string Statut { get { return State; } set { State = value; } }
	
	[XmlElement("room_access")]
	public DataChallengeAccess access;

	// Methods
	public ServiceResponGetChallengeAccess() : base() {}

	public override string ToString()
	{
		string		str = string.Empty;


		str += access.ToString();

		return str;
	}
}
