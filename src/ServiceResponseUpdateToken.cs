/*
 * Maps the tokentimer integer from a result document.
 */
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseUpdateToken : ServiceResponseBase
{
    [XmlElement("tokentimer")]
    public int TokenTimer;
}
