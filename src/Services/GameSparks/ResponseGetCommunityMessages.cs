/*
 * Parses a community message response. Each entry of the communityMessages list becomes a
 * CommunityMessage, and only those whose IsValid holds are kept in Messages.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
    public class ResponseGetCommunityMessages : ResponseBase<ResponseGetCommunityMessages>
    {
        public List<CommunityMessage> Messages = new List<CommunityMessage>();

        public ResponseGetCommunityMessages() : base("scriptData", true) { }

        public override ResponseGetCommunityMessages FromDefault()
        {
            Messages.Clear();
            return this;
        }

        public override ResponseGetCommunityMessages FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A failed CheckRC clears Messages instead of keeping the previous ones.
            if (!CheckRC(dictRoot)) return FromDefault();

            Messages.Clear();

            object obj;
            if (dictRoot.TryGetValue("communityMessages", out obj))
            {
                List<object> list;
                if ((list = obj as List<object>) != null)
                {
                    int count;
                    if ((count = list.Count) > 0)
                    {
                        CommunityMessage msg;
                        for (int i = 0; i < count; i++)
                        {
                            // A non-dictionary entry reaches FromJsonDict as null. The reset then
                            // leaves no text, no image and no send time, so IsValid drops it.
                            msg = new CommunityMessage().FromJsonDict(list[i] as Dictionary<string, object>);
                            if (msg.IsValid)
                            {
                                Messages.Add(msg);
                            }
                        }
                    }
                }
            }

            // The response counts as valid only when at least one message survived the filter.
            IsValid = Messages.Count > 0;
            return this;
        }
    }
}
