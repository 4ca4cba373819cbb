using System;
using GameSparks.Api.Responses;
using JetBrains.Annotations;

namespace Services.GameSparks
{
    /// <summary>
    /// Sends a message to another player. The other should be a friend.
    /// </summary>
	public class RequestSendConversationMessage : RequestBase<ResponseSendConversationMessage>
	{

		#region PUBLIC_FUNCTIONS

		/// <summary>
		/// Sends the "Social_SendFriendMessage" event with a cache time of 0.
		/// </summary>
		public RequestSendConversationMessage(Action<ResponseSendConversationMessage> callback, Action<ResponseSendConversationMessage> RCErrorHandler = null, 
			Action<ResponseSendConversationMessage> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_SendFriendMessage", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

	    /// <summary>
	    /// Sends a message to another player. The other should be a friend.
	    /// </summary>
	    /// <param name="userId">The other player's id.</param>
	    /// <param name="message">Message to send.</param>
		[PublicAPI]
		public static RequestSendConversationMessage Call(Action<ResponseSendConversationMessage> callback, string userId, string message, Action<ResponseSendConversationMessage> RCErrorHandler = null,
			Action<ResponseSendConversationMessage> GSErrorHandler = null)
		{
			{
				// The recipient goes out under the key "friendId".
				return new RequestSendConversationMessage(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("friendId", userId), new GameSparksAttribute("message", message)
				});
			}
		}

		#endregion
	}
}
