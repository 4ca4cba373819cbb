/*
 * Maps a portal summary: user id, nickname, events, friends and banned users. Friends and bans
 * share the DataGetFriend item type but fill separate lists. The lists start empty, so ToString
 * can print counts when elements are missing.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetPortalInfo : ServiceResponseBase
{
	/// <summary>
	/// Alias that routes the statut element into the base State.
	/// </summary>
	[XmlElement("statut")]
	public string Statut { get { return State; } set { State = value; } }

	[XmlElement("id_user")]
	public int Id;

	[XmlElement("pseudo")]
	public string Nickname;

	[XmlArray("events")]
	[XmlArrayItem("event")]
	public List<DataGetEvent> Events = new List<DataGetEvent>();

	[XmlArray("friends")]
	[XmlArrayItem("friend")]
	public List<DataGetFriend> Friends = new List<DataGetFriend>();

	/// <summary>
	/// Banned users use the ban item name but the same type as friends.
	/// </summary>
	[XmlArray("bannis")]
	[XmlArrayItem("ban")]
	public List<DataGetFriend> Blacklist = new List<DataGetFriend>();

	public override string ToString()
	{
		string s = base.ToString() + "\n";
		s += "NB events: " + Events.Count + "\n";
		foreach (DataGetEvent e in Events)
		{
			s += e.ToString() + "\n";
		}
		s += "NB friends: " + Friends.Count + "\n";
		foreach (DataGetFriend f in Friends)
		{
			s += f.ToString() + "\n";
		}
		s += "NB blacklist: " + Blacklist.Count + "\n";
		foreach (DataGetFriend f in Blacklist)
		{
			s += f.ToString() + "\n";
		}
		return s;
	}
}
