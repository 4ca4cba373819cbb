/*
 * Holds one race entry of VSR points with its image url. The current and previous positions are
 * kept as attribute text and parsed on read, falling back to -1.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

public class DataUserInfoVSRRacePoints
{
	// Attributes
	[XmlAttribute("position")]
	public string CurrentPositionStr;

	[XmlIgnore]
	public int CurrentPosition {
		get
		{
			if (CurrentPositionStr == null || CurrentPositionStr.Length == 0)
				return -1;

			int		res;

			if (Int32.TryParse(CurrentPositionStr, out res))
				return res;

			return -1;
		}
		set
		{
			CurrentPositionStr = value.ToString();
		}
	}

	[XmlAttribute("previous_position")]
	public string PreviousPositionStr;

	/// <summary>
	/// For example, "12" gives 12, while "" or "n/a" gives -1. Setting 5 stores "5".
	/// </summary>
	[XmlIgnore]
	public int PreviousPosition {
		get
		{
			if (PreviousPositionStr == null || PreviousPositionStr.Length == 0)
				return -1;

			int		res;

			if (Int32.TryParse(PreviousPositionStr, out res))
				return res;

			return -1;
		}
		set
		{
			PreviousPositionStr = value.ToString();
		}
	}

	[XmlAttribute("img")]
	public string ImgUrl;
}
