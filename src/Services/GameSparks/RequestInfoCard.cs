/*
 * Builds a request under the name User_GetInfos, although the class is called RequestInfoCard.
 * Call sends one userId attribute, and the constructor forwards it with a zero float argument to
 * RequestBase.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestInfoCard : RequestBase<ResponseInfoCard>
    {
        public RequestInfoCard(Action<ResponseInfoCard> callback, Action<ResponseInfoCard> RCErrorHandler = null, Action<ResponseInfoCard> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("User_GetInfos", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// userId is passed through unchanged, with no null or empty check.
        /// </summary>
        public static RequestInfoCard Call(Action<ResponseInfoCard> callback, string userId, Action<ResponseInfoCard> RCErrorHandler = null, Action<ResponseInfoCard> GSErrorHandler = null)
        {
            return new RequestInfoCard(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("userId", userId));
        }
    }
}
