using System;
using GameSparks.Api.Responses;
using UnityEngine;

namespace Services.GameSparks
{

	/// <summary>
	/// Sets up a request to the server to send a chat message in a challenge.
	/// </summary>
	public class RequestSendChatMessage : RequestBase<ResponseSendChatMessage>
	{
		#region PUBLIC_FUNCTIONS

		/// <summary>
		/// Initializes a new instance of the <see cref="RequestSendChatMessage"/> class.
		/// </summary>
		/// <param name="callback">Called when the request is done.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes of the request, should be left empty since it is filled by RequestManager.</param>
		public RequestSendChatMessage(Action<ResponseSendChatMessage> callback, Action<ResponseSendChatMessage> RCErrorHandler = null, 
				Action<ResponseSendChatMessage> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Game_SendChatMessage", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		/// <summary>
		/// The early way of doing requests, not to be used anymore.
		/// <para>We have to use the <see cref="RequestManager"/> to send requests.</para>
		/// <para>Example : RequestManager.EnqueueRequest(new RequestSendChatMessage(callback, challengeId, localizationTag, message, isPrivate ,actorId));</para>
		/// </summary>
		/// <param name="callback">Called when the request is done.</param>
		/// <param name="challengeId">Challenge identifier.</param>
		/// <param name="serverRoomName">The name of the room the user is in</param>
		/// <param name="localizationTag">Tag used to localize the message</param>
		/// <param name="actorId">Photon actorId of the message origin</param>
		/// <param name="isPrivate">Pivate message</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		public static RequestSendChatMessage Call(Action<ResponseSendChatMessage> callback, int challengeId, string serverRoomName, string localizationTag, int actorId,
				bool isPrivate, Action<ResponseSendChatMessage> RCErrorHandler = null, Action<ResponseSendChatMessage> GSErrorHandler = null)
		{
			// With no localization tag this returns null and sends nothing.
			if(string.IsNullOrEmpty(localizationTag)) return null;
			return new RequestSendChatMessage(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
				new GameSparksAttribute("challengeId", challengeId),
				new GameSparksAttribute("serverRoomName", serverRoomName),
				new GameSparksAttribute("localizationTag", localizationTag),
				new GameSparksAttribute("actorId", actorId),
				new GameSparksAttribute("isPrivate", isPrivate ? 1 : 0)
			});
		}

		#endregion
	}
}
