using System;
using GameSparks.Api.Responses;
using JetBrains.Annotations;

namespace Services.GameSparks
{
    /// <summary>
    /// Get all the messages for a specific conversation between you and another player. The other should be a friend.
    /// </summary>
	public class RequestGetConversation : RequestBase<ResponseGetConversation>
	{

		#region PUBLIC_FUNCTIONS

		/// <summary>
		/// Sends the "Social_GetFriendMessages" event with a cache time of 0.
		/// </summary>
		public RequestGetConversation(Action<ResponseGetConversation> callback, Action<ResponseGetConversation> RCErrorHandler = null, 
			Action<ResponseGetConversation> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Social_GetFriendMessages", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

	    /// <summary>
	    /// Get all the messages for a specific conversation between you and another player. The other should be a friend.
	    /// </summary>
	    /// <param name="userId">The other player's id.</param>
		[PublicAPI]
		public static RequestGetConversation Call(Action<ResponseGetConversation> callback, string userId, Action<ResponseGetConversation> RCErrorHandler = null,
			Action<ResponseGetConversation> GSErrorHandler = null)
		{
			{
				// The other player's id goes out under the key "friendId", not "userId".
				return new RequestGetConversation(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("friendId", userId)
				});
			}
		}

		#endregion
	}
}
