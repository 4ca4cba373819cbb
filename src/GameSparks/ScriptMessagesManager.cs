/*
 * Receives GameSparks script messages while the singleton lives, parses their JSON with MiniJSON,
 * and routes the inner "data" object to the one handler whose ext code matches. The dispatcher
 * tries the private handlers in turn. Each handler returns false when the code is not its own. It
 * returns true once it owns the code, even if it then stops early because some state is missing,
 * so the first match ends the chain. Handlers read fields with TryGetValue, fall back to defaults,
 * and pass results to other singletons or to static members of FriendManager, DuelPopupManager,
 * CreditsShopManager and GameSparksManager. A message whose ext code matches no constant is parsed
 * and then dropped without a log.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

namespace GameSparks
{
    /// <summary>
    /// Acts as an entry point for all the incoming 'ScriptMessage' events invoked by game sparks
    /// using the event 'GameSparks.Api.Messages.ScriptMessage.Listener' and dispatches them to the
    /// appropriate classes that handle said events.
    /// </summary>
    public class ScriptMessagesManager : Singleton<ScriptMessagesManager>
    {
        /// <summary>
        /// Each value is compared with == against the message ext code, and each handler owns
        /// exactly one value, so a message reaches at most one handler; the values must match what
        /// the server sends.
        /// </summary>
        public const string ChatMessagePush           = "chatMessagePush";
        public const string PurshasePush              = "purchasePush";
        public const string friendShipPush            = "friendshipPush";
        public const string friendConnectionPush      = "friendConnectionPush";
        public const string friendMessagePush         = "friendMessagePush";
        public const string certificationPush         = "certificationPush";
        public const string duelProposed              = "duelProposed";
        public const string duelAccepted              = "duelAccepted";
        public const string duelCanceled              = "duelCanceled";
        public const string duelDeclined              = "duelDeclined";

        #region Mono Methods
        /// <summary>
        /// Subscribe to the 'ScriptMessage.Listener' event.
        /// </summary>
        protected override void OnAwake()
        {
            // The static event holds a delegate to this instance, so it is removed again in
            // OnDestroy to stop calls into a destroyed object.
            GameSparks.Api.Messages.ScriptMessage.Listener += _OnScriptMessage;
        }
        /// <summary>
        /// Unubscribe to the 'ScriptMessage.Listener' event.
        /// </summary>
        void OnDestroy()
        {
            GameSparks.Api.Messages.ScriptMessage.Listener -= _OnScriptMessage;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Event method that is called when a 'ScriptMessage' is sent to client.
        /// The ScriptMessage can be annamously sent by a CloudCode on the game sparks cloud, to multiple clients,
        /// or can be a response to this client 'ScriptMessage' request.
        /// </summary>
        /// <param name='message'>The message sent from cloud</param>
        private void _OnScriptMessage( GameSparks.Api.Messages.ScriptMessage message )
        {
            // A null message is ignored without logging.
            if( message == null )
            {
                return;
            }

            // "None" is used for log text and for the handler comparisons, where it matches no
            // constant, so a message without an ext code is parsed and then dropped.
            string extCode = message.ExtCode ?? "None";

            var json = message.JSONString;

            if (json == null || json.Length == 0)
            {
                Debug.LogErrorFormat(this, "<color=#ff4000ff>[{0}][_OnScriptMessage] No json string to process</color>", extCode);
                return;
            }

            // The payload must be an object with a "data" member that is itself an object:
            // {"data":{"emitterId":5}} gives dictRoot = {emitterId:5}, while {"data":[1]} or a
            // top-level array fails here. The assignment inside the condition swaps dictRoot for
            // the inner object, so handlers never see the outer envelope.
            var dictRoot = MiniJSON.Json.Deserialize(json) as Dictionary<string, System.Object>;
            if (dictRoot == null || !dictRoot.ContainsKey("data") || (dictRoot = dictRoot["data"] as Dictionary<string, System.Object>) == null)
            {
                Debug.LogErrorFormat(this, "<color=#ff4000ff>[{0}][_OnScriptMessage] Error converting data to dictionary</color>", extCode);
                return;
            }

            // The codes are distinct, so handler order does not change which handler runs, only
            // how many string comparisons come before it.
            if ( _OnChatMessagePush( extCode, dictRoot ))
            {
                return;
            }

            if ( _OnPurchasePush( extCode, dictRoot ) )
            {
                return;
            }

            if ( _OnFriendshipPush(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnFriendConnectionPush(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnFriendMessagePush(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnCertificationPush(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnDuelProposed(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnDuelAccepted(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnDuelCanceled(extCode, dictRoot) )
            {
                return;
            }

            if ( _OnDuelDeclined(extCode, dictRoot) )
            {
                return;
            }
        }

        /// <summary>
        /// Shows a localized chat line above the emitter and in the chat log, but only for the
        /// Photon room named in the payload.
        /// </summary>
        private bool _OnChatMessagePush(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != ChatMessagePush)
            {
                return false;
            }
            
            object v;

            var emitterId = 0;
            if (dictRoot != null && dictRoot.TryGetValue("emitterId", out v) && v != null)
            {
                // emitterId stays 0 when the field is missing or not an integer, since TryParse
                // also writes 0 on failure; 0 is treated below as no emitter.
                int.TryParse(v.ToString(), out emitterId);
            }

            var localizationTag = dictRoot != null && dictRoot.TryGetValue("localizationTag", out v) && v != null ? v.ToString() : null;
            var serverRoomName = dictRoot != null && dictRoot.TryGetValue("serverRoomName", out v) && v != null ? v.ToString() : null;

            // The message is still claimed but ignored unless the local client is inside the room
            // whose name equals serverRoomName.
            if (PhotonNetwork.room == null || PhotonNetwork.room.name != serverRoomName || !PhotonNetwork.room.isLocalClientInside || PhotonNetwork.player == null)
            {
                return true;
            }

            if (emitterId == 0)
            {
                return true;
            }

            var translationManager = Singleton<TranslationManager>.Instance;
            if (translationManager == null)
            {
                return true;
            }

            var chatMessageInterpreter = Singleton<ChatMessageInterpreter>.Instance;
            if (chatMessageInterpreter == null)
            {
                return true;
            }
            
            // The interpreter turns the localization tag into an icon and a translated text, and
            // either of them may come back empty.
            chatMessageInterpreter.Get(localizationTag, out Sprite iconSprite, out string translatedMessage);

            // The message is dropped only when both are empty, so an icon-only or text-only
            // message is still shown.
            if (String.IsNullOrEmpty(translatedMessage) && iconSprite == null)
            {
                return true;
            }
            
            // The floating message is shown even when no chat log manager exists; logging the
            // entry is optional.
            FloatingChatMessage.Set(emitterId, translatedMessage, iconSprite);

            var chatLogsManager = Singleton<ChatLogsManager>.Instance;
            if (chatLogsManager != null)
            {
                chatLogsManager.OnNewEntry(emitterId, translatedMessage, iconSprite);
            }
            
            return true;
        }

        /// <summary>
        /// Turns a purchase push into a PurchasedPack for a web purchase and reports it to the shop
        /// manager as a success.
        /// </summary>
        private bool _OnPurchasePush(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if(extCode != PurshasePush )
            {
                return false;
            }

            var purchasedPack = new PurchasedPack();

            // The balance is always a new object, filled only when the payload has a "balance"
            // member.
            purchasedPack.PlayerCurrenciesBalance = new CurrenciesBalance();
            if (dictRoot.ContainsKey("balance"))
            {
                purchasedPack.PlayerCurrenciesBalance.FromJsonDict(dictRoot["balance"] as Dictionary<string, System.Object>);
            }

            // Lootbox and MobileProduct are set to null; this path carries only the shop code,
            // product id and web transaction id.
            purchasedPack.Lootbox = null;

            // Missing or null fields become null, not an empty string.
            if (dictRoot.TryGetValue("code", out object v) && v != null)
                purchasedPack.ShortCode = v.ToString();
            else
                purchasedPack.ShortCode = null;

            if (dictRoot.TryGetValue("productId", out v) && v != null)
                purchasedPack.ProductId = v.ToString();
            else
                purchasedPack.ProductId = null;

            if (dictRoot.TryGetValue("transactionId", out v) && v != null)
                purchasedPack.WebTransactionId = v.ToString();
            else
                purchasedPack.WebTransactionId = null;

            purchasedPack.MobileProduct = null;

            // Without a shop manager the purchase is logged as an error and still claimed, so
            // nothing processes it again.
            var creditsShopManager = CreditsShopManager.Instance;
            if (creditsShopManager == null)
            {
                Debug.LogError("Could not find the shop manager");
                return true;
            }

            // The result is always Success, because the push arriving is itself the confirmation.
            creditsShopManager.OnDone(PurchaseProcessResult.Success, purchasedPack);

            return true;
        }

        private bool _OnFriendshipPush(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if(extCode != friendShipPush )
            {
                return false;
            }

            // Extract parameters
            object v;

            var userId = dictRoot.TryGetValue("userId", out v) && v != null ? v.ToString() : null;
            var title = dictRoot.TryGetValue("title", out v) && v != null ? v.ToString() : null;
            var text = dictRoot.TryGetValue("text", out v) && v != null ? v.ToString() : null;
            var type = dictRoot.TryGetValue("type", out v) && v != null ? v.ToString() : null;
            var invitationCount = 0;
            // When the count is missing or not an integer, the stored value is kept. For example,
            // with 3 stored and no field in the payload, the count stays 3 and the update event
            // still fires with 3.
            if (!dictRoot.TryGetValue("invitationCount", out v) || v == null || !int.TryParse(v.ToString(), out invitationCount))
            {
                invitationCount = FriendManager.invitationCount;
            }
            var isConnected = false;
            // bool.TryParse ignores case, so a JSON true that MiniJSON returns and prints as
            // "True" parses.
            if (!dictRoot.TryGetValue("isConnected", out v) || v == null || !bool.TryParse(v.ToString(), out isConnected))
            {
                isConnected = false;
            }

            // This event fires before invitationCount is updated, so its listeners still see the
            // old count.
            if (FriendManager.OnFriendshipPush != null)
            {
                FriendManager.OnFriendshipPush(userId, title, text, type);
            }

            FriendManager.invitationCount = invitationCount;
            if (FriendManager.OnInvitationCountUpdate != null)
            {
                FriendManager.OnInvitationCountUpdate(invitationCount);
            }

            // Only "accept" and "stop" change the connected-friends count: +1 or -1 when the
            // friend is connected, no change otherwise. The connection event fires in both cases.
            if (type == "accept")
            {
                FriendManager.connectedFriendsCount += isConnected ? 1 : 0;
                if (FriendManager.OnFriendConnectionPush != null)
                {
                    FriendManager.OnFriendConnectionPush(userId, isConnected);
                }
            }
            else if (type == "stop")
            {
                FriendManager.connectedFriendsCount -= isConnected ? 1 : 0;
                if (FriendManager.OnFriendConnectionPush != null)
                {
                    FriendManager.OnFriendConnectionPush(userId, isConnected);
                }
            }

            return true;
        }

        private bool _OnFriendConnectionPush(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != friendConnectionPush)
            {
                return false;
            }

            // Extract parameters
            object v;

            var userId = dictRoot.TryGetValue("userId", out v) && v != null ? v.ToString() : null;
            var isConnected = false;
            // Here a missing or unparsable isConnected defaults to true, unlike the friendship
            // push, where it defaults to false.
            if (!dictRoot.TryGetValue("isConnected", out v) || v == null || !bool.TryParse(v.ToString(), out isConnected))
            {
                isConnected = true;
            }

            // Each push moves the count by exactly one. Nothing here bounds it, so repeated
            // disconnect pushes keep lowering it.
            FriendManager.connectedFriendsCount += isConnected ? 1 : -1;
            if (FriendManager.OnFriendConnectionPush != null)
            {
                FriendManager.OnFriendConnectionPush(userId, isConnected);
            }

            return true;
        }

        private bool _OnFriendMessagePush(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != friendMessagePush)
            {
                return false;
            }

            // Extract parameters
            object v;

            // Missing fields are passed on as null; if the event has no listener, the message is
            // lost.
            var senderId = dictRoot.TryGetValue("senderId", out v) && v != null ? v.ToString() : null;
            var displayName = dictRoot.TryGetValue("displayName", out v) && v != null ? v.ToString() : null;
            var message = dictRoot.TryGetValue("message", out v) && v != null ? v.ToString() : null;

            if (FriendManager.OnFriendMessagePush != null)
            {
                FriendManager.OnFriendMessagePush(senderId, displayName, message);
            }

            return true;
        }

        private bool _OnCertificationPush(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != certificationPush)
            {
                return false;
            }

            // Extract parameters
            object v;

            CertificationRequestStatus status = CertificationRequestStatus.none;
            // A missing status gives null, which Enum.TryParse rejects, so the player details stay
            // as they are. This overload is case-sensitive and also accepts numeric strings, so
            // "1" yields the value 1.
            if (Enum.TryParse(dictRoot.TryGetValue("status", out v) && v != null ? v.ToString() : null, out status))
            {
                // The status is discarded when the manager or its player details do not exist yet.
                if (GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null)
                {
                    GameSparksManager.Instance.playerDetails.certificationRequestStatus = status;
                }
            }

            return true;
        }

        private bool _OnDuelProposed(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != duelProposed)
            {
                return false;
            }

            // Extract parameters
            object v;

            var userId = dictRoot.TryGetValue("userId", out v) && v != null ? v.ToString() : null;
            var displayName = dictRoot.TryGetValue("displayName", out v) && v != null ? v.ToString() : null;
            var roomId = dictRoot.TryGetValue("roomId", out v) && v != null ? v.ToString() : null;
            var challengeId = -1;
            if (!dictRoot.TryGetValue("challengeId", out v) || v == null || !int.TryParse(v.ToString(), out challengeId))
            {
                // int.TryParse writes 0 on failure, so -1 is set again here to keep the "no
                // challenge" value.
                challengeId = -1;
            }

            // With no listener subscribed, the proposal is ignored.
            DuelPopupManager.OnDuelProposed?.Invoke(userId, displayName, challengeId, roomId);

            return true;
        }

        private bool _OnDuelAccepted(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != duelAccepted)
            {
                return false;
            }

            // Extract parameters
            object v;

            var userId = dictRoot.TryGetValue("userId", out v) && v != null ? v.ToString() : null;
            var displayName = dictRoot.TryGetValue("displayName", out v) && v != null ? v.ToString() : null;
            var challengeId = -1;
            if (!dictRoot.TryGetValue("challengeId", out v) || v == null || !int.TryParse(v.ToString(), out challengeId))
            {
                challengeId = -1;
            }
            // Each free-help entry becomes true only if its value parses as a float above zero.
            // For example, {"a":2,"b":0,"c":"x"} gives a=true, b=false, c=false.
            var freeHelps = dictRoot.ContainsKey("freeHelps") ? dictRoot["freeHelps"] as Dictionary<string, object> : null;
            var freeHelpsDic = new Dictionary<string, bool>();
            if (freeHelps != null)
            {
                foreach (var key in freeHelps)
                {
                    var free = false;
                    var val = 0f;
                    if (float.TryParse(key.Value.ToString(), out val))
                    {
                        free = val > 0;
                    }
                    freeHelpsDic.Add(key.Key, free);
                }
            }

            DuelPopupManager.OnDuelAccepted?.Invoke(userId, displayName, challengeId, freeHelpsDic);

            return true;
        }

        private bool _OnDuelCanceled(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != duelCanceled)
            {
                return false;
            }

            // Extract parameters
            object v;

            var userId = dictRoot.TryGetValue("userId", out v) && v != null ? v.ToString() : null;
            // Missing fields are passed on as null to the cancel event.
            var displayName = dictRoot.TryGetValue("displayName", out v) && v != null ? v.ToString() : null;

            DuelPopupManager.OnDuelCanceled?.Invoke(userId, displayName);

            return true;
        }

        private bool _OnDuelDeclined(string extCode, Dictionary<string, System.Object> dictRoot)
        {
            if (extCode != duelDeclined)
            {
                return false;
            }

            // Extract parameters
            object v;

            var userId = dictRoot.TryGetValue("userId", out v) && v != null ? v.ToString() : null;
            var displayName = dictRoot.TryGetValue("displayName", out v) && v != null ? v.ToString() : null;
            var auto = true;
            if (!dictRoot.TryGetValue("auto", out v) || v == null || !bool.TryParse(v.ToString(), out auto))
            {
                // bool.TryParse writes false on failure, so true is set again to keep auto as the
                // default.
                auto = true;
            }

            DuelPopupManager.OnDuelDeclined?.Invoke(userId, displayName, auto);

            return true;
        }
        #endregion
    }
}
