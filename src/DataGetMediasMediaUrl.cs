/*
 * Maps a url element: the target attribute plus the element's text content as the address.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataGetMediasMediaUrl
{
	// Attributes.
	[XmlAttribute("target")]
	public string	Target;

	[XmlText()]
	public string	Url;

	// Methods.
	public DataGetMediasMediaUrl() : base() {}
}
