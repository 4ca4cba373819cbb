/*
 * Maps an info element, keeping its dt attribute as raw text.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataUserInfoInfo
{
	// Attributes
	[XmlAttribute("dt")]
	public string		Dt;

	// Methods.
	public		DataUserInfoInfo()
		: base()
	{
	}
}
