/*
 * Maps the actus list of news entries from a result document.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseNewsList : ServiceResponseBase
{
	[XmlArray("actus")]
	[XmlArrayItem("actu")]
	public List<DataGetNews> NewsList = new List<DataGetNews>();
}
