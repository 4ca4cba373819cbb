/*
 * Holds one news headline from XML. The raw date string is parsed by TimeUtils on every read of
 * NewsDateTime.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

public class DataGetNews
{
	// Attributes.
	[XmlAttribute("id")]
	public int			Id;

	[XmlAttribute("date")]
	public string		Date;

	[XmlIgnore]
	public DateTime?	NewsDateTime { get { return TimeUtils.StringToDateTime(Date, "yyyy-MM-dd HH:mm:ss", "fr-FR"); } }

	[XmlElement("titre")]
	public string		Title;

	// Methods.
	public DataGetNews() : base() {}
}
