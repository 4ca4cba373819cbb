/*
 * Maps an XML element whose two attributes arrive as raw strings. The OptionId and NbCredits
 * properties expose them as ints, parsing on read and formatting back to text on write.
 */
using System.Xml;
using System.Xml.Serialization;

public class DataGetConfigPPPMode
{
	// Attributes
	[XmlAttribute("idOption")]
	public string		OptionIdStr;

	[XmlAttribute("nbCredits")]
	public string		NbCreditsStr;

    /// <summary>
    /// Returns -1 when OptionIdStr is null, empty or not an integer, so -1 also stands for a
    /// missing value.
    /// </summary>
    public int OptionId {
		get
		{
			int intValue = -1;
			bool ok = int.TryParse(OptionIdStr, out intValue);
			if (!ok)
			{
				return -1;
			}
			return intValue;
		}

		set
		{ 
			OptionIdStr = value + "";
		}

    }

    public int NbCredits
    {
        get
        {
            int intValue = -1;
            bool ok = int.TryParse(NbCreditsStr, out intValue);
            if (!ok)
            {
                return -1;
            }
            return intValue;
        }

        set
        {
            NbCreditsStr = value + "";
        }

    }
}
