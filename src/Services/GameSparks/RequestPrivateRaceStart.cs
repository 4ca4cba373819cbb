/*
 * Starts a private race through the "PrivateRace_Start" event. Call sends the access code under
 * "code", the same key the join request uses, together with the chosen boat under "boatId". The
 * callback and error handlers go unchanged to the base constructor.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
    public class RequestPrivateRaceStart : RequestBase<ResponsePrivateRaceStart>
    {
	    #region PUBLIC_FUNCTIONS

	    public RequestPrivateRaceStart(Action<ResponsePrivateRaceStart> callback, Action<ResponsePrivateRaceStart> RCErrorHandler = null, 
		    Action<ResponsePrivateRaceStart> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("PrivateRace_Start", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    public static RequestPrivateRaceStart Call(Action<ResponsePrivateRaceStart> callback, string accessCode, int boatId, Action<ResponsePrivateRaceStart> RCErrorHandler = null,
		    Action<ResponsePrivateRaceStart> GSErrorHandler = null)
	    {
		    return new RequestPrivateRaceStart(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
			    new GameSparksAttribute("code", accessCode),
			    new GameSparksAttribute("boatId", boatId)
		    });
	    }

		#endregion
    }
}
