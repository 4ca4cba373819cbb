/*
 * Reads a leaderboard page with the SDK's LeaderboardDataRequest instead of a log event. One
 * constructor takes the short code, entry count and offset from attributes; the other builds the
 * leaderboard name from a challenge id, country and match flag. Both compute a cache key through
 * _ComputeCacheKey, which also sets the call rate, then either answer from the cache or send the
 * request. When an offset is given, one extra entry is requested so that the override of
 * _OnRequestCallback can fill in pagination before _OnResponse delivers the result.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestGetChallengeTopRanking : RequestBase<ResponseGetChallengeTopRanking>
    {
        /// <summary>
        /// Cache lifetime applied by _ComputeCacheKey whenever a user id is known.
        /// </summary>
        public const float CallRateS = 120f; // 2 min

        /// <summary>
        /// An offset of -1 means the request is not paged and no pagination data is produced.
        /// </summary>
        private int m_entryCount = -1;
        private int m_offset = -1;
        public RequestGetChallengeTopRanking(Action<ResponseGetChallengeTopRanking> callback, Action<ResponseGetChallengeTopRanking> RCErrorHandler = null, Action<ResponseGetChallengeTopRanking> GSErrorHandler = null, params GameSparksAttribute[] attributes)
        {
            m_eventName = "LeaderboardDataRequest";
            string leaderboardShortCode = string.Empty;
            // Twenty entries are used unless an "entryCount" attribute overrides the count.
            m_entryCount = 20;
            m_offset = -1;

            int attributesCount = attributes != null ? attributes.Length : 0;
            for (int i = 0; i < attributesCount; ++i)
            {
                GameSparksAttribute attribute = attributes[i];
                if (attribute.Key == "leaderboardShortCode")
                {
                    leaderboardShortCode = attribute.ValueString;
                }
                else if (attribute.Key == "entryCount")
                {
                    m_entryCount = attribute.ValueInt;
                }
                else if (attribute.Key == "offset")
                {
                    m_offset = attribute.ValueInt;
                }
                else
                {
                }
            }

            Debug.LogWarningFormat("Calling for leaderboard : {0}".ColorTo("f2ad24"), leaderboardShortCode);

            m_shouldCheckRCErrors = false;
            // Passes null instead of the base "scriptData" root to WithJSONDictRoot, and RC error
            // checks are off for leaderboard replies.
            m_reponseJSONDictRoot = null;
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;

            // The key includes the offset only for paged requests. For example, short code "LB",
            // 20 entries, offset 40 and user "u1" give "LeaderboardDataRequest_LB_20_40_u1".
            string cachedResponseKey = (m_offset > -1) ? _ComputeCacheKey(m_eventName, leaderboardShortCode, m_entryCount.ToString(), m_offset.ToString()) : _ComputeCacheKey(m_eventName, leaderboardShortCode, m_entryCount.ToString());
            ResponseGetChallengeTopRanking cachedResponse = null;
            // m_callRateS was set by _ComputeCacheKey on the line before, so this check uses
            // CallRateS or zero.
            if (TryGetFromCache(cachedResponseKey, m_callRateS, out cachedResponse))
            {
                _OnResponse(cachedResponse);
                return;
            }

            if (m_offset > -1)
            {
                LeaderboardDataRequest request = new LeaderboardDataRequest();
                // Asks for one row more than the page size; the extra row tells _OnRequestCallback
                // whether a next page exists.
                request.SetEntryCount(m_entryCount + 1);
                request.SetLeaderboardShortCode(leaderboardShortCode);
                request.SetOffset(m_offset);
                request.Send(_OnRequestCallback);
            }
            else
            {
                LeaderboardDataRequest request = new LeaderboardDataRequest();
                request.SetEntryCount(m_entryCount);
                request.SetLeaderboardShortCode(leaderboardShortCode);
                request.Send(_OnRequestCallback);
            }
        }

        public RequestGetChallengeTopRanking(Action<ResponseGetChallengeTopRanking> callback,
            int challengeId,
            string country = null, bool isMatch = false, int numMax = 20,
            Action<ResponseGetChallengeTopRanking> RCErrorHandler = null, Action<ResponseGetChallengeTopRanking> GSErrorHandler = null,
            params GameSparksAttribute[] attributes)
        {
            // Only an "offset" attribute is read here; the leaderboard comes from the challenge
            // arguments instead.
            m_entryCount = numMax;
            m_offset = -1;

            Debug.LogWarning("RequestGetChallengeTopRanking : country: " + country);
            m_eventName = "LeaderboardDataRequest";

            int attributesCount = attributes != null ? attributes.Length : 0;
            for (int i = 0; i < attributesCount; ++i)
            {
                GameSparksAttribute attribute = attributes[i];
                if (attribute.Key == "offset")
                {
                    m_offset = attribute.ValueInt;
                }
                else
                {
                }
            }

            m_shouldCheckRCErrors = false;
            m_reponseJSONDictRoot = null;
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;
            string leaderBoardName;

            // The match flag wins over country. For example, challengeId 7 with country "FR" and
            // isMatch false gives "LDB_Challenge_country.challengeId.7.cntry.FR", and with no
            // country it gives "LDB_Challenge.challengeId.7".
            if (isMatch)
            {
                leaderBoardName = string.Format("LDB_Challenge_match.challengeId.{0}", challengeId);
            }
            else if (!string.IsNullOrEmpty(country))
            {
                leaderBoardName = string.Format("LDB_Challenge_country.challengeId.{1}.cntry.{0}", country, challengeId);
            }
            else
            {
                leaderBoardName = string.Format("{0}{1}", "LDB_Challenge.challengeId.", challengeId.ToString());
            }

            Debug.LogWarningFormat("Calling for leaderboard : {0}".ColorTo("f2ad24"), leaderBoardName);

            // Same key scheme as the attribute-based constructor, using the built leaderboard name
            // as the short code.
            string cachedResponseKey = (m_offset > -1) ? _ComputeCacheKey(m_eventName, leaderBoardName, m_entryCount.ToString(), m_offset.ToString()) : _ComputeCacheKey(m_eventName, leaderBoardName, m_entryCount.ToString());
            ResponseGetChallengeTopRanking cachedResponse = null;
            if (TryGetFromCache(cachedResponseKey, m_callRateS, out cachedResponse))
            {
                _OnResponse(cachedResponse);
                return;
            }

            if (m_offset > -1)
            {
                LeaderboardDataRequest request = new LeaderboardDataRequest();
                request.SetEntryCount(m_entryCount + 1);
                request.SetLeaderboardShortCode(leaderBoardName);
                request.SetOffset(m_offset);
                request.Send(_OnRequestCallback);
            }
            else
            {
                LeaderboardDataRequest request = new LeaderboardDataRequest();
                request.SetEntryCount(m_entryCount);
                request.SetLeaderboardShortCode(leaderBoardName);
                request.Send(_OnRequestCallback);
            }
        }

        /// <summary>
        /// This overload defaults to 50 entries, while calling the constructor directly defaults to
        /// 20.
        /// </summary>
        public static RequestGetChallengeTopRanking Call(
            Action<ResponseGetChallengeTopRanking> callback,
            int challengeId,
            string country = null, bool isMatch = false, int numMax = 50,
            Action<ResponseGetChallengeTopRanking> RCErrorHandler = null,
            Action<ResponseGetChallengeTopRanking> GSErrorHandler = null,
            params GameSparksAttribute[] attributes)
        {
            return new RequestGetChallengeTopRanking(callback, challengeId, country, isMatch, numMax, RCErrorHandler, GSErrorHandler, attributes);
        }

        public static RequestGetChallengeTopRanking Call(Action<ResponseGetChallengeTopRanking> callback, Action<ResponseGetChallengeTopRanking> RCErrorHandler = null, Action<ResponseGetChallengeTopRanking> GSErrorHandler = null, params GameSparksAttribute[] attributes)
        {
            return new RequestGetChallengeTopRanking(callback, RCErrorHandler, GSErrorHandler, attributes);
        }

        /// <summary>
        /// Builds "event_attr1_attr2_userId" from the raw strings and sets m_eventKey and
        /// m_callRateS as side effects. Without a user id, it returns null with a zero rate, so
        /// TryGetFromCache misses and _OnResponse stores nothing.
        /// </summary>
        private string _ComputeCacheKey(string eventName, params string[] attributes)
        {
            GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
            string userId = GS.GSPlatform != null && !string.IsNullOrEmpty(GS.GSPlatform.UserId) ? GS.GSPlatform.UserId : null;
            if (userId == null)
            {
                PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
                userId = playerDetails != null && !string.IsNullOrEmpty(playerDetails.UserId) ? playerDetails.UserId : null;
            }

            if (string.IsNullOrEmpty(userId))
            {
                m_callRateS = 0.0f;
                return m_eventKey = null;
            }

            // check attributes to compute _eventKey
            string eventKey = !string.IsNullOrEmpty(eventName) ? eventName : GetType().Name;

            int attributesCount = attributes != null ? attributes.Length : 0;
            for (int i = 0; i < attributesCount; ++i)
            {
                eventKey = string.Format("{0}_{1}", eventKey, attributes[i]);
            }

            if (userId != null)
            {
                eventKey = string.Format("{0}_{1}", eventKey, userId);
            }

            m_callRateS = userId != null ? CallRateS : 0.0f;
            return m_eventKey = eventKey;
        }

        protected override void _OnRequestCallback(GSTypedResponse response)
        {
            ResponseGetChallengeTopRanking responseGetChallengeTopRanking = _GetResponse(response);
            if (responseGetChallengeTopRanking != null)
            {
                // Pagination is filled only for valid, paged replies; all other replies get null.
                if (responseGetChallengeTopRanking.IsValid && m_offset > -1)
                {
                    responseGetChallengeTopRanking.Pagination = new PaginationData();
                    // Page numbers start at 1. For example, offset 40 with 20 entries gives 40 /
                    // 20 = 2, so page 3; offset 45 gives 2.25, which truncates to 2, so also page
                    // 3.
                    responseGetChallengeTopRanking.Pagination.CurrentPageNumber = (int)((float)m_offset / m_entryCount) + 1;

                    int length = responseGetChallengeTopRanking.data != null ? responseGetChallengeTopRanking.data.Length : 0;
                    // With 20 entries requested as 21, receiving 21 rows sets HasNextPage and caps
                    // Count at 20.
                    responseGetChallengeTopRanking.Pagination.HasNextPage = length > m_entryCount;
                    responseGetChallengeTopRanking.Pagination.Count = Mathf.Min(length, m_entryCount);

                    // An empty page is marked invalid, so _OnResponse passes null to the callback
                    // and does not cache it.
                    responseGetChallengeTopRanking.IsValid = length > 0;
                }
                else
				{
                    responseGetChallengeTopRanking.Pagination = null;
                }
            }

            _OnResponse(responseGetChallengeTopRanking);
        }
    }
}
