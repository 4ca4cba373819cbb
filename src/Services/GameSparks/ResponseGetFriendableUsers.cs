/*
 * Builds a list of Friend objects from the res array of a friendable-users reply, once
 * CheckResponse and CheckRC pass and script data is present.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseGetFriendableUsers : ResponseBase<ResponseGetFriendableUsers>
    {
        public List<Friend> friendableUsers;

        public ResponseGetFriendableUsers() : base("scriptData", true) { }

        public override ResponseGetFriendableUsers FromDefault() => this;

        public override ResponseGetFriendableUsers FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            {
                // The list is replaced on each accepted reply, so an absent or empty res array
                // yields an empty list that is still marked valid.
                friendableUsers = new List<Friend>();
                List<GSData> response = eventResponse.ScriptData.GetGSDataList("res");
                if (response != null && response.Count > 0)
                {
                    for (int index = 0; index < response.Count; ++index)
                    {
                        // Every entry is wrapped with both Friend flags false, in the array's
                        // order.
                        friendableUsers.Add(new Friend(response[index], false, false));
                    }
                }

                IsValid = true;

                return this;
            }

            return FromDefault();
        }

        public override string ToString() => "ResponseGetFriendableUsers";
    }
}
