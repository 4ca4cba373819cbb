/*
 * Builds the User_GetHistory request with two paged Call overloads, one without a user id and one
 * with a userId attribute. The constructor passes 60f * 60f, which is 3600, as the float argument
 * to RequestBase.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestUserGetHistory : RequestBase<ResponseUserGetHistory>
    {
        public RequestUserGetHistory(Action<ResponseUserGetHistory> callback, Action<ResponseUserGetHistory> RCErrorHandler = null, Action<ResponseUserGetHistory> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_GetHistory", callback, 60f * 60f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// pageSize defaults to 50 and pageNumber to 1. The order here is size then number, the
        /// reverse of RequestGetFriendsList's pageNum, pageSize.
        /// </summary>
        public static RequestUserGetHistory Call(Action<ResponseUserGetHistory> callback, int pageSize = 50, int pageNumber = 1, Action<ResponseUserGetHistory> RCErrorHandler = null, Action<ResponseUserGetHistory> GSErrorHandler = null)
        {
            return new RequestUserGetHistory(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("pageSize", pageSize),
                new GameSparksAttribute("pageNumber", pageNumber));
        }

        /// <summary>
        /// A string second argument picks this overload. When only the callback is given, the
        /// overload above is chosen, since this one requires userId.
        /// </summary>
        public static RequestUserGetHistory Call(Action<ResponseUserGetHistory> callback, string userId, int pageSize = 50, int pageNumber = 1, Action<ResponseUserGetHistory> RCErrorHandler = null, Action<ResponseUserGetHistory> GSErrorHandler = null)
        {
            return new RequestUserGetHistory(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("userId", userId),
                new GameSparksAttribute("pageSize", pageSize),
                new GameSparksAttribute("pageNumber", pageNumber));
        }
    }
}
