/*
 * Opens a can through the "Can_Open" event. Call sends the pack id under the key "slotId" and the
 * price under "clientPrice". The callback and error handlers go unchanged to the base constructor,
 * which gets 0 as its third argument.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
    public class RequestOpenCan : RequestBase<ResponseOpenCan>
    {
	    #region PUBLIC_FUNCTIONS

	    public RequestOpenCan(Action<ResponseOpenCan> callback, Action<ResponseOpenCan> RCErrorHandler = null, 
		    Action<ResponseOpenCan> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("Can_Open", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    public static RequestOpenCan Call(Action<ResponseOpenCan> callback, int packId, int price, Action<ResponseOpenCan> RCErrorHandler = null,
		    Action<ResponseOpenCan> GSErrorHandler = null)
	    {
		    return new RequestOpenCan(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
			    new GameSparksAttribute("slotId", packId),
			    new GameSparksAttribute("clientPrice", price),
		    });
	    }

		#endregion
	}
}
