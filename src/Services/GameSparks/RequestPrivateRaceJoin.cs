/*
 * Joins a private race through the "PrivateRace_Join" event. Call sends the access code as a
 * single "code" attribute. The callback and both error handlers go unchanged to the base
 * constructor, which gets 0 as its third argument, as with most requests here.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
    public class RequestPrivateRaceJoin : RequestBase<ResponsePrivateRaceJoin>
    {
	    #region PUBLIC_FUNCTIONS

	    public RequestPrivateRaceJoin(Action<ResponsePrivateRaceJoin> callback, Action<ResponsePrivateRaceJoin> RCErrorHandler = null, 
		    Action<ResponsePrivateRaceJoin> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("PrivateRace_Join", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    public static RequestPrivateRaceJoin Call(Action<ResponsePrivateRaceJoin> callback, string accessCode, Action<ResponsePrivateRaceJoin> RCErrorHandler = null,
		    Action<ResponsePrivateRaceJoin> GSErrorHandler = null)
	    {
		    return new RequestPrivateRaceJoin(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
			    new GameSparksAttribute("code", accessCode)
		    });
	    }

		#endregion
	}
}
