/*
 * Byte codes for game server events. The values are sparse (0, 2, then 111 upward), and 131 sits
 * among them out of numeric order, so check any new value against every existing one.
 */
using AlvaRen.Common.Maths;
using ExitGames.Client.Photon;

namespace AlvaRen.Common.Protocol
{
    using Common;

    /// <summary>Codes of the events exchanged with the game server.</summary>
    public enum EventCodes : byte
    {
        
        BoatAction = 0,

        RequestLevelConfigXML = 2,

        BoatStateUpdate = 111,

        RankingUpdate = 131,

        LevelConfigXMLResponse = 113,

        RaceSummaryUpdate = 114,

        PersonalSummaryUpdate = 115,

        NicknamesUpdate = 117,

        BoatModsUpdate = 119,

        ForceRaceStart = 120,
        
        KickStart = 121,

    }
}
