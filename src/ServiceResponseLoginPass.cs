/*
 * Maps a login result holding a key and a user id, with statut routed to the base State.
 */
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseLoginPass : ServiceResponseBase
{
	[XmlElement("statut")]
	public string Statut { get { return State; } set { State = value; } }

	[XmlElement("key")]
	public string Key;

	[XmlElement("id_user")]
	public string UserIdStr
	{
		get { return this.UserId.ToString(); }
		// Text that is not numeric makes TryParse fail and leaves UserId at 0, so "abc" gives 0.
		set { int userId; int.TryParse(value, out userId); this.UserId = userId; }
	}
	[XmlIgnore]
	public int UserId;

	public override string ToString()
	{
		return base.ToString() + "\n|_ key : " + Key + "\n|_ user id : " + this.UserId;
	}
}
