/*
 * Turns numbers, ranks, durations and loosely typed collections into display strings. The integer
 * and float helpers group digits with spaces, and FloatToString builds its text step by step:
 * round, pad, group, then swap the decimal point. FormatRank takes a TranslationManager as an
 * argument, while FormatDuration reads Singleton<TranslationManager>.Instance. Both return an
 * empty string when none is available. ObjToString and DictToString call each other to print
 * nested lists and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using TMPro;

public class StringUtils
{
    /// <summary>
    /// The literal spaces in the pattern print even where leading # places have no digit, hence
    /// Trim, so 1234567 gives "1 234 567". Zero and negatives return "0" directly, since an all-#
    /// pattern prints nothing for zero.
    /// </summary>
    public static string FormatInt(int num) { return (num > 0) ? string.Format("{0:### ### ### ### ### ###}", num).Trim() : "0"; }
    public static string FormatLong(long num) { return (num > 0) ? string.Format("{0:### ### ### ### ### ### ### ### ###}", num).Trim() : "0"; }
    /// <summary>
    /// Rounds to two decimals and drops trailing zeros; with no 0 placeholder before the point, 0.5
    /// comes out as ".5".
    /// </summary>
    public static string FormatFloat(float num) { return (num > 0) ? string.Format("{0:### ### ### ### ### ###.##}", num).Trim() : "0"; }

    /// <summary>
    /// decim fixes the exact count of decimals and minNumDigits pads the integer part with leading
    /// zeros, e.g. 3.14159 with decim 2 and minNumDigits 3 rounds to 3.14 and becomes "003.14".
    /// </summary>
    public static string FloatToString(float value, uint decim = 1, uint minNumDigits = 1, bool shouldUseComa = false, bool shouldUseSeparators = false, bool shouldForcePositive = false)
    {
        if (float.IsNaN(value))
        {
            return "-";
        }

        // decimMul ends as 10 to the power decim, so multiplying, rounding and dividing keeps
        // decim decimals.
        float decimMul = 1f;
        if (decim > 0)
        {
            for (int i = 0; i < decim; ++i)
            {
                decimMul *= 10f;
            }
        }

        value = Mathf.Round(value * decimMul) / decimMul;
        if (shouldForcePositive && (value < 0f))
        {
            value = -value;
        }

        // Invariant culture gives a '.' decimal point, which the IndexOf searches below depend on;
        // a comma appears only at the end.
        string str = value.ToString(CultureInfo.InvariantCulture) + string.Empty;
        int decimPos = str.IndexOf(".");

        if (decim > 0)
        {
            if (decimPos < 0)
            {
                str += ".";
                decimPos = str.Length - 1;
            }

            // Appends zeros until the part from the point holds decim digits, e.g. "2.5" with
            // decim 2 becomes "2.50".
            while (str.Substring(decimPos).Length < (decim + 1))
            {
                str += "0";
            }
        }

        if (decimPos > 0)
        {
            // Only the digits left of the point count toward minNumDigits.
            while (str.Substring(0, str.IndexOf(".")).Length < minNumDigits)
            {
                str = "0" + str;
            }
        }
        else
        {
            while (str.Length < minNumDigits)
            {
                str = "0" + str;
            }
        }

        if (shouldUseSeparators)
        {
            decimPos = str.IndexOf(".");

            string leftStr = (decimPos > -1) ? str.Substring(0, str.IndexOf(".")) : str;
            string rightStr = (decimPos > -1) ? str.Substring(str.IndexOf(".")) : null;

            int numLeftStr = leftStr.Length;
            StringBuilder sb = new StringBuilder();

            // Walks the integer part right to left, putting a space before every third digit
            // unless it is the first, so "12345" becomes "12 345"; the decimal part is appended
            // untouched.
            for (int i = numLeftStr - 1, numDigits = 0; i >= 0; i--)
            {
                sb.Insert(0, leftStr[i]);
                if (numDigits == 2)
                {
                    if (i > 0)
                    {
                        sb.Insert(0, ' ');
                    }

                    numDigits = 0;
                }
                else
                {
                    ++numDigits;
                }
            }

            if (rightStr != null)
            {
                sb.Append(rightStr);
            }

            str = sb.ToString();
        }

        // Runs after grouping, so only the decimal point changes and the space separators stay.
        if (shouldUseComa)
        {
            str = str.Replace('.', ',');
        }

        return str;
    }
    
    public static string FormatRank(int rank, TranslationManager localizator, TextMeshProUGUI mainLabel = null, TextMeshProUGUI suffixLabel = null, bool bold = false, bool space = false)
    {
        if (localizator == null)
            return string.Empty;
        
        // rankStr keeps the raw digits for the suffix tests, while the shown number goes through
        // FormatInt, so ranks of zero or below display as "0".
        string rankStr = rank + string.Empty;
        string mainStr = ((bold) ? "<b>" : string.Empty) + FormatInt(rank) + ((bold) ? "</b>" : string.Empty) + ((space) ? " " : string.Empty);
        string suffix = string.Empty;
        if (mainLabel != null)
        {
            // The main label gets only the number, optionally bold and followed by a space; the
            // returned string also carries the suffix.
            mainLabel.text = mainStr;
        }

        StringBuilder sb = new StringBuilder(mainStr);
        // English picks the suffix from the last digit, except that ranks ending in 11 to 19 use
        // rank_suffix_4, e.g. 21 uses rank_suffix_1. Other
        // languages give ranks 1 to 3 their own key and everything else rank_suffix_4.
        if (localizator.CurrentLanguage == SystemLanguage.English)
        {
            // The tens digit is tested first, so 112 takes rank_suffix_4 while 22 falls through to
            // rank_suffix_2.
            if (rankStr.Length > 1 && rankStr[rankStr.Length - 2] == '1')
            {
                suffix = localizator.Get("rank_suffix_4", string.Empty, string.Empty);
                sb.Append(suffix);
            }
            else if(rankStr.Substring(rankStr.Length - 1)=="1")
            {
                suffix = localizator.Get("rank_suffix_1", string.Empty, string.Empty);
                sb.Append(suffix);
            }
            else if (rankStr.Substring(rankStr.Length - 1) == "2")
            {
                suffix = localizator.Get("rank_suffix_2", string.Empty, string.Empty);
                sb.Append(suffix);
            }
            else if (rankStr.Substring(rankStr.Length - 1) == "3")
            {
                suffix = localizator.Get("rank_suffix_3", string.Empty, string.Empty);
                sb.Append(suffix);
            }
            else
            {
                suffix = localizator.Get("rank_suffix_4", string.Empty, string.Empty);
                sb.Append(suffix);
            }
        }
        else if (rank == 1)
        {
            suffix = localizator.Get("rank_suffix_1", string.Empty, string.Empty);
            sb.Append(suffix);
        }
        else if (rank == 2)
        {
            suffix = localizator.Get("rank_suffix_2", string.Empty, string.Empty);
            sb.Append(suffix);
        }
        else if (rank == 3)
        {
            suffix = localizator.Get("rank_suffix_3", string.Empty, string.Empty);
            sb.Append(suffix);
        }
        else
        {
            suffix = localizator.Get("rank_suffix_4", string.Empty, string.Empty);
            sb.Append(suffix);
        }
        // Every branch above assigns suffix, so this label receives one translated key's text.
        if (suffixLabel != null)
        {
            suffixLabel.text = suffix;
        }

        return sb.ToString();
    }

    //Formate values in seconds fo Xd hh:mm:ss
    public static string FormatDuration(long durationS, bool shouldExcludeSeconds = false)
    {
        // With no shared TranslationManager instance, the method returns an empty string.
        TranslationManager localizator = Singleton<TranslationManager>.Instance;
        if (localizator == null)
            return string.Empty;

        // The sign is dropped, so -90 and 90 format alike. For example, 90061 splits into 1 day, 1
        // hour, 1 minute and 1 second.
        long duration = (durationS < 0) ? -durationS : durationS;

        int numDays = (int)(duration / 86400L);
        duration -= numDays * 86400;

        int numhours = (int)(duration / 3600L);
        duration -= numhours * 3600;

        int numMinutes = (int)(duration / 60L);
        duration -= numMinutes * 60;

        int numSeconds = (int)(duration);

        string str = string.Empty;

        if (numDays > 0)
        {
            str += localizator.Get("date_time_days", string.Empty, string.Empty).Replace("%numDays%", numDays + string.Empty);
        }

        // Leading zero units are skipped, but once a larger unit is shown every smaller one
        // follows even when zero, so 3600 gives hours, minutes and seconds. The "0" padding goes
        // before the translated text, so it sits next to the number only when that text starts
        // with its placeholder.
        if (numhours > 0 || numDays > 0)
        {
            if (numDays > 0)
            {
                str += " ";
                if (numhours < 10)
                {
                    str += "0";
                }
            }
            
            str += localizator.Get("date_time_hours", string.Empty, string.Empty).Replace("%numHours%", numhours + string.Empty);
        }

        if (numMinutes > 0 || numhours > 0 || numDays > 0)
        {
            if (numhours > 0 || numDays > 0)
            {
                str += " ";
                if (numMinutes < 10)
                {
                    str += "0";
                }
            }

            str += localizator.Get("date_time_minutes", string.Empty, string.Empty).Replace("%numMinutes%", numMinutes + string.Empty);
        }

        // shouldExcludeSeconds applies only when a minute or larger unit exists; a duration under
        // a minute always ends up as seconds alone.
        if (numMinutes > 0 || numhours > 0 || numDays > 0)
        {
            if (shouldExcludeSeconds)
            {
                return str;
            }

            str += " ";
            if (numSeconds < 10)
            {
                str += "0";
            }
        }

        str += localizator.Get("date_time_seconds", string.Empty, string.Empty).Replace("%numSeconds%", numSeconds + string.Empty);
        return str;
    }

    public static string DictToString(Dictionary<string, object> dictRoot, string prefix = "{", string suffix = "}")
    {
        if (dictRoot == null)
        {
            return "undefined dictionary";
        }

        // A null prefix or suffix counts as empty, and an empty dictionary gives just prefix plus
        // suffix, "{}" by default.
        string str = (prefix != null) ? prefix : string.Empty;

        int index = 0;
        foreach (KeyValuePair<string, object> pair in dictRoot)
        {
            if (index > 0)
            {
                str += ", ";
            }

            // Values go through ObjToString, so nested lists and dictionaries are printed
            // recursively.
            str += pair.Key + " : " + ObjToString(pair.Value);
            ++index;
        }

        return str + ((suffix != null) ? suffix : string.Empty);
    }

    public static string ObjToString(object obj)
    {
        // Only List<object> and Dictionary<string, object> get special output; any other value,
        // including lists of other element types, uses its own ToString.
        if (obj == null)
        {
            return "null";
        }

        else if (obj is List<object>)
        {
            // An empty list never enters the loop and keeps this placeholder text.
            string str = "undefined list";
            List<object> objList = obj as List<object>;

            int count = objList.Count;

            for (int i = 0; i < count; ++i)
            {
                if (i == 0)
                {
                    str = "[";
                }
                else
                {
                    str += ", ";
                }

                str += ObjToString(objList[i]);

                if (i == count - 1)
                {
                    str += "]";
                }
            }

            return str;
        }
        else if (obj is Dictionary<string, object>)
        {
            return DictToString(obj as Dictionary<string, object>);
        }
        else
        {
            return obj.ToString();
        }
    }
}
