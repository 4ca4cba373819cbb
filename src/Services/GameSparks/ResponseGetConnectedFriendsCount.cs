/*
 * Handles the connected-friends-count reply by copying the online friend count and the invitation
 * count into the static FriendManager fields and raising the matching update events. Nothing is
 * kept on the response itself besides IsValid.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseGetConnectedFriendsCount : ResponseBase<ResponseGetConnectedFriendsCount>
    {
        public ResponseGetConnectedFriendsCount() : base("scriptData", true) { }

        public override ResponseGetConnectedFriendsCount FromDefault()
        {
            return this;
        }

        public override ResponseGetConnectedFriendsCount FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            {
                // A missing count is taken as 0, which is still stored and broadcast, so listeners
                // see a reset rather than no change.
                int connectedFriendsCount = eventResponse.ScriptData.GetInt("onlineFriendsCount") ?? 0;
                int invitationCount = eventResponse.ScriptData.GetInt("invitationCount") ?? 0;

                // Each field is set before its event fires, so a handler that reads FriendManager
                // sees the new value.
                FriendManager.connectedFriendsCount = connectedFriendsCount;
                FriendManager.OnConnectedFriendsCountUpdate?.Invoke(connectedFriendsCount);

                FriendManager.invitationCount = invitationCount;

                FriendManager.OnInvitationCountUpdate?.Invoke(invitationCount);

                IsValid = true;

                return this;
            }

            return FromDefault();
        }

        public override string ToString() => "ResponseGetConnectedFriendsCount";
    }
}
