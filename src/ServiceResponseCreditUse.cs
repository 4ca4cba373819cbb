/*
 * Reports the credit count returned by a credit use call. ToString appends it to the base summary.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseCreditUse : ServiceResponseBase
{
	[XmlElement("nb_credits")]
	public int NumCredits;

	// Methods
	public ServiceResponseCreditUse() : base() {}

	public override string ToString()
	{
		return base.ToString() + "\n|_ num credits : " + NumCredits;
	}
}
