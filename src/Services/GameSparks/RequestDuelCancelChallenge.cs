/*
 * Sends the "Duel_CancelChallenge" event with no attributes and a zero call rate. No reply is
 * cached, and the shared base routing delivers the result to the callback or to whichever error
 * handler applies.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestDuelCancelChallenge : RequestBase<ResponseDuelCancelChallenge>
    {
        public RequestDuelCancelChallenge(Action<ResponseDuelCancelChallenge> callback, Action<ResponseDuelCancelChallenge> RCErrorHandler = null, Action<ResponseDuelCancelChallenge> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Duel_CancelChallenge", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestDuelCancelChallenge Call(Action<ResponseDuelCancelChallenge> callback, Action<ResponseDuelCancelChallenge> RCErrorHandler = null, Action<ResponseDuelCancelChallenge> GSErrorHandler = null)
        {
            return new RequestDuelCancelChallenge(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
