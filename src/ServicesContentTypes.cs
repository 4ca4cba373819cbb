/// <summary>
/// Groups content-type and encoding strings as constants; the private constructor blocks instances.
/// </summary>
public sealed class ServicesContentTypes
{
	public const string JSON = "application/json";
	public const string XML = "application/xml";
	public const string TEXT = "text/plain";
	public const string COMPRESSED = "gzip";
	public const string ENCRYPTED = "encryption1";

	private ServicesContentTypes()
	{ }
}
