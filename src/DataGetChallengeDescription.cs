/*
 * Holds display data for a challenge: title, location, info text, image references, a lobby
 * colour, a priority and boat details. Every field stays a raw string except the centered flag,
 * which arrives as an integer and is exposed as a boolean. ToString lists every field on its own
 * line.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class DataGetChallengeDescription : ServiceResponseBase
{
	[XmlElement("title")]
    public string Title;

	[XmlElement("location")]
    public string Location;

	[XmlElement("info")]
	public string Info;

	[XmlElement("lobby_picture")]
	public string LobbyPicture;

	[XmlElement("lobby_banner")]
	public string LobbyBanner;

	[XmlElement("ingame_picture")]
	public string IngamePicture;

	[XmlElement("course_picture")]
	public string RacePicture;

	[XmlElement("lobby_color")]
	public string LobbyColor;

	[XmlElement("priority")]
	public string Priority;

	/// <summary>
	/// Read as an int because the element carries a number. IsCentered treats any positive value as
	/// true, so both 0 and negative values mean not centered.
	/// </summary>
	[XmlElement("centered")]
	public int CenteredInt;
	
	[XmlIgnore]
	public bool IsCentered { get { return CenteredInt > 0; } }

	[XmlElement("boat_name")]
	public string BoatName;

	[XmlElement("boat_picture")]
	public string BoatPicture;

    public DataGetChallengeDescription() {
    }

    /// <summary>
    /// Prints the derived IsCentered boolean rather than the raw integer.
    /// </summary>
    public override string ToString() {
        string output = string.Empty;
        output += "Title: " + Title + "\n";
        output += "Location: " + Location + "\n";
        output += "Info: " + Info + "\n";
        output += "LobbyPicture: " + LobbyPicture + "\n";
        output += "LobbyBanner: " + LobbyBanner + "\n";
        output += "IngamePicture: " + IngamePicture + "\n";
        output += "RacePicture: " + RacePicture + "\n";
        output += "LobbyColor: " + LobbyColor + "\n";
        output += "Priority: " + Priority + "\n";
        output += "Centered: " + IsCentered + "\n";
        output += "BoatName: " + BoatName + "\n";
        output += "BoatPicture: " + BoatPicture + "\n";
        return output;
    }
}
