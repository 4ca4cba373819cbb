/*
 * Fetches the entries of one challenge leaderboard by sending a GameSparks
 * LeaderboardsEntriesRequest directly, instead of passing a named event to the base constructor.
 * Both constructors only work out a leaderboard short code and an optional player id, then hand
 * them to _Init. _Init stores the callback and error handlers, sends the request and routes the
 * reply to _OnRequestCallback. The static Call overloads just construct an instance, so building
 * one is what sends it.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using System;
using System.Collections.Generic;


namespace Services.GameSparks
{
	public class RequestGetChallengeUserRanking : RequestBase<ResponseGetChallengeUserRanking>
	{

		#region PUBLIC_FUNCTIONS

		public RequestGetChallengeUserRanking(Action<ResponseGetChallengeUserRanking> callback, int challengeId, string userId = null, string country = null, bool isMatch = false,
			Action<ResponseGetChallengeUserRanking> RCErrorHandler = null, Action<ResponseGetChallengeUserRanking> GSErrorHandler = null)
		{

			// The plain challenge board is the default; for example, challengeId 12 gives
			// "LDB_Challenge.challengeId.12".
			string shortCode = string.Format("LDB_Challenge.challengeId.{0}", challengeId);

			// isMatch is checked first, so a country passed together with isMatch is ignored.
			if (isMatch)
			{
				shortCode = string.Format("LDB_Challenge_match.challengeId.{0}", challengeId);
			}
			else if (!string.IsNullOrEmpty(country))
			{
				// The format arguments are swapped: challengeId 12 and country "FR" give
				// "LDB_Challenge_country.challengeId.12.cntry.FR". A null or empty country keeps
				// the default code.
				shortCode = string.Format("LDB_Challenge_country.challengeId.{1}.cntry.{0}", country, challengeId);
			}

			_Init(callback, RCErrorHandler, GSErrorHandler, shortCode, userId);
		}

		public RequestGetChallengeUserRanking(Action<ResponseGetChallengeUserRanking> callback, Action<ResponseGetChallengeUserRanking> RCErrorHandler = null, Action<ResponseGetChallengeUserRanking> GSErrorHandler = null, params GameSparksAttribute[] attributes)
		{

			string leaderboardShortCode = string.Empty;
			string userId = null;

			// A null attributes array counts as empty. Unknown keys are skipped, and a repeated
			// key keeps its last value. Without a "leaderboardShortCode" attribute the short code
			// stays an empty string.
			var count = attributes != null ? attributes.Length : 0;
			for (var i = 0; i < count; ++i)
			{
				var gsAttribute = attributes[i];

				if (gsAttribute.Key == "leaderboardShortCode")
				{
					leaderboardShortCode = gsAttribute.ValueString;
				}
				else if (gsAttribute.Key == "userId")
				{
					userId = gsAttribute.ValueString;
				}
			}

			_Init(callback, RCErrorHandler, GSErrorHandler, leaderboardShortCode, userId);
		}

		void _Init(Action<ResponseGetChallengeUserRanking> callback, Action<ResponseGetChallengeUserRanking> RCErrorHandler, Action<ResponseGetChallengeUserRanking> GSErrorHandler, string leaderboardShortCode, 
			string userId)
		{

			Debug.LogWarningFormat("Calling for leaderboard : {0}".ColorTo("f2ad24"), leaderboardShortCode);

			// The short code also becomes m_reponseJSONDictRoot, the same string the request uses
			// as its only leaderboard.
			m_shouldCheckRCErrors	= false;
			m_reponseJSONDictRoot	= leaderboardShortCode;
			m_callback				= callback;
			m_GSErrorHandler		= GSErrorHandler;
			m_RCErrorHandler		= RCErrorHandler;


			var request = new LeaderboardsEntriesRequest()
				.SetLeaderboards(new List<string>() { leaderboardShortCode });

			// The player filter is set only for a non-empty id; a null or empty id leaves the
			// request without a player.
			if (userId != null && userId.Length > 0)
			{
				request.SetPlayer(userId);
			}

			request.Send(_OnRequestCallback);
		}

		public static RequestGetChallengeUserRanking Call(Action<ResponseGetChallengeUserRanking> callback, int challengeId, string userId = null, string country = null, bool isMatch = false,
			Action<ResponseGetChallengeUserRanking> RCErrorHandler = null, Action<ResponseGetChallengeUserRanking> GSErrorHandler = null)
		{
			return new RequestGetChallengeUserRanking(callback, challengeId, userId, country, isMatch, RCErrorHandler, GSErrorHandler);
		}

		public static RequestGetChallengeUserRanking Call(Action<ResponseGetChallengeUserRanking> callback, Action<ResponseGetChallengeUserRanking> RCErrorHandler = null, 
			Action<ResponseGetChallengeUserRanking> GSErrorHandler = null, params GameSparksAttribute[] attributes)
		{
			return new RequestGetChallengeUserRanking(callback, RCErrorHandler, GSErrorHandler, attributes);
		}

		#endregion
	}
}
