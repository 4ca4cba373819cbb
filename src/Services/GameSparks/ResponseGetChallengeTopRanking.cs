/*
 * Parses paged leaderboard data. PaginationData and PaginationDataExtended read page counters from
 * a dictionary. ResponseGetChallengeTopRanking reads a Raid challenge leaderboard code and a
 * "data" array of Player entries. Each Player fills itself from one dictionary, defaulting missing
 * or unparseable fields to zero, false or null, and rescales two averages and the score date. The
 * response is valid only when the array has at least one entry.
 */
using GameSparks.Api.Requests;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pagination info of a paged GameSparks result.
/// </summary>
[System.Serializable]
public class PaginationData
{
    /// <summary>
    /// These page counters are set by FromJsonDict: CurrentPageNumber from "pageNumber",
    /// HasNextPage from "hasNextPage" and Count from "pagesCount".
    /// </summary>
    public int  CurrentPageNumber;
    public bool HasNextPage;
    public int  Count;

    public PaginationData()
    { }

    public bool HasPreviousPage
    {
        // Pages are numbered from 1, so both page 1 and an unparsed 0 report no previous page.
        get { return CurrentPageNumber > 1; }
    }

    public virtual bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
        {
            return false;
        }

        object temp;
        // Each key falls back on its own: a missing, null or unparseable value gives false or 0
        // without stopping the other reads.
        if (!dictRoot.TryGetValue("hasNextPage", out temp) || temp == null || !bool.TryParse(temp.ToString(), out HasNextPage))
        {
            HasNextPage = false;
        }

        if (!dictRoot.TryGetValue("pagesCount", out temp) || temp == null || !int.TryParse(temp.ToString(), out Count))
        {
            Count = 0;
        }

        if (!dictRoot.TryGetValue("pageNumber", out temp) || temp == null || !int.TryParse(temp.ToString(), out CurrentPageNumber))
        {
            CurrentPageNumber = 0;
        }

        // Example: pageNumber 2 with pagesCount 5 returns true, while pageNumber 0 or pagesCount 0
        // returns false; the fields are filled either way.
        return Count > 0 && CurrentPageNumber > 0;
    }
}

/// <summary>
/// Pagination info which also holds the total number of documents.
/// </summary>
[System.Serializable]
public class PaginationDataExtended : PaginationData
{
    /// <summary>
    /// Total number of documents across all pages, read from "documentsCount".
    /// </summary>
    public int TotalCount;

    public PaginationDataExtended()
    { }

    public override bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        // When the base read fails, "documentsCount" is not read and TotalCount keeps its previous
        // value.
        if (!base.FromJsonDict(dictRoot))
        {
            return false;
        }

        object temp;
        if (!dictRoot.TryGetValue("documentsCount", out temp) || temp == null || !int.TryParse(temp.ToString(), out TotalCount))
        {
            TotalCount = 0;
        }

