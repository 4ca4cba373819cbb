/*
 * Builds the Social_GetConnectedFriendsCount request, which carries no attributes. Call only
 * forwards the callback and the optional error handlers to the constructor, which passes the name
 * and a zero float argument to RequestBase.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestGetConnectedFriendsCount : RequestBase<ResponseGetConnectedFriendsCount>
    {
        public RequestGetConnectedFriendsCount(Action<ResponseGetConnectedFriendsCount> callback, Action<ResponseGetConnectedFriendsCount> RCErrorHandler = null, Action<ResponseGetConnectedFriendsCount> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Social_GetConnectedFriendsCount", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// Both error handlers default to null, so a caller may supply just the callback.
        /// </summary>
        public static RequestGetConnectedFriendsCount Call(Action<ResponseGetConnectedFriendsCount> callback, Action<ResponseGetConnectedFriendsCount> RCErrorHandler = null, Action<ResponseGetConnectedFriendsCount> GSErrorHandler = null)
        {
            return new RequestGetConnectedFriendsCount(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
