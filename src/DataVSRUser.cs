/*
 * Holds one user row of a VSR ranking. Both evolution and positionDiff compute previous_position
 * minus position, so the value is positive when the position number went down.
 */
using UnityEngine;
using System;

[Serializable]
public class DataVSRUser
{	// Vars
    public int id;
    public string nickname;
    public int total_points;
    public int position;
    public int external_id;
    public int previous_position;
    public int country_id;
    public int[] score_ids;


    public string evolution
    {
        get
        {
            // Previous 10 and current 7 give "+3", 7 and 10 give "-3", and no change gives "0".
            // Only positive values get an explicit sign.
            int val = (previous_position - position);
            if (val > 0)
            {
                return "+" + val;
            }
            return val.ToString();
        }
    }
    public int positionDiff { get { return previous_position - position; } }

    public DataVSRUser()
    {

    }

    public override string ToString()
    {
        string strRes = string.Empty;

        strRes += "id :" + id + "\n";
        strRes += "Nickname :" + nickname + "\n";
        strRes += "TotalPoints :" + total_points + "\n";
        strRes += "Position :" + position + "\n";
        strRes += "PreviousPosition :" + previous_position + "\n";
        strRes += "Evolution :" + evolution + "\n";
        strRes += "CountryId :" + country_id + "\n";
        strRes += "Score Ids : " + "\n";
        // Throws if score_ids is null. Each id is followed by a comma, the last one included.
        foreach (var item in score_ids)
        {
            strRes += item + ",";
        }

        return strRes;
    }
}
