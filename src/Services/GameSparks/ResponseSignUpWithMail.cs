/*
 * Validates a sign-up reply by extracting its root dictionary from the event response and, when
 * asked, checking it with CheckRC. No fields are read from the reply.
 */
using GameSparks;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
	[System.Serializable]
	public class ResponseSignUpWithMail : ResponseBase<ResponseSignUpWithMail>
	{
        public ResponseSignUpWithMail() : base("scriptData", true) { }

        public override ResponseSignUpWithMail FromEventResponse(GSTypedResponse eventResponse)
        {
            // This override passes true, so the return code is checked on this path.
            return FromEventResponse(eventResponse, true);
        }

        private ResponseSignUpWithMail FromJsonDict(Dictionary<string, object> dictionary, bool shouldCheckRC)
        {
            // With shouldCheckRC false, any root counts as valid, including a null one from a
            // failed cast.
            if (shouldCheckRC && !CheckRC(dictionary))
            {
                return FromDefault();
            }
            IsValid = true;
            return this;
        }

        public ResponseSignUpWithMail FromEventResponse(GSTypedResponse eventResponse, bool shouldCheckRC)
        {
            if (!CheckResponse(eventResponse))
            {
                return this;
            }

            return FromJsonDict(_GetRootFromEventResponse(eventResponse) as Dictionary<string, object>, shouldCheckRC);
        }
	}
}
