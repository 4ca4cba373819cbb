/*
 * Builds the Social_GetFriendsList request through RequestBase with a zero float argument. It
 * offers two paged Call overloads: one sends only pageNum and pageSize, and the other also names a
 * userId.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestGetFriendsList : RequestBase<ResponseGetFriendsList>
    {
        public RequestGetFriendsList(Action<ResponseGetFriendsList> callback, Action<ResponseGetFriendsList> RCErrorHandler = null, Action<ResponseGetFriendsList> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Social_GetFriendsList", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// Sends pageNum and pageSize as int attributes with no range check. For example, pageNum 2
        /// and pageSize 20 go out as those two numbers and nothing else.
        /// </summary>
        public static RequestGetFriendsList Call(Action<ResponseGetFriendsList> callback, int pageNum, int pageSize, Action<ResponseGetFriendsList> RCErrorHandler = null, Action<ResponseGetFriendsList> GSErrorHandler = null)
        {
            return new RequestGetFriendsList(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("pageNum", pageNum),
                new GameSparksAttribute("pageSize", pageSize));
        }

        /// <summary>
        /// Adds a userId attribute before the paging pair. A call whose second argument is a string
        /// resolves to this overload rather than the int-only one above.
        /// </summary>
        public static RequestGetFriendsList Call(Action<ResponseGetFriendsList> callback, string userId, int pageNum, int pageSize, Action<ResponseGetFriendsList> RCErrorHandler = null, Action<ResponseGetFriendsList> GSErrorHandler = null)
        {
            return new RequestGetFriendsList(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("userId", userId),
                new GameSparksAttribute("pageNum", pageNum),
                new GameSparksAttribute("pageSize", pageSize));
        }
    }
}
