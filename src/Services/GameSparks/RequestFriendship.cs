/*
 * Builds the Social_Friendship request. Call pairs a target userId with an action string as
 * attributes and forwards them, the callback and the optional error handlers to RequestBase with a
 * zero float argument.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestFriendship : RequestBase<ResponseFriendship>
    {
        public RequestFriendship(Action<ResponseFriendship> callback, Action<ResponseFriendship> RCErrorHandler = null, Action<ResponseFriendship> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Social_Friendship", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// action is sent as free text, and no set of allowed values is enforced here.
        /// </summary>
        public static RequestFriendship Call(Action<ResponseFriendship> callback, string userId, string action, Action<ResponseFriendship> RCErrorHandler = null, Action<ResponseFriendship> GSErrorHandler = null)
        {
            return new RequestFriendship(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("userId", userId),
                new GameSparksAttribute("action", action));
        }
    }
}
