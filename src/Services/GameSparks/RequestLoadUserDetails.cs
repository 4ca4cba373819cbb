/*
 * Loads the account details with the GameSparks SDK's AccountDetailsRequest rather than a named
 * event, so the constructor itself stores the callback and error handlers and sends the request.
 * Replies are routed to _OnRequestCallback. Call only constructs an instance.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;

namespace Services.GameSparks
{

	public class RequestLoadUserDetails : RequestBase<ResponseLoadUserDetails>
	{
		/// <summary>
		/// The new modifier hides the base member of the same name, so code that reads it through
		/// this type gets 120.
		/// </summary>
		public new const float CallRateS = 120f;

		#region PUBLIC_FUNCTIONS

		public RequestLoadUserDetails(Action<ResponseLoadUserDetails> callback, 
			Action<ResponseLoadUserDetails> RCErrorHandler = null, Action<ResponseLoadUserDetails> GSErrorHandler = null)
		{
			// Turned off here, as in the other requests that send a GameSparks SDK request
			// directly.
			m_shouldCheckRCErrors	= false;
			m_callback				= callback;
			m_GSErrorHandler		= GSErrorHandler;
			m_RCErrorHandler		= RCErrorHandler;
			
			new AccountDetailsRequest().Send(_OnRequestCallback);
		}

	    public static RequestLoadUserDetails Call(Action<ResponseLoadUserDetails> callback, Action<ResponseLoadUserDetails> RCErrorHandler = null,
		    Action<ResponseLoadUserDetails> GSErrorHandler = null)
	    {
		    return new RequestLoadUserDetails(callback, RCErrorHandler, GSErrorHandler);
	    }

		#endregion
	}
}
