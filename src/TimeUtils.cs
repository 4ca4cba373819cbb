using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Unix time helpers. "Now" values are the device clock corrected by the offset to the server
/// clock that PlayerDetails stores in ClientServerTimeDiffMS; the Uncorrected ones are the raw
/// device clock.
/// </summary>
public static class TimeUtils
{
	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static long m_clientServerTimeDiffMS;

	/// <summary>
	/// Server clock minus device clock, in milliseconds.
	/// </summary>
	public static long ClientServerTimeDiffMS
	{
		get { return m_clientServerTimeDiffMS; }
		set { m_clientServerTimeDiffMS = value; }
	}

	/// <summary>
	/// The same offset in whole seconds; setting it sets the millisecond value.
	/// </summary>
	public static long ClientServerTimeDiffS
	{
		set { m_clientServerTimeDiffMS = value * 1000L; }
	}

	/// <summary>
	/// Device clock in Unix milliseconds.
	/// </summary>
	public static long UnixTimeStampNowUncorrected
	{
		get { return (DateTime.UtcNow.Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond; }
	}

	public static long UnixTimeStampNowSecsUncorrected
	{
		get { return UnixTimeStampNowUncorrected / 1000L; }
	}

	/// <summary>
	/// Server-corrected Unix milliseconds.
	/// </summary>
	public static long UnixTimeStampNow
	{
		get { return UnixTimeStampNowUncorrected + m_clientServerTimeDiffMS; }
	}

	/// <summary>
	/// Server-corrected Unix seconds.
	/// </summary>
	public static long UnixTimeStampNowInSecs
	{
		get { return UnixTimeStampNow / 1000L; }
	}

	/// <summary>
	/// Server-corrected Unix seconds counted from DateTime ticks; the caches compare it with other
	/// values in seconds.
	/// </summary>
	public static long UnixTimeStampNowByTicks
	{
		get { return (DateTime.UtcNow.Ticks - UnixEpoch.Ticks + m_clientServerTimeDiffMS * TimeSpan.TicksPerMillisecond) / TimeSpan.TicksPerSecond; }
	}

	/// <summary>
	/// Phase of the clock within a period, from 0 up to but excluding 1; for example with a period
	/// of 0.5 s, 0.25 s into the period gives 0.5. A period of zero or less gives 0.
	/// </summary>
	public static float UnixTimeSeconds(float periodS)
	{
		long periodMs = (long)(periodS * 1000f);
		if (periodMs <= 0)
		{
			return 0f;
		}
		return (UnixTimeStampNow % periodMs) / (float)periodMs;
	}

	/// <summary>
	/// UTC date of a Unix time in seconds.
	/// </summary>
	public static DateTime UnixTimeToDateTime(long unixTimeS)
	{
		return UnixEpoch.AddSeconds(unixTimeS);
	}

	/// <summary>
	/// Unix seconds of a date; a date of unspecified kind is taken as UTC.
	/// </summary>
	public static long DateTimeToTimeUnix(DateTime dateTime)
	{
		if (dateTime.Kind == DateTimeKind.Local)
		{
			dateTime = dateTime.ToUniversalTime();
		}
		return (dateTime.Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
	}

	/// <summary>
	/// Parses a server date written in the given format and culture, as UTC. Null or text that does
	/// not match gives null.
	/// </summary>
	public static DateTime? StringToDateTime(string value, string format, string cultureName)
	{
		if (string.IsNullOrEmpty(value))
		{
			return null;
		}

		CultureInfo culture;
		try
		{
			culture = string.IsNullOrEmpty(cultureName) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(cultureName);
		}
		catch (CultureNotFoundException)
		{
			culture = CultureInfo.InvariantCulture;
		}

		DateTime dateTime;
		if (!DateTime.TryParseExact(value, format, culture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dateTime))
		{
			return null;
		}
		return dateTime;
	}

	/// <summary>
	/// Local date text of a Unix time in seconds, e.g. "d" for the short date, in the player's
	/// culture.
	/// </summary>
	public static string TimeStampToDateTimeString(long unixTimeS, string format)
	{
		return UnixTimeToDateTime(unixTimeS).ToLocalTime().ToString(format, _GetCulture());
	}

	/// <summary>
	/// Month name, 1 being January, in the player's culture and capitalised.
	/// </summary>
	public static string _GetMonthNameByIndex(int month)
	{
		if (month < 1 || month > 12)
		{
			return string.Empty;
		}
		CultureInfo culture = _GetCulture();
		string name = culture.DateTimeFormat.GetMonthName(month);
		return string.IsNullOrEmpty(name) ? name : culture.TextInfo.ToUpper(name[0]) + name.Substring(1);
	}

	/// <summary>
	/// Duration text from the translated unit formats date_time_days/hours/minutes/seconds, largest
	/// unit first. Zero units before the first non-zero one are left out unless
	/// shouldShowLeadingZeroUnits; maxNumUnits above 0 keeps only that many units; units after the
	/// first are padded to two digits when shouldPadUnits. For example 3725 s gives "1h 02min 05s",
	/// or "1h" with maxNumUnits 1.
	/// </summary>
	public static string FormatDuration(long durationS, TranslationManager localizator, int maxNumUnits, bool shouldShowLeadingZeroUnits, bool shouldPadUnits, bool shouldShowSeconds)
	{
		long duration = durationS < 0 ? -durationS : durationS;
		long[] values = new long[] { duration / 86400L, (duration % 86400L) / 3600L, (duration % 3600L) / 60L, duration % 60L };
		string[] keys = new string[] { "date_time_days", "date_time_hours", "date_time_minutes", "date_time_seconds" };
		string[] placeholders = new string[] { "%numDays%", "%numHours%", "%numMinutes%", "%numSeconds%" };
		string[] defaults = new string[] { "%numDays%d", "%numHours%h", "%numMinutes%min", "%numSeconds%s" };

		int lastUnit = shouldShowSeconds ? 3 : 2;
		int firstUnit = 0;
		if (!shouldShowLeadingZeroUnits)
		{
			while (firstUnit < lastUnit && values[firstUnit] == 0)
			{
				firstUnit++;
			}
		}
		if (maxNumUnits > 0)
		{
			lastUnit = Math.Min(lastUnit, firstUnit + maxNumUnits - 1);
		}

		List<string> parts = new List<string>();
		for (int i = firstUnit; i <= lastUnit; i++)
		{
			string value = (shouldPadUnits && i > firstUnit) ? values[i].ToString("00") : values[i].ToString();
			string text = localizator != null ? localizator.Get(keys[i], string.Empty, defaults[i]) : defaults[i];
			parts.Add(text.Replace(placeholders[i], value));
		}
		return string.Join(" ", parts.ToArray());
	}

	private static CultureInfo _GetCulture()
	{
		// Languages.GetCulture reads both managers without a null check.
		if (Singleton<PlayerManager>.Instance != null && Singleton<TranslationManager>.Instance != null)
		{
			return Languages.GetCulture();
		}
		return CultureInfo.InvariantCulture;
	}
}
