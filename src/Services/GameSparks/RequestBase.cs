/*
 * Sends a named server event through the GameSparks SDK, turns the reply into a typed response and
 * passes it to at most one of three handlers. Valid replies can be kept in a time-limited cache.
 * The constructor runs _Init, which builds a LogEventRequest and a cache key, then either answers
 * from the cache or sends the request. The SDK reply returns through _OnRequestCallback, is
 * deserialized by _GetResponse and routed by _OnResponse, which also updates the cache. After any
 * handler runs, _ClearCallbacks drops all three delegates.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class RequestBase<T>
        where T : ResponseBase<T>, new()
    {
        protected string m_eventName;
        protected string m_eventKey;
        /// <summary>
        /// Cached replies younger than this are reused; zero or less turns caching off for this
        /// request.
        /// </summary>
        protected float m_callRateS;
        protected Action<T> m_callback;
        protected Action<T> m_RCErrorHandler;
        protected Action<T> m_GSErrorHandler;

        /// <summary>
        /// Passed to WithJSONDictRoot when the reply is deserialized; subclasses may replace it
        /// before sending.
        /// </summary>
        protected string m_reponseJSONDictRoot = "scriptData";
        protected bool m_shouldCheckRCErrors = true;
        /// <summary>
        /// Set when _Init answers from the cache, so _OnResponse leaves that entry and its
        /// timestamp as they are.
        /// </summary>
        private bool m_isServedFromCache = false;
        /// <summary>
        /// Static in a generic class, so there is one dictionary per response type T, shared by
        /// every request of that type and keyed by event key.
        /// </summary>
        private static Dictionary<string, CachedResponse> CachedResponses = new Dictionary<string, CachedResponse>();

        /// <summary>
        /// Does not run _Init, so a subclass using this constructor must set the handlers and build
        /// and send its own request.
        /// </summary>
        public RequestBase()
        {
        }

        public RequestBase(string eventName, Action<T> callback, float callRateS = 0.0f, Action<T> RCErrorHandler = null, Action<T> GSErrorHandler = null, params GameSparksAttribute[] attributes)
        {
            _Init(eventName, callback, callRateS, RCErrorHandler, GSErrorHandler, attributes);
        }

        /// <summary>
        /// Returns a cached reply only if caching is on, the entry exists, is valid and is still
        /// fresh. Any entry that fails one of these checks is evicted. For example, with callRateS
        /// 60 and an entry stamped 1000, a check at 1030 hits, but at 1060 the gap of 60 is not
        /// below the rate, so it misses.
        /// </summary>
        public bool TryGetFromCache(string eventKey, float callRateS, out T response)
        {
            if (callRateS <= 0)
            {
                if (eventKey != null && CachedResponses.ContainsKey(eventKey))
                {
                    CachedResponses.Remove(eventKey);
                }

                response = null;
                return false;
            }

            CachedResponse cachedResponse;
            if (eventKey == null
                || eventKey.Length == 0
                || !CachedResponses.TryGetValue(eventKey, out cachedResponse))
            {
                response = null;
                return false;
            }

            if (cachedResponse == null || ((response = cachedResponse.Response) == null || !response.IsValid))
            {
                if (CachedResponses.ContainsKey(eventKey))
                {
                    CachedResponses.Remove(eventKey);
                }

                response = null;
                return false;
            }

            long timestamp = TimeUtils.UnixTimeStampNowByTicks;
            if (timestamp - cachedResponse.LastCallTimeStampS >= callRateS)
            {
                if (CachedResponses.ContainsKey(eventKey))
                {
                    CachedResponses.Remove(eventKey);
                }

                response = null;
                return false;
            }

            return true;
        }

        protected void _Init(string eventName, Action<T> callback, float callRateS = 0.0f, Action<T> RCErrorHandler = null, Action<T> GSErrorHandler = null, params GameSparksAttribute[] attributes)
        {
            m_callback = callback;
            m_GSErrorHandler = GSErrorHandler;
            m_RCErrorHandler = RCErrorHandler;

            // With no event name, nothing is sent and the callback gets null right away.
            if (string.IsNullOrEmpty(eventName))
            {
                _OnResponse(null);

                return;
            }

            GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
            // Takes the user id from the SDK platform first and falls back to the manager's player
            // details.
            string userId = GS.GSPlatform != null && !string.IsNullOrEmpty(GS.GSPlatform.UserId) ? GS.GSPlatform.UserId : null;
            if (userId == null)
            {
                PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
                userId = playerDetails != null && !string.IsNullOrEmpty(playerDetails.UserId) ? playerDetails.UserId : null;
            }

            // Caching is allowed only when a user id is known; otherwise the rate becomes zero,
            // and TryGetFromCache then evicts any entry for the key.
            m_callRateS = callRateS = userId != null ? callRateS : 0.0f;

            LogEventRequest request = new LogEventRequest().SetEventKey(eventName);

            // check attributes to compute _eventKey
            string eventKey = !string.IsNullOrEmpty(eventName) ? eventName : GetType().Name;

            int attributesCount = attributes != null ? attributes.Length : 0;
            for (int i = 0; i < attributesCount; ++i)
            {
                GameSparksAttribute attribute = attributes[i];
                // Only attributes that SetEventAttribute reports as applied add their value to the
                // key. For example, event "E" with attribute value 5 and user "u1" gives the key
                // "E_5_u1".
                if (attribute.SetEventAttribute(ref request))
                {
                    eventKey = string.Format("{0}_{1}", eventKey, attribute.Value.ToString());
                }
            }

            if (userId != null)
            {
                eventKey = string.Format("{0}_{1}", eventKey, userId);
            }

            // cache variables
            m_eventKey = eventKey;

            T cachedResponse = null;
            if (TryGetFromCache(eventKey, callRateS, out cachedResponse))
            {
                m_isServedFromCache = true;
                _OnResponse(cachedResponse);
                return;
            }

            request.Send(_OnRequestCallback);
        }

        protected virtual void _OnRequestCallback(GSTypedResponse response)
        {
            _OnResponse(_GetResponse(response));
        }

        protected virtual T _GetResponse(GSTypedResponse response)
        {
            // Creates a fresh T and configures its JSON root and RC error check before it reads
            // the SDK reply.
            return new T()
                .WithJSONDictRoot(m_reponseJSONDictRoot)
                .WithRCErrorsCheck(m_shouldCheckRCErrors)
                .FromEventResponse(response);
        }

        protected virtual void _OnResponse(T deserializedResponse)
        {
            if (deserializedResponse != null)
            {
                // GS errors are checked before RC errors. Each is routed to its handler only when
                // that handler exists; otherwise the response falls through to the validity check.
                if (deserializedResponse.HasGSErrors && m_GSErrorHandler != null)
                {
                    m_GSErrorHandler(deserializedResponse);

                    _ClearCallbacks();
                    return;
                }

                if (deserializedResponse.HasRCError && m_RCErrorHandler != null)
                {
                    m_RCErrorHandler(deserializedResponse);

                    _ClearCallbacks();
                    return;
                }

                // An invalid reply reaches the callback as null and is never cached.
                if (!deserializedResponse.IsValid)
                {
                    deserializedResponse = null;
                }
            }

            // A reply is stored only if it is valid and this request has a positive rate. Replies
            // served from the cache, or requests without a key, leave the dictionary as it is.
            bool shouldCacheResponse = deserializedResponse != null && m_callRateS > 0.0f;
            if (!m_isServedFromCache && m_eventKey != null && m_eventKey.Length > 0)
            {
                if (CachedResponses.ContainsKey(m_eventKey))
                {
                    if (shouldCacheResponse)
                    {
                        CachedResponse cachedResponse = CachedResponses[m_eventKey];
                        if (cachedResponse != null)
                        {
                            cachedResponse.Response = deserializedResponse;
                            cachedResponse.LastCallTimeStampS = TimeUtils.UnixTimeStampNowByTicks;
                        }
                        else
                        {
                            cachedResponse = new CachedResponse(deserializedResponse, TimeUtils.UnixTimeStampNowByTicks);
                        }

                        CachedResponses[m_eventKey] = cachedResponse;
                    }
                    else
                    {
                        // A failed or uncacheable reply removes the older entry, so it is not
                        // served again.
                        CachedResponses.Remove(m_eventKey);
                    }
                }
                else if (shouldCacheResponse)
                {
                    CachedResponses.Add(m_eventKey, new CachedResponse(deserializedResponse, TimeUtils.UnixTimeStampNowByTicks));
                }
            }

            if (m_callback != null)
            {
                m_callback(deserializedResponse);
            }

            // Clearing here means a later _OnResponse on this instance reaches no handler.
            _ClearCallbacks();
        }

        protected void _ClearCallbacks()
        {
            m_callback = null;
            m_GSErrorHandler = null;
            m_RCErrorHandler = null;
        }

        /// <summary>
        /// Pairs a reply with the timestamp it was stored at; TryGetFromCache compares that
        /// timestamp with TimeUtils.UnixTimeStampNowByTicks.
        /// </summary>
        public class CachedResponse
        {
            public T Response;
            public long LastCallTimeStampS;

            public CachedResponse(T response, long callTimeStampS)
            {
                Response = response;
                LastCallTimeStampS = callTimeStampS;
            }
        }
    }
}
