/*
 * Requests the user's "MnaInfos" data through the "User_GetMnaInfos" event. Call takes only the
 * callback and the two error handlers and sends no attributes. Like most requests in this folder,
 * it passes 0 as the base constructor's third argument.
 */
using System;
using GameSparks.Api.Responses;
using Services;

namespace Services.GameSparks
{
	public class RequestGetUserMnaInfos : RequestBase<ResponseGetUserMnaInfos>
    {

        #region PUBLIC_FUNCTIONS

        public RequestGetUserMnaInfos(Action<ResponseGetUserMnaInfos> callback, Action<ResponseGetUserMnaInfos> RCErrorHandler = null, 
	        Action<ResponseGetUserMnaInfos> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
	        base("User_GetMnaInfos", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    public static RequestGetUserMnaInfos Call(Action<ResponseGetUserMnaInfos> callback, Action<ResponseGetUserMnaInfos> RCErrorHandler = null,
		    Action<ResponseGetUserMnaInfos> GSErrorHandler = null)
	    {
		    {
			    return new RequestGetUserMnaInfos(callback, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>());
		    }
	    }

        #endregion
    }
}
