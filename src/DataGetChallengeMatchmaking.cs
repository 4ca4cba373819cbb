/*
 * Carries a challenge's matchmaking settings read from XML elements: player limits as integers,
 * and drop rate and base wait as floats. ToString lists all four values for logging.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class DataGetChallengeMatchmaking : ServiceResponseBase
{
	[XmlElement("max_players")]
	public int MaxPlayers;

	[XmlElement("min_players")]
	public int MinPlayers;

	[XmlElement("drop_rate")]
	public float DropRate;

	[XmlElement("base_wait")]
	public float BaseWait;

    public DataGetChallengeMatchmaking() {
    }

    public override string ToString() {
        string output = string.Empty;
        output += "MaxPlayers: " + MaxPlayers + "\n";
        output += "MinPlayers: " + MinPlayers + "\n";
        output += "DropRate: " + DropRate + "\n";
        output += "BaseWait: " + BaseWait + "\n";
        return output;
    }
}
