/*
 * Builds the Can_Start request. Call sends one integer slotId attribute, and the constructor
 * forwards it with a zero float argument to RequestBase.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace Services.GameSparks
{
    public class RequestStartCan : RequestBase<ResponseStartCan>
    {                
        public RequestStartCan(Action<ResponseStartCan> callback, Action<ResponseStartCan> RCErrorHandler = null, Action<ResponseStartCan> GSErrorHandler = null, params GameSparksAttribute[] attributes) : base("Can_Start", callback, 0f, RCErrorHandler, GSErrorHandler, attributes) { }

        /// <summary>
        /// slotId is not range-checked here, so any int, including a negative one, is sent.
        /// </summary>
        public static RequestStartCan Call(Action<ResponseStartCan> callback, int slotId, Action<ResponseStartCan> RCErrorHandler = null, Action<ResponseStartCan> GSErrorHandler = null)
        {
            return new RequestStartCan(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("slotId", slotId));
        }
    }
}
