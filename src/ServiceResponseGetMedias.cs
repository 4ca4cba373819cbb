/*
 * Reads a list of MMedia elements. State always reports "OK" and Error always null, while the
 * parsed values still reach the base class.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetMedias : ServiceResponseBase
{
    [XmlArray("MMedias")]
    [XmlArrayItem("MMedia")]
    public List<DataGetMediasMedia> Medias = new List<DataGetMediasMedia>();

    [XmlElement("state")]
    public override string State
    {
        get { return "OK"; }
        set { base.State = value; }
    }

    [XmlElement("error", IsNullable = true)]
    public override string Error
    {
        get { return null; }
        set { base.Error = value; }
    }

}
