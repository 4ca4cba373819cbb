/*
 * Parses private chat data. ResponseGetConversation holds one conversation with a friend and
 * serves its messages in fixed-size pages. ResponseGetConversations holds a page of conversation
 * partners as Friend objects plus pagination. Both call FromDefault before CheckRC, so a rejected
 * response leaves them empty rather than holding earlier data.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
    public class ResponseGetConversation : ResponseBase<ResponseGetConversation>
    {
        public string UserId;
        public string DisplayName;
        public bool IsAccountDeleted;
        public bool isCertified;
        public List<PrivateChatMessage> AllMessages = new List<PrivateChatMessage>();


        public ResponseGetConversation() : base("scriptData", true) { }

        /// <summary>
        /// Pages are numbered from 1 and taken in list order. Example with 1200 messages and count
        /// 500: page 1 gives items 0 to 499 with hasNext true, page 3 gives 1000 to 1199 with
        /// hasNext false, and page 4 starts past the end and returns an empty list.
        /// </summary>
        public List<PrivateChatMessage> GetPage(int num, out bool hasNext, int count = 500)
        {
            hasNext = true;
            List<PrivateChatMessage> l = new List<PrivateChatMessage>();

            int msgCount = AllMessages.Count;

            int idx = (num - 1) * count;
            if (idx > msgCount)
            {
                idx = msgCount;
                hasNext = false;
            }

            int last = idx + count;
            // Using >= makes a page that ends exactly on the last message report no next page.
            // With 1000 messages, page 2 covers 500 to 999 and hasNext is false.
            if (last >= msgCount)
            {
                last = msgCount;
                hasNext = false;
            }

            for (int i = idx; i < last; i++)
            {
                l.Add(AllMessages[i]);
            }

            return l;
        }

        public override ResponseGetConversation FromDefault()
        {
            AllMessages.Clear();
            UserId = null;
            DisplayName = null;
            IsAccountDeleted = false;
            isCertified = false;

            return this;
        }


        public override ResponseGetConversation FromJsonDict(Dictionary<string, object> dictRoot)
        {
            FromDefault();
            if (!CheckRC(dictRoot))
            {
                return this;
            }

            object obj;
            if (dictRoot.TryGetValue("res", out obj))
            {
                var listMessages = obj as List<object>;
                int c = listMessages != null ? listMessages.Count : 0;

                for (int j = 0; j < c; j++)
                {
                    // Entries missing a user, sender or text are dropped, so AllMessages can hold
                    // fewer items than res.
                    PrivateChatMessage cm = new PrivateChatMessage().FromJsonDict(listMessages[j] as Dictionary<string, object>);
                    if (cm.IsValid)
                    {
                        AllMessages.Add(cm);
                    }
                }
            }

            if (dictRoot.TryGetValue("friendId", out obj))
                UserId = obj.ToString();

            if (dictRoot.TryGetValue("friendName", out obj))
                DisplayName = obj.ToString();

            if ( !dictRoot.TryGetValue( "accountDeleted", out obj ) || obj == null || !bool.TryParse( obj.ToString(), out IsAccountDeleted ) )
                IsAccountDeleted = false;

            if (!dictRoot.TryGetValue("isCertified", out obj) || obj == null || !bool.TryParse(obj.ToString(), out isCertified))
                isCertified = false;

            // Validity depends only on friendId being present and non-empty, so a conversation
            // with no messages is still valid.
            IsValid = !string.IsNullOrEmpty(UserId);
            return this;
        }
    }


    public class ResponseGetConversations : ResponseBase<ResponseGetConversations>
    {
        public PaginationData Pagination;
        public List<Friend> List = new List<Friend>();

        public bool HasNextPage { get { return Pagination != null && Pagination.HasNextPage; } }
        public int CurrentPageNumber { get { return Pagination != null ? Pagination.CurrentPageNumber : 0; } }


        public ResponseGetConversations() : base("scriptData", true) { }

        public override ResponseGetConversations FromDefault()
        {
            Pagination = null;
            List.Clear();
            return this;
        }

        public override ResponseGetConversations FromJsonDict(Dictionary<string, object> dictRoot)
        {
            FromDefault();
            if (!CheckRC(dictRoot))
            {
                return this;
            }

            object obj;
            if (dictRoot.TryGetValue("pagination", out obj))
            {
                // The new PaginationData is discarded when its own parse fails. HasNextPage then
                // reads false and CurrentPageNumber reads 0.
                if (!(Pagination = new PaginationData()).FromJsonDict(obj as Dictionary<string, object>))
                    Pagination = null;
            }

            if (dictRoot.TryGetValue("list", out obj))
            {
                List<object> lFriends;
                if ((lFriends = obj as List<object>) != null)
                {
                    for (int i = lFriends.Count, j = 0; j < i; j++)
                    {
                        List.Add(new Friend(lFriends[j] as Dictionary<string, object>, false, true));
                    }
                }
            }

            // Any response that passed CheckRC is valid, even with no list or an empty one.
            IsValid = true;
            return this;
        }
    }
}
