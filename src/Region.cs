using System;


/// <summary>
/// Holds one server region: its parsed code, host and port, and the measured ping.
/// </summary>
public class Region
{
    public CloudRegionCode Code;
    public string HostAndPort;
    public int Ping;

    public Region() { }

    /// <summary>Used internally to get a region enum code from a region-token.</summary>
    /// <param name="codeAsString">Lowercase region token.</param>
    /// <returns>CloudRegionCode.none if token is unknown, a valid region otherwise.</returns>
    public static CloudRegionCode Parse(string codeAsString)
    {
        // Enum.IsDefined matches names case-sensitively, so the token is lowercased first. A null
        // token throws here.
        codeAsString = codeAsString.ToLower();

        CloudRegionCode resultRegion = CloudRegionCode.none;

        // all known regions are mapped into CloudRegionCode
        if (Enum.IsDefined(typeof(CloudRegionCode), codeAsString))
        {
            resultRegion = (CloudRegionCode)Enum.Parse(typeof(CloudRegionCode), codeAsString);
        }

        return resultRegion;
    }

    internal static CloudRegionFlag ParseFlag(string codeAsString)
    {
        codeAsString = codeAsString.ToLower();

        // Unknown tokens give a zero flag. Numeric strings are never accepted, because IsDefined
        // with a string only checks names.
        CloudRegionFlag resultRegion = (CloudRegionFlag)0;

        // all known regions are mapped into CloudRegionFlag
        if (Enum.IsDefined(typeof(CloudRegionFlag), codeAsString))
        {
            resultRegion = (CloudRegionFlag)Enum.Parse(typeof(CloudRegionFlag), codeAsString);
        }

        return resultRegion;
    }

    public override string ToString()
    {
        return string.Format("'{0}' \t{1}ms \t{2}", Code, this.Ping, this.HostAndPort);
    }
}
