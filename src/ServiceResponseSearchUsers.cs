/*
 * Maps a users search result into DataGetFriend entries. ToString lists only each user's nickname
 * and id under a users heading.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseSearchUsers:ServiceResponseBase
{
    [XmlArray("users")]
    [XmlArrayItem("user")]
    public List<DataGetFriend> Users = new List<DataGetFriend>();

    public override string ToString()
    {
        string result = base.ToString() + "\n|_users";
        foreach(DataGetFriend friend in Users)
        {
            result += "\n\t|_ pseudo : " + friend.Nickname + ", id : " + friend.Id;
        }

        return result;
    }
}
