/*
 * Fetches the boat configuration list with the "Boat_GetConfigList" event at a 60-unit call rate.
 * When a user id is known, a valid reply is reused from the cache until it is 60 units old, keyed
 * by event name and user id.
 */
using System;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
    public class RequestGetBoatConfigs : RequestBase<ResponseGetBoatConfigs>
    {
        public RequestGetBoatConfigs(Action<ResponseGetBoatConfigs> callback, Action<ResponseGetBoatConfigs> RCErrorHandler = null, Action<ResponseGetBoatConfigs> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Boat_GetConfigList", callback, 60.0f, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetBoatConfigs Call(Action<ResponseGetBoatConfigs> callback, Action<ResponseGetBoatConfigs> RCErrorHandler = null, Action<ResponseGetBoatConfigs> GSErrorHandler = null)
        {
            return new RequestGetBoatConfigs(callback, RCErrorHandler, GSErrorHandler);
        }
    }
}
