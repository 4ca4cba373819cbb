/*
 * Validates the reply to declining a Raid challenge. It becomes valid only when CheckResponse and
 * CheckRC both pass and the reply carries script data, whose fields are never read.
 */
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to decline a Raid challenge received from a player.
    /// </summary>
    public class ResponseDuelDeclineChallenge : ResponseBase<ResponseDuelDeclineChallenge>
    {
        public ResponseDuelDeclineChallenge()
          : base("scriptData", true)
        { }

        public override ResponseDuelDeclineChallenge FromDefault()
        {
            return this;
        }

        public override ResponseDuelDeclineChallenge FromEventResponse(GSTypedResponse eventResponse)
        {
            // The checks run in this order, and the first failure returns through FromDefault,
            // which changes no field, so IsValid keeps its earlier value.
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
                IsValid = true;
                return this;
            }

            return FromDefault();
        }

        public override string ToString()
        {
            return "ResponseDuelDeclineChallenge";
        }
    }
}
