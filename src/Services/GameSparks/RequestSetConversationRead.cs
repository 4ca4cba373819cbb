using System;
using GameSparks.Api.Responses;
using JetBrains.Annotations;
using Services;

namespace Services.GameSparks
{
    /// <summary>
    /// Mark all messages in the specified conversation as read.
    /// </summary>
	public class RequestSetConversationRead : RequestBase<ResponseSetConversationRead>
	{

		#region PUBLIC_FUNCTIONS

		/// <summary>
		/// Sends the "Social_SetFriendMessagesRead" event with a cache time of 0.
		/// </summary>
		public RequestSetConversationRead(Action<ResponseSetConversationRead> callback, Action<ResponseSetConversationRead> RCErrorHandler = null, 
			Action<ResponseSetConversationRead> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_SetFriendMessagesRead", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

	    /// <summary>
	    /// Mark all messages in the specified conversation as read.
	    /// </summary>
	    /// <param name="userId">The conversation with this player will be marked as read.</param>
		[PublicAPI]
		public static RequestSetConversationRead Call(Action<ResponseSetConversationRead> callback, string userId, Action<ResponseSetConversationRead> RCErrorHandler = null,
			Action<ResponseSetConversationRead> GSErrorHandler = null)
		{
			{
				// The other player goes out under the key "friendId".
				return new RequestSetConversationRead(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("friendId", userId)
				});
			}
		}

		#endregion
	}
}
