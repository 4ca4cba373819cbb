using System.Globalization;
using UnityEngine;

/// <summary>
/// Hex text to and from colours: "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
/// </summary>
public static class ColorExtensions
{
	/// <summary>
	/// Each channel byte is divided by channelMax, e.g. "ff8000" gives (1, 0.5, 0). Alpha is 1 when
	/// the text has no alpha byte. Text that is not hex leaves the colour unchanged.
	/// </summary>
	public static Color FromHexa(this Color color, string hex, int channelMax = 255)
	{
		if (string.IsNullOrEmpty(hex) || channelMax <= 0)
		{
			return color;
		}

		hex = hex.Trim().TrimStart('#');
		uint value;
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return color;
		}
		if (hex.Length == 6)
		{
			value = (value << 8) | 0xff;
		}

		float max = channelMax;
		return new Color(((value >> 24) & 0xff) / max, ((value >> 16) & 0xff) / max, ((value >> 8) & 0xff) / max, (value & 0xff) / max);
	}

	/// <summary>
	/// "RRGGBB" of the colour, each channel rounded to 0..255; alpha is left out.
	/// </summary>
	public static string ToHexa(this Color color)
	{
		return _ToByte(color.r).ToString("x2") + _ToByte(color.g).ToString("x2") + _ToByte(color.b).ToString("x2");
	}

	private static int _ToByte(float channel)
	{
		return Mathf.Clamp(Mathf.RoundToInt(channel * 255f), 0, 255);
	}
}
