/*
 * Maps a configuration result XML document onto public fields and properties through
 * XmlSerializer, with each field bound to one element name. Yes/no settings arrive as integers in
 * the *Int fields, and the XmlIgnore bool properties read and write those same fields. The ignored
 * wrappers are never serialized, so the integer field is the only stored state. State and Error
 * are overridden so that reads through this class always give "OK" and null, while values the
 * deserializer sets still pass on to the base class.
 */
using System;
using System.Xml.Serialization;

[XmlRoot("result")]
public class ServiceResponseGetConfig : ServiceResponseBase
{
    [XmlElement("version")]
    public string Version;

    [XmlElement("abuse_link")]
    public string AbuseLink;

    [XmlElement("classement_user_par_pages")]
    public int RankingUserPerPages;

    [XmlElement("ajustement1")]
    public float Ajustement1;

    [XmlElement("ajustement2")]
    public float Ajustement2;

    [XmlElement("PRECISION_VENTS")]
    public int WindPrecision;

    [XmlElement("TAILLE_ZONE_VENTS")]
    public int WindZoneSize;

    [XmlElement("tag_mediametrie_serial")]
    public string MediaTagSerial;

    [XmlElement("tag_mediametrie_page")]
    public string MediaTagPage;

    [XmlElement("tag_mediametrie_class")]
    public string MediaTagClass;

    [XmlElement("link_achat_target")]
    public string PurchaseLinkTarget;

    /// <summary>
    /// Raw integer for the element. Code reads it through HasAutoRefresh, which treats any positive
    /// value as true.
    /// </summary>
    [XmlElement("AUTOREFRESH")]
    public int HasAutoRefreshInt;

    [XmlElement("LogoutButton")]
    public int HasLogoutButtonInt;

    [XmlElement("GameId")]
    public string GameId;

    [XmlElement("VPPCoeff")]
    public float VPPCoeff;

    [XmlElement("EquatorOffset")]
    public float EquatorOffset;

    [XmlElement("CoordOldFormula")]
    public int ShouldUseCoordOldFormulaInt;

    [XmlElement("WaypointOptionAvailable")]
    public int IsWaypointOptionAvailableInt;

    [XmlElement("UrlMaps")]
    public string UrlMap;

    [XmlElement("ExtensionMaps")]
    public string ExtensionMap;

    [XmlElement("UrlWinds")]
    public string UrlWinds;

    [XmlElement("windInterpoMode")]
    public string WindInterpoMode;

    [XmlElement("UrlVPP")]
    public string UrlVPP;

    [XmlElement("mapboatType")]
    public int MapBoatType;

    [XmlElement("stealth_actif")]
    public int IsStealthActiveInt;

    [XmlElement("index_on_VRcom")]
    public string VRPortalIndex;

    [XmlElement("offertAnOption_actif")]
    public int IsOptionGiftActiveInt;

    /// <summary>
    /// Nested element deserialized into its own type; it stays null when the element is missing.
    /// </summary>
    [XmlElement("pppMode_actif")]
    public DataGetConfigPPPMode PPPMode;

    [XmlElement("tag_google_analytics")]
    public string GoogleAnalyticsTag;

    [XmlElement("chat_name_space")]
    public string ChatNamespace;

    [XmlElement("logbookRefresh")]
    public int LogbookRefresh;

    [XmlElement("logoTop")]
    public int HasLogoTopInt;

    [XmlElement("logoTopUrl")]
    public string LogoTopUrl;

    [XmlElement("zoomLimitWinds")]
    public float WindsZoomLimit;

    [XmlElement("startCameraZoom")]
    public int StartCameraZoom;

    [XmlElement("maxCameraZoom")]
    public int MaxCameraZoom;

    [XmlElement("boatZoomCoef")]
    public int BoatZoomCoeff;

    [XmlElement("simple12_24projection")]
    public int ShouldUseSimple1224ProjectionInt;

    [XmlElement("mapMedia")]
    public int MapMedia;

    [XmlElement("mapMediaPrefs")]
    public int MapMediaPrefs;

    [XmlElement("arrowSpeedLimitMax")]
    public int ArrowMaxSpeedLimit;

	[XmlElement("maxSupplies")]
	public int MaxSupplies;

    [XmlElement("suppliesMinDuration")]
	public int MinDurationSupplies;

    [XmlElement("suppliesMaxDuration")]
	public int MaxDuratioSupplies;

    [XmlElement("suppliesMinRationing")]
    public int MinRationingSupplies;

    [XmlElement("suppliesMaxRationing")]
    public int MaxRationingSupplies;

    [XmlElement("suppliesRestockDuration")]
    public float RestockDurationSupplies;

    [XmlElement("suppliesMinSpeedFactor")]
    public float MinSpeedFactorSupplies;

    /// <summary>
    /// XmlSerializer runs the constructor before it fills fields, so this default of 10 survives
    /// when maxNbWaypoints is missing. The other numeric fields fall back to 0 in that case.
    /// </summary>
    [XmlElement("maxNbWaypoints")]
    public int MaxNumWaypoints = 10;

    /// <summary>
    /// Every read gives "OK", whatever the document carried, so this response never looks failed to
    /// code that checks State. The setter still stores the parsed value in the base class.
    /// </summary>
    [XmlElement("state")]
    public override string State
    {
        get { return "OK"; }
        set { base.State = value; }
    }

    /// <summary>
    /// IsNullable makes serialization write a nil error element instead of leaving it out, because
    /// the getter always returns null.
    /// </summary>
    [XmlElement("error", IsNullable = true)]
    public override string Error
    {
        get { return null; }
        set { base.Error = value; }
    }

    /// <summary>
    /// Any value above zero counts as true, so 2 gives true and 0 or -1 give false. The setter
    /// writes only 1 or 0, which normalizes the field.
    /// </summary>
    [XmlIgnore]
    public bool HasAutoRefresh
    {
        get { return HasAutoRefreshInt > 0; }
        set
        {
            HasAutoRefreshInt = (value) ? 1 : 0;
        }
    }

    [XmlIgnore]
    public bool IsWaypointOptionAvailable
    {
        get { return IsWaypointOptionAvailableInt > 0; }
        set
        {
            IsWaypointOptionAvailableInt = (value) ? 1 : 0;
        }
    }

    [XmlIgnore]
    public bool IsStealthActive
    {
        get { return IsStealthActiveInt > 0; }
        set
        {
            IsStealthActiveInt = (value) ? 1 : 0;
        }
    }

    [XmlIgnore]
    public bool IsOptionGiftActive
    {
        get { return IsOptionGiftActiveInt > 0; }
        set
        {
            IsOptionGiftActiveInt = (value) ? 1 : 0;
        }
    }

    /// <summary>
    /// Same convention as the other wrappers: the raw field is tested with &gt; 0 and written back
    /// as 1 or 0.
    /// </summary>
    [XmlIgnore]
    public bool ShouldUseSimple1224Projection
    {
        get { return ShouldUseSimple1224ProjectionInt > 0; }
        set
        {
            ShouldUseSimple1224ProjectionInt = (value) ? 1 : 0;
        }
    }
}
