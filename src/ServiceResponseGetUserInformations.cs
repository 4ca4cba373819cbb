/*
 * Maps a user profile (id, nickname, country, avatar URL, description) from a result document,
 * with statut routed to the base State. ToString prints one labelled line per field.
 */
using UnityEngine;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetUserInformations : ServiceResponseBase
{

	[XmlElement("statut")]
	public string Statut { get { return State; } set { State = value; } }

	[XmlElement("id_user")]
	public int Id;

	[XmlElement("pseudo")]
	public string Nickname;

	[XmlElement("country")]
	public string Country;

	[XmlElement("avatar_url")]
	public string AvatarUrl;

	[XmlElement("description")]
	public string Description;

	public override string ToString()
	{
	string s = base.ToString() + "\n";
		s += "Id: " + Id + "\n";
		s += "Nickname: " + Nickname + "\n";
		s += "Country: " + Country + "\n";
		s += "AvatarUrl: " + AvatarUrl + "\n";
		s += "Description: " + Description + "\n";
		return s;
	}
}
