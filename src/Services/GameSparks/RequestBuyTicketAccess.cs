/*
 * Sends the "Game_buyRace" event for one challenge with a zero call rate, so each purchase goes to
 * the server and its reply is not cached.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestBuyTicketAccess : RequestBase<ResponseBuyTicketAccess>
    {
        public RequestBuyTicketAccess(Action<ResponseBuyTicketAccess> callback, Action<ResponseBuyTicketAccess> RCErrorHandler = null, Action<ResponseBuyTicketAccess> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_buyRace", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// The challenge id is sent as the "challengeId" attribute, so its value is also part of
        /// the event key.
        /// </summary>
        public static RequestBuyTicketAccess Call(Action<ResponseBuyTicketAccess> callback, int challengeId, Action<ResponseBuyTicketAccess> RCErrorHandler = null, Action<ResponseBuyTicketAccess> GSErrorHandler = null)
        {
            return new RequestBuyTicketAccess(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("challengeId", challengeId));
        }
    }
}
