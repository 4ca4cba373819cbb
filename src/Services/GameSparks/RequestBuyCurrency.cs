/*
 * Sends the "Shop_BuyCan" event with a zero call rate, so every purchase goes to the server and is
 * never served from the cache.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestBuyCurrency : RequestBase<ResponseBuyCurrency>
    {
        public RequestBuyCurrency(Action<ResponseBuyCurrency> callback, Action<ResponseBuyCurrency> RCErrorHandler = null, Action<ResponseBuyCurrency> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Shop_BuyCan", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        /// <summary>
        /// The short code travels as the "code" event attribute and also becomes part of the event
        /// key.
        /// </summary>
        public static RequestBuyCurrency Call(Action<ResponseBuyCurrency> callback, string shortCode, Action<ResponseBuyCurrency> RCErrorHandler = null, Action<ResponseBuyCurrency> GSErrorHandler = null)
        {
            return new RequestBuyCurrency(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("code", shortCode));
        }
    }
}
