/*
 * Result of a friend action whose State is derived from Error: "OK" when the error is null or
 * blank, "KO" otherwise.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseFriendAction : ServiceResponseBase
{
	// Attributes
	[XmlElement("error", IsNullable = true)]
	public override string Error {
		get;
		set;
	}

	/// <summary>
	/// XmlIgnore keeps any state element out, so State always comes from Error.
	/// </summary>
	[XmlIgnore]
	public override string State {
		get
		{
			if (this.Error == null || this.Error.Trim() == string.Empty)
				return "OK";
			else
				return "KO";
		}
	}

	// Methods
	public ServiceResponseFriendAction() : base() {}
}
