using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to notify that the user data changed and should be updated.
    /// </summary>
    [System.Serializable]
    public class ResponseChangeUserDetails : ResponseBase<ResponseChangeUserDetails>
    {
        /// <summary>
        /// Reads its payload from the "scriptData" part of the reply; the second base argument is
        /// passed as true, as in every other wrapper here.
        /// </summary>
        public ResponseChangeUserDetails()
          : base("scriptData", true)
        { }

        public override ResponseChangeUserDetails FromEventResponse(GSTypedResponse eventResponse)
        {
            // A failed response check leaves IsValid untouched, so callers must test IsValid
            // rather than rely on the returned instance.
            if (!CheckResponse(eventResponse))
            {
                return this;
            }

            // Valid as soon as the response check passes; no payload fields are read.
            IsValid = true;
            return this;
        }
    }
}
