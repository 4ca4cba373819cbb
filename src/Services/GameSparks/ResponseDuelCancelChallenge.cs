/*
 * Checks a cancel-challenge reply through three gates in order: the response itself, then its
 * return code, then whether script data is present. It marks the reply valid only when all three
 * pass.
 */
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to cancel a challenge sent to a player.
    /// </summary>
    public class ResponseDuelCancelChallenge : ResponseBase<ResponseDuelCancelChallenge>
    {
        public ResponseDuelCancelChallenge()
          : base("scriptData", true)
        { }

        public override ResponseDuelCancelChallenge FromDefault()
        {
            return this;
        }

        public override ResponseDuelCancelChallenge FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
            {
                // FromDefault here changes no field and returns this, so a failed check leaves
                // IsValid as it was.
                return FromDefault();
            }

            if (!CheckRC(eventResponse))
            {
                return FromDefault();
            }

            // The content of the script data is never read; only its presence makes the reply
            // valid.
            if (eventResponse.ScriptData != null)
            {
                IsValid = true;
                return this;
            }

            return FromDefault();
        }

        public override string ToString()
        {
            return "ResponseDuelCancelChallenge";
        }
    }
}
