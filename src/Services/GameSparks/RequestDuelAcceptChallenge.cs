/*
 * Sends the "Duel_AcceptChallenge" event with no attributes and a zero call rate. Each accept
 * therefore reaches the server, and its reply goes through the shared error routing to the
 * callback or an error handler.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestDuelAcceptChallenge : RequestBase<ResponseDuelAcceptChallenge>
    {
        public RequestDuelAcceptChallenge(Action<ResponseDuelAcceptChallenge> callback, Action<ResponseDuelAcceptChallenge> RCErrorHandler = null, Action<ResponseDuelAcceptChallenge> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Duel_AcceptChallenge", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestDuelAcceptChallenge Call(Action<ResponseDuelAcceptChallenge> callback, Action<ResponseDuelAcceptChallenge> RCErrorHandler = null, Action<ResponseDuelAcceptChallenge> GSErrorHandler = null)
        {
            return new RequestDuelAcceptChallenge(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
