/*
 * Holds paging metadata for a ranking list, filled by serialization through public fields.
 * ToString includes the date only when it parses.
 */
using UnityEngine;
using System;

[Serializable]
public class DataRankingInfo
{
    public string date;
    public string type;
    public int count;
    public int total;
    public int split;

    public DataRankingInfo()
    {

    }
    public DateTime? dateTime
    {
        get
        {
            if (date != null)
            {
                return TimeUtils.StringToDateTime(date, "yyyy-MM-dd HH:mm:ss", "fr-FR");
            }
            return null;
        }
    }
    public int currentPage
    {
        get
        {
            // The integer division runs before FloorToInt, so total 95 and count 10 give 9. A
            // count of 0 throws DivideByZeroException.
            return Mathf.FloorToInt(total / count);
        }
    }

    public override string ToString()
    {
        string strRes = string.Empty;
        if (dateTime != null)
        {
            strRes += "Date :" + dateTime.Value.ToShortDateString() + "\n";
        }
        strRes += "type :" + type + "\n";
        strRes += "count :" + count + "\n";
        strRes += "Total :" + total + "\n";
        strRes += "split :" + split + "\n";
        return strRes;
    }
}
