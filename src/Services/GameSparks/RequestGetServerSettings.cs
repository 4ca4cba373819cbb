/*
 * Fetches server settings through the "Game_GetServerSettings" event without any attributes. The
 * response type is ResponseServerSettings, with no "Get" in its name. Call forwards the callback
 * and both error handlers, and the base constructor gets 0 as its third argument.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
    public class RequestGetServerSettings : RequestBase<ResponseServerSettings>
    {
	    #region PUBLIC_FUNCTIONS
	    
        public RequestGetServerSettings(Action<ResponseServerSettings> callback, Action<ResponseServerSettings> RCErrorHandler = null, 
	        Action<ResponseServerSettings> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
	        base("Game_GetServerSettings", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    {}

        public static RequestGetServerSettings Call(Action<ResponseServerSettings> callback, Action<ResponseServerSettings> RCErrorHandler = null, 
	        Action<ResponseServerSettings> GSErrorHandler = null)
        {
	        return new RequestGetServerSettings(callback, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>());
        }

		#endregion
	}
}
