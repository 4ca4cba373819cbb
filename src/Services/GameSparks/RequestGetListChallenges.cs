/*
 * Requests the list of challenges through the "Challenge_GetList" event. Call sends one attribute,
 * "lobbys", which carries the given string as it is. The callback and both error handlers go
 * straight to the base constructor, which gets 0 as its third argument.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetListChallenges : RequestBase<ResponseGetListChallenges>
    {
		#region PUBLIC_FUNCTIONS
		
		public RequestGetListChallenges(Action<ResponseGetListChallenges> callback, Action<ResponseGetListChallenges> RCErrorHandler = null, 
	    	Action<ResponseGetListChallenges> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
		    base("Challenge_GetList", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
	    {}

	    public static RequestGetListChallenges Call(Action<ResponseGetListChallenges> callback, string userId, string lobbys, Action<ResponseGetListChallenges> RCErrorHandler = null,
	    	Action<ResponseGetListChallenges> GSErrorHandler = null)
	    {
		    {
			    return new RequestGetListChallenges(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				    new GameSparksAttribute("lobbys", lobbys)
			    });
		    }
	    }
	    
	    #endregion
    }
}
