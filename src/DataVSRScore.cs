/*
 * Holds one score entry of a VSR response, filled through public fields by serialization. ToString
 * lists every field on its own line.
 */
using UnityEngine;
using System;

[Serializable]
public class DataVSRScore
{
    public int id;
    public int position;
    public int value;
    public string title;
    public bool used_in_ranking;
    public int total_scores;
    public string race_image_url;
    public DataVSRScore()
    {

    }

    public override string ToString()
    {
        string strRes = string.Empty;

        strRes += "id :" + id + "\n";
        strRes += "Position :" + position + "\n";
        strRes += "Value :" + value + "\n";
        strRes += "Title :" + title + "\n";
        strRes += "UsedInRanking :" + used_in_ranking + "\n";
        // The label differs from the field name, but the value printed is total_scores.
        strRes += "ScoreTotalScoresIds : " + total_scores + "\n";
        strRes += "race_image_url : " + race_image_url + "\n";
        return strRes;
    }
}
