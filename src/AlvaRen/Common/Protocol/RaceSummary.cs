/*
 * Describes a finished race as XML: a summary element holding an actors list of per-actor rankings
 * and a statistics element of race-wide records. Each record in RaceStatistics is paired with a
 * player id kept in PlayerIds at the position named by its index constant. For example, the holder
 * of BestMaxSpeedKnots sits at PlayerIds[2]. RaceSummarySerializer compresses this XML for
 * transport, and GetActorRankingById finds one actor's status, final rank and Elo state.
 */
using AlvaRen.Common.Config;
using AlvaRen.Common.Serialization;

namespace AlvaRen.Common.Protocol
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "summary")]
    public class RaceSummary
    {
        [System.Xml.Serialization.XmlArrayAttribute("actors")]
        [System.Xml.Serialization.XmlArrayItemAttribute("actor")]
        public ActorRanking[] ActorRankings;

        [System.Xml.Serialization.XmlElementAttribute("statistics")]
        public RaceStatistics Statistics;

        public class RaceStatistics
        {
            /// <summary>
            /// Positions in PlayerIds, one per record field; they must stay within the seven slots
            /// the constructor allocates.
            /// </summary>
            public const int MOST_PENALTIES_PLAYER_INDEX = 0;
            public const int SHORTEST_DISTANCE_PLAYER_INDEX = 1;
            public const int BEST_MAX_SPEED_PLAYER_INDEX = 2;
            public const int BEST_AVERAGE_SPEED_PLAYER_INDEX = 3;
            public const int MOST_GYBES_PLAYER_INDEX = 4;
            public const int BEST_START_PLAYER_INDEX = 5;
            public const int BEST_MAX_WIND_PLAYER_INDEX = 6;
            
            [System.Xml.Serialization.XmlAttributeAttribute("most_penalties")]
            public int MostPenalties;

            [System.Xml.Serialization.XmlAttributeAttribute("shortest_distance")]
            public float ShortestDistanceSailedNauticalMiles;

            [System.Xml.Serialization.XmlAttributeAttribute("best_max_speed")]
            public float BestMaxSpeedKnots;
            
            [System.Xml.Serialization.XmlAttributeAttribute("best_avg_speed")]
            public float BestAverageSpeedKnots;

            [System.Xml.Serialization.XmlAttributeAttribute("most_gybes")]
            public int MostGybes;

            [System.Xml.Serialization.XmlAttributeAttribute("best_start")]
            public float BestStartSeconds;

            [System.Xml.Serialization.XmlAttributeAttribute("best_wind")]
            public float BestMaxWindKnots;

            [System.Xml.Serialization.XmlArrayAttribute("player_ids")]
            public int[] PlayerIds;

            public RaceStatistics()
            {
                // One slot per index constant, each 0 until a player id is stored.
                PlayerIds = new int[7];
            }
        }

        public class ActorRanking
        {
            /// <summary>
            /// These are the codes that ToPlayerStatus handles; any other character is treated
            /// there as finished.
            /// </summary>
            public const char STATUS_FINISHED = 'F';
            public const char STATUS_DISQUALIFIED = 'Q';
            public const char STATUS_DID_NOT_FINISH = 'N';

            [System.Xml.Serialization.XmlAttributeAttribute("actor_id")]
            public int ActorID;
            [System.Xml.Serialization.XmlAttributeAttribute("status")]
            public char Status;
            [System.Xml.Serialization.XmlAttributeAttribute("ranks")]
            public string Ranks;

            [System.Xml.Serialization.XmlAttributeAttribute("finished_time")]
            public long FinishedRoomTimeMs;

            [System.Xml.Serialization.XmlAttributeAttribute("challenge_points")]
            public int ChallengePoints;

            [System.Xml.Serialization.XmlAttributeAttribute("elo_points")]
            public float EloPoints = -1;

            /// <summary>
            /// Ranks is a comma-separated list whose last entry is the final rank, so "4,2,1"
            /// yields 1. Null, empty or non-numeric text yields 0, because TryParse leaves 0 on
            /// failure.
            /// </summary>
            public int GetFinalRank()
            {
                int finalRank = 0;
                if (Ranks != null)
                {
                    string[] ranks = Ranks.Split(',');
                    if (ranks.Length > 0)
                        int.TryParse(ranks[ranks.Length - 1], out finalRank);
                }

                return finalRank;
            }

            /// <summary>
            /// EloPoints starts at -1, so this is true only once a value above -1 has been assigned
            /// or read from the elo_points attribute.
            /// </summary>
            public bool IsUpToDate()
            {
                return EloPoints > -1;
            }
        }

        /// <summary>
        /// Scans in order and returns the first ranking with a matching ActorID. Returns null when
        /// none matches or ActorRankings is null.
        /// </summary>
        public ActorRanking GetActorRankingById(int actorId)
        {
            if (ActorRankings != null)
                foreach (ActorRanking ranking in ActorRankings)
                    if (ranking.ActorID == actorId)
                        return ranking;

            return null;
        }
    }
}