        // A missing "documentsCount" still returns true, with TotalCount set to 0.
        return true;
    }
}

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase wrapper which gets best ranking for a Raid challenge.
    /// </summary>
    [System.Serializable]
    public class ResponseGetChallengeTopRanking : ResponseBase<ResponseGetChallengeTopRanking>
    {
        /// <summary>
        /// Player info holder
        /// </summary>
        [System.Serializable]
        public struct Player
        {
            public string userId;
            public int    rank;
            public string userName;
            public bool   isCertified;
            public float  points;
            public float  overallAvg;
            public float  winRatio;
            public string country;
            public string city;
            public float  max;
            public int    xp;
            public int    nbRaces;
            public long   scoreDate;
            public int    last;
            public int    lastPoints;
            public string sex;

            /// <summary>
            /// Resets every field to zero, false or null and returns the resulting copy;
            /// FromJsonDict uses this when its dictionary is null.
            /// </summary>
            public Player FromDefault()
            {
                userId = null;
                userName = null;
                isCertified = false;
                country = null;
                rank = 0;
                points = 0;
                overallAvg = 0;
                winRatio = 0f;
                city = null;
                max = 0f;
                xp = 0;
                nbRaces = 0;
                scoreDate = 0;
                last = 0;
                lastPoints = 0;
                sex = null;
                return this;
            }

            /// <summary>
            /// Player from JSON dictionary
            /// </summary>
            public Player FromJsonDict(Dictionary<string, object> dict)
            {
                // Player is a struct, so callers must store the returned copy, as data[index++] =
                // new Player().FromJsonDict(dict) does.
                if (dict == null)
                {
                    return FromDefault();
                }
                
                object temp;
                userId = dict.TryGetValue("userId", out temp) && temp != null ? temp.ToString() : null;
                if (!dict.TryGetValue("rank", out temp) || temp == null || !int.TryParse(temp.ToString(), out rank))
                {
                    rank = 0;
                }

                userName = dict.TryGetValue("userName", out temp) && temp != null ? temp.ToString() : null;
                // isCertified accepts two forms. Boolean text such as "True" parses directly, and
                // when that yields false, the raw text "1" is also taken as true; "0", "false" or
                // anything else stays false.
                if (!dict.TryGetValue("isCertified", out temp) || temp == null || !bool.TryParse(temp.ToString(), out isCertified))
                {
                    isCertified = false;
                }

                if (!isCertified && dict.TryGetValue("isCertified", out temp) && temp != null)
                {
                    isCertified = temp.ToString() == "1" ? true : false;
                }

                if (!dict.TryGetValue("points", out temp) || temp == null || !float.TryParse(temp.ToString(), out points))
                {
                    points = 0;
                }
                
                if (!dict.TryGetValue("overallAvg", out temp) || temp == null || !float.TryParse(temp.ToString(), out overallAvg))
                {
                    overallAvg = 0;
                }
                // The server value is scaled down by ten, so 125 becomes 12.5; a missing value
                // stays 0.
                overallAvg = overallAvg / 10;

                if (!dict.TryGetValue("winRatio", out temp) || temp == null || !float.TryParse(temp.ToString(), out winRatio))
                {
                    winRatio = 0f;
                }
                // Same scaling as overallAvg: 7 becomes 0.7.
                winRatio = winRatio / 10;

                if (!dict.TryGetValue("max", out temp) || temp == null || !float.TryParse(temp.ToString(), out max))
                {
                    max = 0f;
                }

                int v;
                if (dict.TryGetValue("xp", out temp) && temp != null && int.TryParse(temp.ToString(), out v))
                {
                    xp = v;
                }
                else
                {
                    xp = 0;
                }

                // When "nbRaces" is missing or unparseable, "totalRaces" is tried before falling
                // back to 0.
                if (!dict.TryGetValue("nbRaces", out temp) || temp == null || !int.TryParse(temp.ToString(), out nbRaces))
                {
                    if (!dict.TryGetValue("totalRaces", out temp) || temp == null || !int.TryParse(temp.ToString(), out nbRaces))
                    {
                        nbRaces = 0;
                    }
                }

                double d;
                // The value is parsed as a double, its text form is then parsed as a long and
                // divided by 1000 with truncation: 1500000000123 gives 1500000000. A value whose
                // text has a fraction, such as 1.5, fails the long parse and gives 0.
                if (dict.TryGetValue("scoreDate", out temp) && temp != null && double.TryParse(temp.ToString(), out d))
                {
                    if (long.TryParse(d.ToString(), out scoreDate))
                    {
                        scoreDate /= 1000;
                    }
                    else
                    {
                        scoreDate = 0;
                    }
                }
                else
                {
                    scoreDate = 0;
                }

                if (dict.TryGetValue("last", out temp) && temp != null && int.TryParse(temp.ToString(), out v))
                {
                    last = v;
                }
                else
                {
                    last = 0;
                }

                if (dict.TryGetValue("lastPoints", out temp) && temp != null && int.TryParse(temp.ToString(), out v))
                {
                    lastPoints = v;
                }
                else
                {
                    lastPoints = 0;
                }
                
                city    = dict.TryGetValue("city", out temp) && temp != null ? temp.ToString() : null;
                // "cntry" takes priority, and "country" is read only when "cntry" is missing or
                // empty.
                country = dict.TryGetValue("cntry", out temp) && temp != null ? temp.ToString() : null;
                
                if (string.IsNullOrEmpty(country))
                {
                    country = dict.TryGetValue("country", out temp) && temp != null ? temp.ToString() : null;
                }
                
                sex = dict.TryGetValue("sex", out temp) && temp != null ? temp.ToString() : null;
                
                temp = null;
                return this;
            }

            public override string ToString()
            {
                // Example: rank 3, userName "A" and points 42, with scoreDate, nbRaces and last
                // all 0, gives "{ rank : 3, userName : A, points : 42, country :  }"; each
                // optional part appears only when it is non-zero.
                return "{ rank : " + rank + ", userName : " + userName + ", points : " + points + 
                    (scoreDate != 0 ? ", scoreDate : " + scoreDate : string.Empty) + 
                    (nbRaces != 0 ? ", nbRaces : " + nbRaces : string.Empty) +
                    (last != 0 ? ", last : " + last : string.Empty) +
                    ", country : " + country + " }";
            }
        }

        /// <summary>
        /// List of the best rankings for a challenge
        /// </summary>
        public Player[] data;

        /// <summary>
        /// Leaderboard of the ranking.
        /// </summary>
        public string leaderboardShortCode;

        public PaginationData Pagination;

        public ResponseGetChallengeTopRanking()
          : base("scriptData", true)
        { }

        public override ResponseGetChallengeTopRanking FromDefault()
        {
            leaderboardShortCode = null;
            data                 = new Player[0];
            Pagination           = null;
            return this;
        }

        public override ResponseGetChallengeTopRanking FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (dictRoot == null)
            {
                return FromDefault();
            }

            object temp;
            // A missing code leaves any earlier leaderboardShortCode in place.
            if (dictRoot.TryGetValue("leaderboardShortCode", out temp) && temp != null)
            {
                leaderboardShortCode = temp.ToString();
            }

            temp = null;

            // A "data" value that is not a list, or an empty list, yields an empty array and
            // returns without setting IsValid.
            List<object> listRes = dictRoot["data"] as List<object>;
            if (listRes == null)
            {
                data = new Player[0];
                return this;
            }

            int count = listRes.Count;
            if (count == 0)
            {
                data = new Player[0];
                return this;
            }

            data = new Player[count];
            int index = 0;
            // Each element is taken as a dictionary; a null element becomes an all-default Player
            // through FromDefault.
            foreach (Dictionary<string, object> dict in listRes)
            {
                data[index++] = new Player().FromJsonDict(dict);
            }

            // IsValid is set only here, so a valid response has at least one Player.
            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            // Lays out one Player per tab-indented line between brackets, with a comma after every
            // entry but the last; a null or empty data gives just the brackets.
            string output = "{\n\tdata :\n\t[";
            int length = this.data != null ? this.data.Length : 0;
            for (int i = 0; i < length; i++)
            {
                output += "\n\t\t" + data[i];
                if (i < (length - 1))
                {
                    output += ",";
                }
            }

            output += "\n\t]\n}";
            return output;
        }
    }
}
