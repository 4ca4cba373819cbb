/*
 * Sends the "Duel_DeclineChallenge" event with a zero call rate, so replies are never cached. The
 * result is routed by the shared base handling.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestDuelDeclineChallenge : RequestBase<ResponseDuelDeclineChallenge>
    {
        public RequestDuelDeclineChallenge(Action<ResponseDuelDeclineChallenge> callback, Action<ResponseDuelDeclineChallenge> RCErrorHandler = null, Action<ResponseDuelDeclineChallenge> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Duel_DeclineChallenge", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// The bool goes out as the "auto" event attribute, and its text form also becomes part of
        /// the event key.
        /// </summary>
        public static RequestDuelDeclineChallenge Call(Action<ResponseDuelDeclineChallenge> callback, bool auto, Action<ResponseDuelDeclineChallenge> RCErrorHandler = null, Action<ResponseDuelDeclineChallenge> GSErrorHandler = null)
        {
            return new RequestDuelDeclineChallenge(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("auto", auto));
        }
    }
}
