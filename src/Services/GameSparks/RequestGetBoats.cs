/*
 * Fetches the player's boats with the "User_GetBoats" event. Because the call rate is zero, each
 * call reaches the server, and any cached entry under its key is removed.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestGetBoats : RequestBase<ResponseGetBoats>
    {
        public RequestGetBoats(Action<ResponseGetBoats> callback, Action<ResponseGetBoats> RCErrorHandler = null, Action<ResponseGetBoats> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("User_GetBoats", callback, 0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetBoats Call(Action<ResponseGetBoats> callback, Action<ResponseGetBoats> RCErrorHandler = null, Action<ResponseGetBoats> GSErrorHandler = null)
        {
            return new RequestGetBoats(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
