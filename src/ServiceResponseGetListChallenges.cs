/*
 * Maps a result document that holds a statut element and a challenges list. ToString appends each
 * challenge after a "-ROOM:" label.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetListChallenges : ServiceResponseBase {

	/// <summary>
	/// Alias, so the statut element reads and writes the base State.
	/// </summary>
	[XmlElement("statut")]
	public string Statut { get { return State; } set { State = value; } }

	[XmlArray("challenges")]
	[XmlArrayItem("challenge")]
	public List<DataGetChallenge> Challenges = new List<DataGetChallenge>();

	public override string ToString()
	{
		string s = base.ToString();
		foreach (DataGetChallenge tmp in Challenges)
		{
			s += "-ROOM: \n" + tmp + "\n";
		}
		return s;
	}
}
