/*
 * Maps a user profile from XML, grouping the nested info, position, vsr and skipper elements with
 * profile text and link fields. Each nested element is parsed by its own class and stays null when
 * absent.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataUserInfo
{
	// Attributes
	[XmlElement("info")]
	public DataUserInfoInfo		Info;

	[XmlElement("position")]
	public DataUserInfoPosition		Position;

	[XmlElement("name")]
	public string		Name;

	[XmlElement("avatar")]
	public string		AvatarUrl;

	[XmlElement("description")]
	public string		Description;

	[XmlElement("facebook")]
	public string		FacebookUrl;

	[XmlElement("twitter")]
	public string		TwitterUrl;

	[XmlElement("sponsorImg")]
	public string		SponsorImgUrl;

	[XmlElement("sponsorUrl")]
	public string		SponsorUrl;

	/// <summary>
	/// IsNullable lets a website element marked xsi:nil deserialize to null.
	/// </summary>
	[XmlElement("website", IsNullable = true)]
	public string		WebSiteUrl;

	[XmlElement("vsr")]
	public DataUserInfoVSR		VSR;

	[XmlElement("skipper")]
	public DataUserInfoSkipper		Skipper;

	// Methods
	public DataUserInfo() : base() {}
}
