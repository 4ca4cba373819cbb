/*
 * Holds a challenge's ranking settings, namely a visibility flag, a VSR flag and a VSR rank. They
 * are deserialized from XML elements and printed one per line by ToString.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class DataGetChallengeRanking : ServiceResponseBase
{
	[XmlElement("visible")]
	public bool IsVisible;

	[XmlElement("vsr_activated")]
	public bool IsVsrActivated;

	[XmlElement("vsr_rank")]
	public int VsrRank;

    public DataGetChallengeRanking() {
    }

    public override string ToString() {
        string output = string.Empty;
        output += "IsVisible: " + IsVisible + "\n";
        output += "IsVsrActivated: " + IsVsrActivated + "\n";
        output += "VsrRank: " + VsrRank + "\n";
        return output;
    }
}
