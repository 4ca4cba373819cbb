/*
 * Describes one event read from XML attributes and elements. The three date strings stay raw for
 * serialization and are parsed on demand into nullable DateTime values through TimeUtils, using a
 * fixed pattern and French culture.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

public class DataGetEvent
{
	// Attributes.
	[XmlAttribute("id")]
	public int		Id;

	[XmlAttribute("date_depart")]
	public string	StartDate;

	/// <summary>
	/// XmlIgnore keeps this computed value out of the XML. TimeUtils is called again on every read,
	/// so the result is not cached.
	/// </summary>
	[XmlIgnore]
	public DateTime?	StartDateTime { get { return TimeUtils.StringToDateTime(StartDate, "yyyy-MM-dd HH:mm:ss", "fr-FR"); } }

	[XmlAttribute("date_ouverture")]
	public string	OpenDate;

	[XmlIgnore]
	public DateTime?	OpenDateTime { get { return TimeUtils.StringToDateTime(OpenDate, "yyyy-MM-dd HH:mm:ss", "fr-FR"); } }

	[XmlAttribute("date_fermeture")]
	public string	CloseDate;

	[XmlIgnore]
	public DateTime?	CloseDateTime { get { return TimeUtils.StringToDateTime(CloseDate, "yyyy-MM-dd HH:mm:ss", "fr-FR"); } }

	[XmlAttribute("inscrit")]
	public bool		IsSubscribed;

	[XmlAttribute("achete")]
	public bool		ToBuy;

	[XmlElement("nom")]
	public string	Name;

	[XmlElement("titre")]
	public string	Title;

	[XmlElement("soustitre")]
	public string	Headline;

	[XmlElement("description")]
	public string	Description;

	[XmlElement("icone")]
	public string	ImageUrl;

	[XmlElement("url")]
	public string	RaceUrl;

	[XmlElement("is_Record")]
	public bool		IsRecord;

	/// <summary>
	/// Removes every "/iphone/" segment from RaceUrl, so "a/iphone/b" becomes "ab". It throws if
	/// RaceUrl is null, because Replace is called on it.
	/// </summary>
	[XmlIgnore]
	public string RaceShortUrl { get { return RaceUrl.Replace("/iphone/",string.Empty); } }

	// Methods
	public DataGetEvent() : base() {}

	public override string ToString()
	{
		string	str = string.Empty;

		str += "id: " + Id + "\n";
		str += "- Title: " + Title + "\n";
		str += "- Name: " + Name + "\n";
		str += "- StartDate: " + StartDate + "\n";
		str += "- OpenDate: " + OpenDate + "\n";
		str += "- CloseDate: " + CloseDate + "\n";
		str += "- Headline: " + Headline + "\n";
		str += "- Description: " + Description + "\n";
		str += "- Image Url: " + ImageUrl + "\n";
		str += "- Race Url: " + RaceUrl + "\n";
		str += "- Is subscribed: " + IsSubscribed + "\n";
		str += "- Is record: " + IsRecord + "\n";

		return str;
	}
}
