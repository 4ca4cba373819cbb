/*
 * Holds VSR ranking data from XML. The current and previous positions arrive as text and are
 * parsed on every read, giving -1 for missing, empty or non-numeric values.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

public class DataUserInfoVSR
{
	// Attributes
	[XmlAttribute("position")]
	public string CurrentPositionStr;

	/// <summary>
	/// The setter formats the int back into CurrentPositionStr, so a later serialization writes it
	/// as the position attribute.
	/// </summary>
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

	[XmlElement("error", IsNullable = true)]
	public string Error;

	[XmlElement("race")]
	DataUserInfoVSRRacePoints[]	RacePoints;


	// Methods.
	public		DataUserInfoVSR()
		: base()
	{
	}
}
