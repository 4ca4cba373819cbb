using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to challenge a player to race a Raid challenge with them.
    /// </summary>
    public class ResponseDuelChallengePlayer : ResponseBase<ResponseDuelChallengePlayer>
    {
        /// <summary>
        /// Id of the Raid challenge which was sent to the player challenged.
        /// </summary>
        public int    challengeId;

        /// <summary>
        /// Room identifier of the room created by the player to race the challenge. Useful to accept the challenge.
        /// </summary>
        public string roomId;

        public ResponseDuelChallengePlayer()
          : base("scriptData", true)
        { }

        public override ResponseDuelChallengePlayer FromDefault()
        {
            return this;
        }

        /// <summary>
        /// Valid only when the response check, the RC check and a non-null ScriptData all pass;
        /// otherwise the instance is returned with whatever fields it already had.
        /// </summary>
        public override ResponseDuelChallengePlayer FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
            {
                return FromDefault();
            }

            if (!CheckRC(eventResponse))
            {
                return FromDefault();
            }

            if (eventResponse.ScriptData != null)
            {
                // A missing challengeId becomes -1, so callers can tell an absent id from a real
                // one.
                challengeId = eventResponse.ScriptData.GetInt("challengeId") ?? -1;
                // roomId may be null when the key is absent, even though IsValid is still set.
                roomId = eventResponse.ScriptData.GetString("roomId");
                IsValid = true;
                return this;
            }

            return FromDefault();
        }

        public override string ToString()
        {
            return "ResponseDuelChallengePlayer";
        }
    }
}
