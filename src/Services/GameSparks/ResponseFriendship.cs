/*
 * Reads the action string from a friendship reply's script data. The reply is valid only after
 * CheckResponse and CheckRC both pass and script data is present.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseFriendship : ResponseBase<ResponseFriendship>
    {
        public string action;

        public ResponseFriendship() : base("scriptData", true) { }

        /// <summary>
        /// FromDefault returns the instance unchanged, so a rejected reply leaves action as it was.
        /// </summary>
        public override ResponseFriendship FromDefault()
        {
            return this;
        }

        public override ResponseFriendship FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            {
                action = eventResponse.ScriptData.GetString("action");

                IsValid = true;

                return this;
            }

            return FromDefault();
        }

        public override string ToString() => "ResponseFriendship";
    }
}
