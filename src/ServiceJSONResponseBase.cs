/*
 * Base class for JSON responses. It keeps State out of the JSON so subclasses can compute it
 * instead.
 */
using Newtonsoft.Json;

public class ServiceJSONResponseBase : ServiceResponseBase
{
	public ServiceJSONResponseBase() : base()
	{
	}

	[JsonIgnore]
	public override string State { get; set; }
}
