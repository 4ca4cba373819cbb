/*
 * Requests the shop items through the "Shop_GetItems" event, passing 600 as the base constructor's
 * third argument. Call takes no parameters beyond the callback and the two error handlers, and it
 * forwards an empty attribute array.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetPacks : RequestBase<ResponseGetPacks>
	{
		#region PUBLIC_FUNCTIONS
		
		public RequestGetPacks(Action<ResponseGetPacks> callback, Action<ResponseGetPacks> RCErrorHandler = null, 
			Action<ResponseGetPacks> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Shop_GetItems", callback, 600, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>())
		{}

		public static RequestGetPacks Call(Action<ResponseGetPacks> callback, Action<ResponseGetPacks> RCErrorHandler = null, 
			Action<ResponseGetPacks> GSErrorHandler = null)
		{
			return new RequestGetPacks(callback, RCErrorHandler, GSErrorHandler,Array.Empty<GameSparksAttribute>());
		}

		#endregion
	}
}
