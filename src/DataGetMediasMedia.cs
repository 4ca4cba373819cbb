/*
 * Describes one media item read from XML: its position, type, source and text. The nested url
 * element is parsed into DataGetMediasMediaUrl.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

public class DataGetMediasMedia
{
	// Attributes.
	[XmlAttribute("lat")]
	public float				Latitude;

	[XmlAttribute("lon")]
	public float				Longitude;

	[XmlAttribute("type")]
	public string				Type;

	[XmlAttribute("src")]
	public string				Source;

	[XmlElement("title")]
	public string				Title;

	[XmlElement("desc")]
	public string				Description;

	[XmlElement("url")]
	public DataGetMediasMediaUrl	Url;

	[XmlAttribute("urlHit")]
	public string				UrlHit;

	/// <summary>
	/// Read as an integer flag. IsNew treats any non-zero value as true, so 2 gives true and 0
	/// gives false.
	/// </summary>
	[XmlAttribute("new")]
	public int					IsNewInt;

	[XmlIgnore]
	public bool					IsNew { get { return IsNewInt != 0; } }

	[XmlAttribute("mise_en_avant")]
	public int					IsOnTopInt;

	[XmlIgnore]
	public bool					IsOnTop { get { return IsOnTopInt != 0; } }

	// Methods.
	public DataGetMediasMedia() : base() {}
}
