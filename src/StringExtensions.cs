using System;
using UnityEngine;

/// <summary>
/// String helpers, usable as extensions or as plain static calls.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// Wraps the text in a rich-text colour tag, e.g. "Hi".ColorTo("ff0000") gives
	/// "&lt;color=#ff0000&gt;Hi&lt;/color&gt;". The text is not formatted, so "{0}" placeholders
	/// survive for a later string.Format.
	/// </summary>
	public static string ColorTo(this string text, string hexRgb)
	{
		if (string.IsNullOrEmpty(hexRgb))
		{
			return text;
		}
		return "<color=#" + hexRgb.TrimStart('#') + ">" + text + "</color>";
	}

	public static void CopyToClipboard(this string text)
	{
		UniClipboard.SetText(text);
	}

	/// <summary>
	/// Finds the supported language whose server code or language code matches, e.g. "FR"; case is
	/// ignored. Gives the fallback when none matches.
	/// </summary>
	public static SupportedLanguage? ToSystemLanguage(this string languageCode, SupportedLanguage? fallback)
	{
		if (string.IsNullOrEmpty(languageCode))
		{
			return fallback;
		}

		string code = languageCode.Trim();
		foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
		{
			SupportedLanguage supportedLanguage;
			if (language.IsSupported(out supportedLanguage)
				&& (string.Equals(supportedLanguage.code, code, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(supportedLanguage.lc, code, StringComparison.OrdinalIgnoreCase)))
			{
				// The built-in English and French entries carry no system language.
				supportedLanguage.systemLanguage = language;
				return supportedLanguage;
			}
		}
		return fallback;
	}
}
