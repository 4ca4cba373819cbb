/*
 * Holds a service reply about whether a challenge may be entered, with XmlSerializer filling each
 * public field from the matching child element. ToString dumps every field on its own line for
 * logging.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class DataChallengeAccess : ServiceResponseBase
{
	[XmlElement("race_count")]
	public int RaceCount;
	
	[XmlElement("race_token")]
	public int RaceToken;

	[XmlElement("race_max")]
	public int RaceMax;

	[XmlElement("islocked")]
	public bool IsLocked;

	[XmlElement("allowed")]
    public bool Allowed;

	[XmlElement("passfail")]
    public bool PasswordFailed;

	[XmlElement("message")]
    public string Message;

	public DataChallengeAccess() {
	}
	
    /// <summary>
    /// Builds the text one "Label: value" line at a time, in declaration order; a null Message
    /// prints as an empty value.
    /// </summary>
    public override string ToString() {
        string output = string.Empty;
        output += "RaceCount: " + RaceCount + "\n";
        output += "RaceToken: " + RaceToken + "\n";
        output += "Max: " + RaceMax + "\n";
        output += "IsLocked: " + IsLocked + "\n";
        output += "Allowed: " + Allowed + "\n";
        output += "PasswordFailed: " + PasswordFailed + "\n";
        output += "Message: " + Message + "\n";
        return output;
    }

}
