/*
 * Accepts a reply as valid when CheckResponse and CheckRC pass and script data is present. No data
 * is read from it, and ToString returns an empty string.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseStartCan : ResponseBase<ResponseStartCan>
    {
        public ResponseStartCan() : base("scriptData", true) { }

        /// <summary>
        /// FromDefault returns the instance unchanged, so a rejection alters nothing here.
        /// </summary>
        public override ResponseStartCan FromDefault() => this;

        public override ResponseStartCan FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            { 
                IsValid = true;

                return this;
            }

            return FromDefault();
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
