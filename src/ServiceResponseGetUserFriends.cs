/*
 * Maps a user id and a friends list from a result document, with statut stored in the base State.
 * The list starts empty, so ToString prints "NB friends: 0" when none arrive.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetUserFriends:ServiceResponseBase
{
    [XmlElement("statut")]
    public string Statut { get { return State; } set { State = value; } }

    [XmlElement("id_user")]
    public int Id;

    [XmlArray("friends")]
    [XmlArrayItem("friend")]
    public List<DataGetFriend> Friends = new List<DataGetFriend>();

    public override string ToString()
    {
        string s = base.ToString() + "\n";
        s += "NB friends: " + Friends.Count + "\n";
        foreach(DataGetFriend f in Friends)
        {
            s += f.ToString() + "\n";
        }
        return s;
    }
}
