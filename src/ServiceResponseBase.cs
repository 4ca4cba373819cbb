/*
 * Root class for the XML responses, holding state, checksum and error. State and Error are virtual
 * so subclasses can remap or compute them.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseBase
{
	[XmlElement("state")]
	public virtual string State { get; set; }

	[XmlElement("checksum", IsNullable = true)]
	public string Checksum;

	[XmlElement("error", IsNullable = true)]
	public virtual string Error { get; set; }

	public override string ToString()
	{
		// A null or empty error or checksum prints as "none".
		return "|_ state : " + State + "\n|_ error : " + (Error != null && Error.Length > 0 ? Error : "none") + "\n|_ checksum : " +
			(Checksum != null && Checksum.Length > 0 ? Checksum : "none");
	}
}
