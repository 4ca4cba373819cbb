/*
 * Holds one country entry of a VSR response: its id, name and ISO code. ToString lists them one
 * per line.
 */
using UnityEngine;
using System;

[Serializable]
public class DataVSRCountry
{
    public int id;
    public string name;
    public string iso;

    public DataVSRCountry()
    {

    }

    public override string ToString()
    {
        string strRes = string.Empty;

        strRes += "id :" + id + "\n";
        strRes += "name :" + name + "\n";
        strRes += "Iso :" + iso + "\n";

        return strRes;
    }
}
