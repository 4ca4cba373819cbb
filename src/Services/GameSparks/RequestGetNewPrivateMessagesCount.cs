/*
 * Asks the "Social_GetNewMessagesCount" event for the number of new private messages. The request
 * carries no parameters, so Call forwards an empty attribute array along with the callback and
 * error handlers. Like most requests here, it passes 0 as the base constructor's third argument.
 */
using System;
using GameSparks.Api.Responses;
using JetBrains.Annotations;

namespace Services.GameSparks
{
	public class RequestGetNewPrivateMessagesCount : RequestBase<ResponseGetNewPrivateMessagesCount>
	{

		#region PUBLIC_FUNCTIONS

		public RequestGetNewPrivateMessagesCount(Action<ResponseGetNewPrivateMessagesCount> callback, Action<ResponseGetNewPrivateMessagesCount> RCErrorHandler = null, 
			Action<ResponseGetNewPrivateMessagesCount> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_GetNewMessagesCount", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		public static RequestGetNewPrivateMessagesCount Call(Action<ResponseGetNewPrivateMessagesCount> callback, Action<ResponseGetNewPrivateMessagesCount> RCErrorHandler = null, 
			Action<ResponseGetNewPrivateMessagesCount> GSErrorHandler = null)
		{
			{
				return new RequestGetNewPrivateMessagesCount(callback, RCErrorHandler, GSErrorHandler, System.Array.Empty<GameSparksAttribute>());
			}
		}

		#endregion
	}
}
