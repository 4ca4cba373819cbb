/*
 * Selects a logo or a colour for a boat. Unlike the other requests here, the event name is a
 * constructor parameter, and Call chooses it from the decoration type together with the attribute
 * key that carries the decoration id. Call returns a bool and does not return the request it
 * builds.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
    public class RequestSelectDecoration : RequestBase<ResponseSelectDecoration>
    {
	    public RequestSelectDecoration(string eventName, Action<ResponseSelectDecoration> callback, Action<ResponseSelectDecoration> RCErrorHandler = null, 
		    Action<ResponseSelectDecoration> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base(eventName, callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    { }

	    /// <summary>
	    /// Returns true once a request has been constructed, and returns false without building one
	    /// when no event matches the type.
	    /// </summary>
	    public static bool Call(Action<ResponseSelectDecoration> callback, int boatId, string decorationId, BoatsDecorationsManager.DecorationType decorationType,
		    Action<ResponseSelectDecoration> RCErrorHandler = null,
		    Action<ResponseSelectDecoration> GSErrorHandler = null)
	    {
		    string eventName = null;
		    string decorationKey = null;

		    // Logo maps to "Boat_SelectLogo" with "logoId", and Color maps to "Boat_SelectColor"
		    // with "colorId". Any other type leaves both values null.
		    if (decorationType == BoatsDecorationsManager.DecorationType.Logo)
		    {
			    eventName = "Boat_SelectLogo";
			    decorationKey = "logoId";
		    }
		    else if (decorationType == BoatsDecorationsManager.DecorationType.Color)
		    {
			    eventName = "Boat_SelectColor";
			    decorationKey = "colorId";
		    }

		    if (string.IsNullOrEmpty(eventName) || string.IsNullOrEmpty(decorationKey))
		    {
			    return false;
		    }

		    // The instance is discarded, so the caller only learns the result through the callback
		    // or the error handlers.
		    new RequestSelectDecoration(eventName, callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
			    new GameSparksAttribute("boatId", boatId), new GameSparksAttribute(decorationKey, decorationId)
		    });

		    return true;
	    }
    }
}
