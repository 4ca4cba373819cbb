/*
 * Holds one friend entry read from XML, with only the id and nickname filled. IsFriend and
 * IsBanned are excluded from XML and stay null until code sets them, and ToString then prints them
 * empty.
 */
using System.Xml;
using System.Xml.Serialization;

public class	DataGetFriend
{
	// Attributes.
	[XmlAttribute("id_user")]
	public int			Id;

	[XmlElement("pseudo")]
	public string		Nickname;

	[XmlIgnore]
	public bool?		IsFriend;

	[XmlIgnore]
	public bool?		IsBanned;

	// Methods.
	public	DataGetFriend()
		: base()
	{
	}

	public override string	ToString()
	{
		string	str = string.Empty;

		str += "Id: " + Id + "\n";
		str += "Nickname: " + Nickname + "\n";
		str += "IsBanned: " + IsBanned + "\n";
		str += "IsFriend: " + IsFriend + "\n";

		return str;
	}
}
