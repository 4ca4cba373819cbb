/*
 * Converts colors to and from six-digit RGB hex strings, and picks a contrasting color from
 * perceived luminance.
 */
using UnityEngine;

public class ColorUtils
{
	public static string ColorToHex(Color32 color)
	{
		string text = color.r.ToString("X2") + color.g.ToString("X2");
		// The result is uppercase with no "#" and no alpha, so (255, 128, 0) gives "FF8000".
		return text + color.b.ToString("X2");
	}

	/// <summary>
	/// Reads the first six characters as RR, GG and BB with no leading '#', and always returns an
	/// opaque color.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
		return new Color32(r, g, b, 255);
	}

	public static Color ContrastColor(Color color, bool thresholded, float threshold = 0.6f)
	{
		// Luminance uses the Rec. 601 weights; mid grey 0.5 gives 0.5, which is not above 0.6, so
		// the thresholded result is white and the unthresholded one is grey 0.5.
		float num = 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
		if (thresholded)
		{
			return (num > threshold) ? Color.black : Color.white;
		}
		num = 1f - num;
		return new Color(num, num, num);
	}
}
