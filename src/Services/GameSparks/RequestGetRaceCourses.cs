/*
 * Requests the list of race courses through the "Meta_GetRaceCourses" event, passing 60 as the
 * base constructor's third argument where most requests here pass 0. Call sends no attributes and
 * only forwards the callback and error handlers.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{

    public class RequestGetRaceCourses : RequestBase<ResponseGetRaceCourses>
    {
	    #region PUBLIC_FUNCTIONS

	    public RequestGetRaceCourses(Action<ResponseGetRaceCourses> callback, Action<ResponseGetRaceCourses> RCErrorHandler = null, 
		    Action<ResponseGetRaceCourses> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("Meta_GetRaceCourses", callback, 60, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    public static RequestGetRaceCourses Call(Action<ResponseGetRaceCourses> callback, Action<ResponseGetRaceCourses> RCErrorHandler = null, 
		    Action<ResponseGetRaceCourses> GSErrorHandler = null)
	    {
		    return new RequestGetRaceCourses(callback, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>());
	    }

		#endregion

	}
}
