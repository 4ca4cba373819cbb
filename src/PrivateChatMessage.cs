/*
 * Holds one private chat message read from a server dictionary. FromJsonDict clears all four
 * fields first, so a null dictionary gives a message that IsValid rejects, and because this is a
 * struct the filled copy is returned.
 */
using System.Collections.Generic;

public struct PrivateChatMessage
{
    public string UserId;
    public string SenderId;
    public long TS;
    public string Content;


    public bool IsValid
    {
        get
        {
            if ( string.IsNullOrEmpty( UserId ) ) return false;
            if ( string.IsNullOrEmpty( SenderId ) ) return false;
            if ( string.IsNullOrEmpty( Content ) ) return false;

            return true;
        }
    }

    public PrivateChatMessage FromJsonDict( Dictionary<string, object> dictRoot )
    {
        UserId = null;
        SenderId = null;
        TS = 0;
        Content = null;

        if (dictRoot == null)
            return this;

        object obj;
        if (dictRoot.TryGetValue("userId", out obj) && obj != null)
            UserId = obj.ToString();

        if (dictRoot.TryGetValue("senderId", out obj) && obj != null)
            SenderId = obj.ToString();

        // Milliseconds are turned into seconds. A missing or unparsable ts leaves 0, which IsValid
        // does not check.
        if (dictRoot.TryGetValue("ts", out obj) && obj != null && long.TryParse(obj.ToString(), out TS))
            TS /= 1000;

        if (dictRoot.TryGetValue("message", out obj) && obj != null)
            Content = obj.ToString();

        return this;
    }
}
