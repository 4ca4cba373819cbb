/*
 * Requests a page of conversations through the "Social_GetConversations" event. Call packs the
 * user id, the page number and the page size into three attributes, under the keys "userId",
 * "pageNum" and "pageSize". The page size is 50 unless the caller gives another value.
 */
using System;
using GameSparks.Api.Responses;
using JetBrains.Annotations;

namespace Services.GameSparks
{
	public class RequestGetConversations : RequestBase<ResponseGetConversations>
	{

		#region PUBLIC_FUNCTIONS

		public RequestGetConversations(Action<ResponseGetConversations> callback, Action<ResponseGetConversations> RCErrorHandler = null, 
			Action<ResponseGetConversations> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_GetConversations", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		[PublicAPI]
		public static RequestGetConversations Call(Action<ResponseGetConversations> callback, string userId, int pageNumber, int pageSize = 50, Action<ResponseGetConversations> RCErrorHandler = null,
			Action<ResponseGetConversations> GSErrorHandler = null)
		{
			{
				// The page number goes through unchanged; nothing here clamps it or converts it
				// between zero-based and one-based counting.
				return new RequestGetConversations(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("userId", userId),
					new GameSparksAttribute("pageNum", pageNumber),
					new GameSparksAttribute("pageSize", pageSize),
				});
			}
		}

		#endregion
	}
}
