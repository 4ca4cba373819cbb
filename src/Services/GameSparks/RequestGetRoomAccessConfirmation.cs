/*
 * Asks the "Challenge_CheckAccess" event whether a password grants access to a challenge room.
 * Call puts the challenge id and the password into two attributes, "challengeId" and "password",
 * and passes them with the callback and error handlers to the base constructor.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetRoomAccessConfirmation : RequestBase<ResponseGetRoomAccessConfirmation>
	{

		#region PUBLIC_FUNCTIONS

		public RequestGetRoomAccessConfirmation(Action<ResponseGetRoomAccessConfirmation> callback, Action<ResponseGetRoomAccessConfirmation> RCErrorHandler = null, 
			Action<ResponseGetRoomAccessConfirmation> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("Challenge_CheckAccess", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		public static RequestGetRoomAccessConfirmation Call(Action<ResponseGetRoomAccessConfirmation> callback, int challengeId, string password, 
			Action<ResponseGetRoomAccessConfirmation> RCErrorHandler = null, Action<ResponseGetRoomAccessConfirmation> GSErrorHandler = null)
		{
			{
				// The password is forwarded exactly as given, and no check for null or empty
				// happens here.
				return new RequestGetRoomAccessConfirmation(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("challengeId", challengeId), new GameSparksAttribute("password", password)
				});
			}
		}

		#endregion
	}
}
