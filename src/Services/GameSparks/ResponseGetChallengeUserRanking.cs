/*
 * Reads the player's Raid challenge rankings, one Data entry per array element, from a root that
 * is a JSON list rather than a dictionary. Each Data fills itself from one dictionary. Missing,
 * null or unparseable fields fall back to zero, false, null or -1, two averages are scaled down by
 * ten, and the score date is turned into seconds. Any non-null list, empty or not, makes the
 * response valid.
 */
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase wrapper which gets the rankings for Raid challenges played by the player.
    /// </summary>
    [System.Serializable]
    public class ResponseGetChallengeUserRanking : ResponseBase<ResponseGetChallengeUserRanking>
    {
        /// <summary>
        /// Ranking holder for a Raid challenge
        /// </summary>
        [System.Serializable]
        public struct Data
        {
            /// <summary>
            /// User identifier
            /// </summary>
            public string userId;

            /// <summary>
            /// Total points in last race
            /// </summary>
            public float points;

            /// <summary>
            /// Total points overall
            /// </summary>
            public float overallAvg;

            /// <summary>
            /// Victory ratio
            /// </summary>
            public float winRatio;

            /// <summary>
            /// Raid challenge identifier
            /// </summary>
            public int challengeId;

            /// <summary>
            /// User country code
            /// </summary>
            public string country;

            /// <summary>
            /// User name
            /// </summary>
            public string userName;

            /// <summary>
            /// Certification status
            /// </summary>
            public bool isCertified;

            /// <summary>
            /// Rank in competitors
            /// </summary>
            public int rank;

            /// <summary>
            /// Number of races in category done
            /// </summary>
            public int nbRaces;

            /// <summary>
            /// UTC timestamp in seconds of the score save date
            /// </summary>
            public long scoreDate;

            /// <summary>
            /// City text as sent by the server, or null when absent.
            /// </summary>
            public string city;

            /// <summary>
            /// Max speed
            /// </summary>
            public float max;

            /// <summary>
            /// Promotions
            /// </summary>
            public int last;

            /// <summary>
            /// Category evolution of average points since last race
            /// </summary>
            public int lastPoints;

            /// <summary>
            /// XP
            /// </summary>
            public int xp;

            /// <summary>
            /// Sex
            /// </summary>
            public string sex;

            /// <summary>
            /// Resets all fields and sets challengeId to -1, the same value FromJsonDict gives a
            /// missing or unparseable "challengeId".
            /// </summary>
            public Data FromDefault()
            {
                userId        = null;
                points        = 0f;
                overallAvg    = 0f;
                winRatio      = 0f;
                challengeId   = -1;
                country       = null;
                userName      = null;
                isCertified   = false;
                rank          = 0;
                nbRaces       = 0;
                scoreDate     = 0;
                city          = null;
                max           = 0f;
                last          = 0;
                lastPoints    = 0;
                xp            = 0;
                sex           = null;
                return this;
            }

            /// <summary>
            /// Data from JSON dictionary
            /// </summary>
            public Data FromJsonDict(Dictionary<string, object> dict)
            {
                // Data is a struct, so this fills and returns a copy, and FromJsonList stores the
                // returned value for each element.
                if (dict == null)
                {
                    return FromDefault();
                }
                
                object temp;
                // userId and userName stay null, not empty, when their keys are missing.
                userId = dict.TryGetValue("userId", out temp) && temp != null ? temp.ToString() : null;
                // points is kept unscaled, unlike overallAvg and winRatio.
                if (!dict.TryGetValue("points", out temp) || temp == null || !float.TryParse(temp.ToString(), out points))
                {
                    points = 0f;
                }

                if (!dict.TryGetValue("overallAvg", out temp) || temp == null || !float.TryParse(temp.ToString(), out overallAvg))
                {
                    overallAvg = 0f;
                }
                // Example: 125 from the server becomes 12.5, and a missing value stays 0.
                overallAvg /= 10;

                if (!dict.TryGetValue("winRatio", out temp) || temp == null || !float.TryParse(temp.ToString(), out winRatio))
                {
                    winRatio = 0f;
                }
                // Same scaling: 7 becomes 0.7.
                winRatio /= 10;

                if (!dict.TryGetValue("max", out temp) || temp == null || !float.TryParse(temp.ToString(), out max))
                {
                    max = 0f;
                }

                // A missing or unparseable id becomes -1.
                if (!dict.TryGetValue("challengeId", out temp) || temp == null || !int.TryParse(temp.ToString(), out challengeId))
                {
                    challengeId = -1;
                }

                // "cntry" is read first, and "country" is used only when "cntry" is missing or
                // empty.
                country = dict.TryGetValue("cntry", out temp) && temp != null ? temp.ToString() : null;

                if (string.IsNullOrEmpty(country))
                {
                    country = dict.TryGetValue("country", out temp) && temp != null ? temp.ToString() : null;
                }

                userName = dict.TryGetValue("userName", out temp) && temp != null ? temp.ToString() : null;
                // Accepts boolean text such as "True". When that yields false, the raw text "1"
                // also counts as certified, while "0" or "no" stay false.
                if (!dict.TryGetValue("isCertified", out temp) || temp == null || !bool.TryParse(temp.ToString(), out isCertified))
                {
                    isCertified = false;
                }
                
                if (!isCertified && dict.TryGetValue("isCertified", out temp) && temp != null)
                {
                    isCertified = temp.ToString() == "1" ? true : false;
                }

                sex = dict.TryGetValue("sex", out temp) && temp != null ? temp.ToString() : null;

                if (!dict.TryGetValue("rank", out temp) || temp == null || !int.TryParse(temp.ToString(), out rank))
                {
                    rank = 0;
                }

                // Falls back to the "totalRaces" key before giving 0, so either key can fill
                // nbRaces.
                if (!dict.TryGetValue("nbRaces", out temp) || temp == null || !int.TryParse(temp.ToString(), out nbRaces))
                {
                    if (!dict.TryGetValue("totalRaces", out temp) || temp == null || !int.TryParse(temp.ToString(), out nbRaces))
                    {
                        nbRaces = 0;
                    }
                }

                double temp3;
                // Parsed as a double, then the double's text is parsed as a long and
                // integer-divided by 1000 into seconds: 1500000000123 becomes 1500000000. A
                // fractional value such as 1.5 fails the long parse and gives 0, as does a missing
                // value.
                if (dict.TryGetValue("scoreDate", out temp) && temp != null && double.TryParse(temp.ToString(), out temp3))
                {
                    if (long.TryParse(temp3.ToString(), out scoreDate))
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

                int temp2;
                // last, lastPoints and xp are each parsed through temp2, so each is 0 whenever its
                // own key is missing or unparseable, whatever earlier fields held.
                if (dict.TryGetValue("last", out temp) && temp != null && int.TryParse(temp.ToString(), out temp2))
                {
                    last = temp2;
                }
                else
                {
                    last = 0;
                }

                if (dict.TryGetValue("lastPoints", out temp) && temp != null && int.TryParse(temp.ToString(), out temp2))
                {
                    lastPoints = temp2;
                }
                else
                {
                    lastPoints = 0;
                }

                if (dict.TryGetValue("xp", out temp) && temp != null && int.TryParse(temp.ToString(), out temp2))
                {
                    xp = temp2;
                }
                else
                {
                    xp = 0;
                }

                city = dict.TryGetValue("city", out temp) && temp != null ? temp.ToString() : null;

                temp = null;
                return this;
            }
        }

        /// <summary>
        /// Rankings for Raid challenges.
        /// </summary>
        public Data[] data;

        public ResponseGetChallengeUserRanking()
          : base("scriptData", true)
        { }

        /// <summary>
        /// Leaves an empty array rather than null, so ToString and readers of data.Length see zero
        /// entries.
        /// </summary>
        public override ResponseGetChallengeUserRanking FromDefault()
        {
            data = new Data[0];
            return this;
        }

        /// <summary>
        /// Unlike the dictionary-based responses, this reads a root that is itself the list of
        /// rankings, and it performs no return-code check.
        /// </summary>
        public override ResponseGetChallengeUserRanking FromJsonList(List<object> listRoot)
        {
            // A null root gives an empty data array without setting IsValid.
            if (listRoot == null)
            {
                return FromDefault();
            }

            int count = listRoot.Count;
            data = new Data[count];
            for (int i = 0; i < count; i++)
            {
                // An element that is not a dictionary becomes null through as, and
                // Data.FromJsonDict then returns all defaults with challengeId -1, so the array
                // has one entry per list element.
                data[i] = new Data().FromJsonDict(listRoot[i] as Dictionary<string, object>);
            }

            // Set even for an empty list; only a null list leaves IsValid unset.
            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            // Prints only the first ranking; an empty or null array gives "{ }".
            if (this.data == null || this.data.Length == 0)
            {
                return "{ }";
            }

            // This local copy of the first entry shadows the data field, and later entries are not
            // shown.
            Data data = this.data[0];
            return "{ userId : " + data.userId + ", points : " + data.points + ", scoreDate : " + data.scoreDate + ", challengeId : " + data.challengeId
              + ", country : " + data.country + ", userName : " + data.userName + ", rank : " + data.rank + " }";
        }
    }
}
