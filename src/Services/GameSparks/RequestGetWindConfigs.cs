/*
 * Requests the list of wind configurations through the "Wind_GetList" event, passing 60 as the
 * base constructor's third argument. Call sends no attributes and only forwards the callback and
 * the two error handlers.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetWindConfigs : RequestBase<ResponseGetWindConfigs>
    {
		#region PUBLIC_FUNCTIONS
		
		public RequestGetWindConfigs(Action<ResponseGetWindConfigs> callback, Action<ResponseGetWindConfigs> RCErrorHandler = null, 
	    	Action<ResponseGetWindConfigs> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("Wind_GetList", callback, 60, RCErrorHandler, GSErrorHandler, attributes)
	    {}

	    public static RequestGetWindConfigs Call(Action<ResponseGetWindConfigs> callback, Action<ResponseGetWindConfigs> RCErrorHandler = null, 
	    	Action<ResponseGetWindConfigs> GSErrorHandler = null)
	    {
		    {
			    return new RequestGetWindConfigs(callback, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>());
		    }
	    }
	    
	    #endregion
    }
}
