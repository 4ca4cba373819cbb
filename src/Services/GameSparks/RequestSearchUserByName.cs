/*
 * Builds the Social_SearchUsers request. Call sends the search text under the attribute name
 * displayName together with a limit, through RequestBase with a zero float argument.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestSearchUserByName : RequestBase<ResponseSearchUserByName>
    {
        public RequestSearchUserByName(Action<ResponseSearchUserByName> callback, Action<ResponseSearchUserByName> RCErrorHandler = null, Action<ResponseSearchUserByName> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Social_SearchUsers", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// limit defaults to 50. Because it comes before the error handlers, a caller who gives a
        /// handler positionally must also pass limit, or else use named arguments.
        /// </summary>
        public static RequestSearchUserByName Call(Action<ResponseSearchUserByName> callback, string nameToSearch, int limit = 50, Action<ResponseSearchUserByName> RCErrorHandler = null, Action<ResponseSearchUserByName> GSErrorHandler = null)
        {
            return new RequestSearchUserByName(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("displayName", nameToSearch),
                new GameSparksAttribute("limit", limit));
        }
    }
}
