/*
 * Asks the "User_GetRaces" event for race details within one challenge. Call wraps the challenge
 * id in a single "challengeId" attribute and hands it, with the callback and both error handlers,
 * to the base constructor, which gets 0 as its third argument like most requests in this folder.
 */
using System;
using GameSparks.Api.Responses;

namespace Services.GameSparks
{
	public class RequestGetChallengeUserRankingDetails : RequestBase<ResponseGetChallengeUserRankingDetails>
	{

		#region PUBLIC_FUNCTIONS

		public RequestGetChallengeUserRankingDetails(Action<ResponseGetChallengeUserRankingDetails> callback, Action<ResponseGetChallengeUserRankingDetails> RCErrorHandler = null, 
			Action<ResponseGetChallengeUserRankingDetails> GSErrorHandler = null, params GameSparksAttribute[] attributes) :
			base("User_GetRaces", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{ }

		public static RequestGetChallengeUserRankingDetails Call(Action<ResponseGetChallengeUserRankingDetails> callback, int challengeId, Action<ResponseGetChallengeUserRankingDetails> RCErrorHandler = null,
			Action<ResponseGetChallengeUserRankingDetails> GSErrorHandler = null)
		{
			{
				return new RequestGetChallengeUserRankingDetails(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute[] {
					new GameSparksAttribute("challengeId", challengeId)
				});
			}
		}

		#endregion
	}
}
