/*
 * Maps a skipper element: the country attribute plus the element text as the name.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataUserInfoSkipper
{
	// Attributes
	[XmlAttribute("country")]
	public string		Country;

	[XmlText()]
	public string		Name;

	// Methods.
	public		DataUserInfoSkipper()
		: base()
	{
	}
}
