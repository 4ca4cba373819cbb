/*
 * Describes one race leg with English and French names and a start date string. StartDateTime
 * parses that string through TimeUtils and returns null when it is absent.
 */
using UnityEngine;
using System;

[Serializable]
public class DataRankingLeg
{
    public int id;
    public string name;
    public string name_fr;
    public string dateStart;

    public DataRankingLeg()
    {

    }
    public DateTime? StartDateTime
    {
        get
        {
            if (dateStart != null)
            {
                return TimeUtils.StringToDateTime(dateStart, "yyyy-MM-dd HH:mm:ss", "fr-FR");
            }
            return null;
        }
    }

    public override string ToString()
    {
        string strRes = string.Empty;
        strRes += "id :" + id + "\n";
        strRes += "name :" + name + "\n";
        strRes += "name fr :" + name_fr + "\n";
        strRes += "StartDate :" + dateStart + "\n";
        // A null StartDateTime concatenates as an empty string, so the line holds only its label.
        strRes += "StartDateTime :" + StartDateTime + "\n";
        return strRes;
    }
}
