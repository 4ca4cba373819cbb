/*
 * Requests the country list through the "Meta_GetCountries" event without any attributes. Most
 * requests in this folder pass 0 as the base constructor's third argument, but this one passes
 * 3600. Call forwards an empty attribute array.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{

	public class RequestGetCountries : RequestBase<ResponseGetCountries>
	{
		#region PUBLIC_FUNCTIONS

		public RequestGetCountries(Action<ResponseGetCountries> callback, Action<ResponseGetCountries> RCErrorHandler = null, 
			Action<ResponseGetCountries> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Meta_GetCountries", callback, 3600, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		public static RequestGetCountries Call(Action<ResponseGetCountries> callback, Action<ResponseGetCountries> RCErrorHandler = null, 
			Action<ResponseGetCountries> GSErrorHandler = null)
		{
			return new RequestGetCountries(callback, RCErrorHandler, GSErrorHandler, Array.Empty<GameSparksAttribute>());
		}

		#endregion

	}
}
