/*
 * Builds the Social_GetFriendableUsers request with no attributes. Call forwards the callback and
 * the optional handlers to the constructor.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestGetFriendableUsers : RequestBase<ResponseGetFriendableUsers>
    {
        /// <summary>
        /// Unlike most requests here, the float argument given to RequestBase is 1f * 60f, which
        /// evaluates to 60 rather than 0.
        /// </summary>
        public RequestGetFriendableUsers(Action<ResponseGetFriendableUsers> callback, Action<ResponseGetFriendableUsers> RCErrorHandler = null, Action<ResponseGetFriendableUsers> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Social_GetFriendableUsers", callback, 1f * 60f, RCErrorHandler, GSErrorHandler, attributes) { }

        public static RequestGetFriendableUsers Call(Action<ResponseGetFriendableUsers> callback, Action<ResponseGetFriendableUsers> RCErrorHandler = null, Action<ResponseGetFriendableUsers> GSErrorHandler = null)
        {
            return new RequestGetFriendableUsers(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
