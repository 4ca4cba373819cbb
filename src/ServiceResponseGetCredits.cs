/*
 * Reads an nbCredits count from a result document and appends it to the base text in ToString.
 */
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetCredits : ServiceResponseBase
{
    [XmlElement("nbCredits")]
    public int Credits;

    public override string ToString()
    {
        return base.ToString() + "\n|_ credits : " + Credits;
    }
}
