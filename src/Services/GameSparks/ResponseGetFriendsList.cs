/*
 * Parses a paged friends-list reply from its script data in three steps. The res array becomes
 * friends, the pagination object fills the paging fields, and the invitations array becomes
 * friendInvites. The reply is valid once CheckResponse and CheckRC pass and script data is
 * present, whatever those three keys hold.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseGetFriendsList : ResponseBase<ResponseGetFriendsList>
    {
        public List<Friend> friends;
        public List<Friend> friendInvites;
        public bool hasNextPage;
        public bool hasPreviousPage;
        public int pagesCount;
        public int pageNumber;
        public int documentsCount;
        public int pageSize;

        public ResponseGetFriendsList() : base("scriptData", true) { }

        public override ResponseGetFriendsList FromDefault()
        {
            return this;
        }

        public override ResponseGetFriendsList FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            {
                // Both lists are rebuilt on each accepted reply, so a missing array leaves its
                // list empty rather than null.
                friends = new List<Friend>();
                List<GSData> response = eventResponse.ScriptData.GetGSDataList("res");
                if (response != null && response.Count > 0)
                {
                    for (int index = 0; index < response.Count; ++index)
                    {
                        // Friends use the flags (false, true) while invitations use (true, false);
                        // that is how this method tells the two kinds of Friend apart.
                        friends.Add(new Friend(response[index], false, true));
                    }
                }

                GSData pagination = eventResponse.ScriptData.GetGSData("pagination");
                // Without a pagination object, the six paging fields keep their previous values.
                // With one, each missing key takes a default: an empty object gives page 1 of 1, 0
                // documents and a page size of 50.
                if (pagination != null)
                {
                    hasNextPage = pagination.GetBoolean("hasNextPage") ?? false;
                    hasPreviousPage = pagination.GetBoolean("hasPreviousPage") ?? false;
                    pagesCount = pagination.GetInt("pagesCount") ?? 1;
                    pageNumber = pagination.GetInt("pageNumber") ?? 1;
                    documentsCount = pagination.GetInt("documentsCount") ?? 0;
                    pageSize = pagination.GetInt("pageSize") ?? 50;
                }

                friendInvites = new List<Friend>();
                List<GSData> responseInvite = eventResponse.ScriptData.GetGSDataList("invitations");
                if (responseInvite != null && responseInvite.Count > 0)
                {
                    for (int index = 0; index < responseInvite.Count; ++index)
                    {
                        friendInvites.Add(new Friend(responseInvite[index], true, false));
                    }
                }

                IsValid = true;

                return this;
            }

            return FromDefault();
        }

        public override string ToString() => "ResponseGetFriendsList";
    }
}
