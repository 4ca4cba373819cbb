/*
 * Holds pagination data for a VSR response. The page numbers are ints while the totals are kept as
 * strings, and ToString prints all five values.
 */
using UnityEngine;
using System;

[Serializable]
public class DataVSRMeta
{
    public int current_page;
    public int next_page;
    public int prev_page;
    public string total_pages;
    public string total_count;

    public DataVSRMeta()
    {

    }

    public override string ToString()
    {
        string strRes = string.Empty;

        strRes += "CurrentPage :" + current_page + "\n";
        strRes += "NextPage :" + next_page + "\n";
        strRes += "PreviousPage :" + prev_page + "\n";
        strRes += "TotalPages :" + total_pages + "\n";
        strRes += "TotalCount :" + total_count + "\n";

        return strRes;
    }
}
