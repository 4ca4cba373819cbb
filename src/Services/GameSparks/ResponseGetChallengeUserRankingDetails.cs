using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase wrapper which gets details about the rankings for a Raid challenge played by the player.
    /// </summary>
    [System.Serializable]
    public class ResponseGetChallengeUserRankingDetails : ResponseBase<ResponseGetChallengeUserRankingDetails>
    {
        /// <summary>
        /// Race info holder as well as the ranking for a Raid challenge.
        /// </summary>
        public struct Race
        {
            /// <summary>
            /// Score rank computed by the db after the race
            /// </summary>
            public int finalRank;

            /// <summary>
            /// Points gained by the player
            /// </summary>
            public float points;

            /// <summary>
            /// Credits gained by the player
            /// </summary>
            public int credits;

            /// <summary>
            /// Final distance reached by the player
            /// </summary>
            public float distance;

            /// <summary>
            /// Number of penalties received by the player
            /// </summary>
            public int nb_penalties;

            /// <summary>
            /// Whether finished
            /// </summary>
            public string finalState;

            /// <summary>
            /// The number of competitors in the race
            /// </summary>
            public int nbPlayers;

            /// <summary>
            /// Fills the instance with data from a dictionary containing GameSparks data.
            /// </summary>
            /// <param name="dict">Dictionary containing GameSparks data.</param>
            /// <returns>Current instance.</returns>
            public Race FromJsonDict(Dictionary<string, object> dict)
            {
                // A null entry yields one player, state "N", and a zero score; nbPlayers is 1 here
                // but 0 when that field fails to parse.
                if (dict == null)
                {
                    finalRank = 0;
                    points = 0f;
                    credits = 0;
                    distance = 0;
                    nb_penalties = 0;
                    finalState = "N";
                    nbPlayers = 1;
                    return this;
                }
                
                object objValue;
                if (!dict.TryGetValue("finalRank", out objValue) || objValue == null || !int.TryParse(objValue.ToString(), out finalRank))
                {
                    finalRank = 0;
                }

                // Points arrive as an integer in tenths: 153 gives 15.3; a fractional string fails
                // to parse and gives 0.
                int tmpPoints = 0;
                if (dict.TryGetValue("points", out objValue) && objValue != null && int.TryParse(objValue.ToString(), out tmpPoints))
                {
                    points = tmpPoints / 10f;
                }
                else
                {
                    points = 0f;
                }

                if (!dict.TryGetValue("credits", out objValue) || objValue == null || !int.TryParse(objValue.ToString(), out credits))
                {
                    credits = 0;
                }

                if (!dict.TryGetValue("distance", out objValue) || objValue == null || !float.TryParse(objValue.ToString(), out distance))
                {
                    distance = 0;
                }

                if (!dict.TryGetValue("nb_penalties", out objValue) || objValue == null || !int.TryParse(objValue.ToString(), out nb_penalties))
                {
                    nb_penalties = 0;
                }

                if (!dict.TryGetValue("nbPlayers", out objValue) || objValue == null || !int.TryParse(objValue.ToString(), out nbPlayers))
                {
                    nbPlayers = 0;
                }

                // "N" is the state used when finalState is missing.
                finalState = dict.TryGetValue("finalState", out objValue) && objValue != null ? objValue.ToString() : "N";
                objValue = null;
                return this;
            }

            public override string ToString()
            {
                return "{ finalRank : " + finalRank + ", points : " + points + ", credits : " + credits + ", distance : " + distance +
                    ", nb_penalties : " + nb_penalties + ", nbPlayers : " + nbPlayers + ", finalState : " + finalState + " }";
            }
        }

        public Race[] races;

        public ResponseGetChallengeUserRankingDetails()
          : base("scriptData", true)
        { }

        public override ResponseGetChallengeUserRankingDetails FromDefault()
        {
            races = new Race[0];
            return this;
        }

        public override ResponseGetChallengeUserRankingDetails FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A failed RC check returns without touching IsValid.
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }
            
            // An absent or empty races list is still a valid reply with no races.
            List<object> listRes = dictRoot.ContainsKey("races") ? dictRoot["races"] as List<object> : null;
            int count = listRes != null ? listRes.Count : 0;
            if (count == 0)
            {
                races = new Race[0];
                IsValid = true;
                return this;
            }

            races = new Race[count];
            int index = 0;
            // Each element is cast to a dictionary, so a non-object item throws.
            foreach (Dictionary<string, object> dict in listRes)
            {
                races[index++] = new Race().FromJsonDict(dict);
            }

            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            string output = "{\n\traces : [";
            int length = this.races != null ? this.races.Length : 0;
            for (int i = 0; i < length; i++)
            {
                output += "\n\t" + races[i].ToString();
                if (i < (length - 1))
                {
                    output += ",";
                }
            }

            output += "\n]}";
            return output;
        }
    }
}
