/*
 * Holds one news entry and fills it from a dictionary: a timestamp, a message, an optional title
 * and image, and a color from a hex string. FromDefault and FromJsonDict change the struct and
 * return a copy of it, so callers must keep the returned value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public struct SocialNewsStruct
{
	public long ts;
	public string title;
	public string msg;
	public Color color;
	public string image;

	/// <summary>
	/// An entry counts as empty when it has no message.
	/// </summary>
	public bool IsNull { get { return msg == null; } }

	public SocialNewsStruct FromDefault()
	{
		ts = 0L;
		title = null;
		msg = null;
		color = Color.white;
		image = null;
		return this;
	}

	// Convert JSON to struct with fields set.
	public SocialNewsStruct FromJsonDict(Dictionary<string, object> dictRoot)
	{
		if (dictRoot == null) return FromDefault();

		object val;
		if (!dictRoot.TryGetValue("ts", out val) || val == null || !long.TryParse(val.ToString(), out ts)) ts = 0L;
		// Integer division by 1000 drops the remainder, e.g. 1234567 becomes 1234.
		ts /= 1000L;

		msg = dictRoot.TryGetValue("msg", out val) && val != null ? val.ToString() : null;
		// A nested dictionary stored under msg shows up as its type name after ToString, which is
		// how that shape is detected. Text, title and image then come from the nested object. For
		// a plain string msg, title and image are not touched here.
		if (msg != null && msg.Contains("System.Collections.Generic.Dictionary"))
		{
			object msgContent;
			dictRoot.TryGetValue("msg", out msgContent);
			var dictMsg = msgContent as Dictionary<string, object>;
			msg = dictMsg.TryGetValue("text", out val) && val != null ? val.ToString() : null;
			title = dictMsg.TryGetValue("title", out val) && val != null ? val.ToString() : null;
			image = dictMsg.TryGetValue("image", out val) && val != null ? val.ToString() : null;
		}

		string hexColor = dictRoot.TryGetValue("color", out val) && val != null ? val.ToString() : null;
		if (hexColor != null && hexColor.StartsWith("#"))
		{
			// Reads two hex digits per channel after the '#' and divides each by 256, e.g.
			// "#FF8000" gives about 0.996, 0.5 and 0.
			string red = hexColor.Substring(1, 2);
			string green = hexColor.Substring(3, 2);
			string blue = hexColor.Substring(5, 2);
			color = new Color(Convert.ToInt32(red, 16) / 256f, Convert.ToInt32(green, 16) / 256f, Convert.ToInt32(blue, 16) / 256f);
		}
		else
		{
			color = Color.white;
		}

		return this;
	}

	public override string ToString()
	{
		var str = new StringBuilder("SocialNewsStruct: ");
		if (IsNull)
		{
			str.Append(" [NULL] ");
		}
		else
		{
			str.Append("ts: ").Append(ts)
				.Append(", title: ").Append(title)
				.Append(", msg: ").Append(msg)
				.Append(", color: ").Append(color);
		}
		return str.ToString();
	}
}
