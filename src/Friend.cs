/*
 * Holds one social contact, built either from a GameSparks GSData object or from a plain
 * string-keyed dictionary. Both constructors read the same keys and fall back to the same defaults
 * when a value is missing: level 1, zero for the message counts and timestamp, and false for the
 * flags. Only the GSData constructor lets an isMyFriend key override the isFriend argument. The
 * two sorting properties turn flags into 0 or 1 keys for ordering lists.
 */
using GameSparks.Core;
using System.Collections.Generic;

[System.Serializable]
public class Friend
{
    public Friend(GSData data, bool _isInvitation = false, bool _isFriend = true)
    {
        userId = data.GetString("userId");
        pseudo = data.GetString("pseudo");
        level = data.GetInt("level").GetValueOrDefault(1);
        sex = data.GetString("sex");
        country = data.GetString("country");
        isConnected = data.GetBoolean("isConnected").GetValueOrDefault(false);
        // Scales the value down by 1000 with integer division, so 1500999 becomes 1500. A missing
        // value gives 0.
        lastConnectionTS = data.GetLong("lastConnectionTS").GetValueOrDefault(0)/1000;
        newMessages = data.GetInt("newMessages").GetValueOrDefault(0);
        totalMessages = data.GetInt("totalMessages").GetValueOrDefault(0);
        isInvitation = _isInvitation;
        isFriend = _isFriend;
        isCertified = data.GetBoolean("isCertified").GetValueOrDefault();
        invited = data.GetBoolean("invited").GetValueOrDefault();
        blocked = data.GetBoolean("blocked").GetValueOrDefault();
        accountDeleted = data.GetBoolean("accountDeleted").GetValueOrDefault(false);
        // When isMyFriend is present and yields a boolean, it replaces the _isFriend argument. If
        // the key holds no boolean, the argument is kept.
        if (data.ContainsKey("isMyFriend"))
        {
            bool? isTrue = data.GetBoolean("isMyFriend");
            isFriend = isTrue.HasValue ? data.GetBoolean("isMyFriend").Value : _isFriend;
        }
    }

    public Friend(Dictionary<string, object> dictRoot, bool _isInvitation = false, bool _isFriend = true)
    {
        // Each value goes through ToString and then TryParse, so both strings and boxed numbers or
        // booleans are accepted. A missing key, a null value or unparsable text falls back to the
        // default. bool.TryParse ignores case, so it accepts the "True" produced by boolean
        // ToString.
        object tmp;
        userId = dictRoot.TryGetValue("userId", out tmp) && tmp != null ? tmp.ToString() : null;
        pseudo = dictRoot.TryGetValue("pseudo", out tmp) && tmp != null ? tmp.ToString() : null;
        int ivalue;
        level = dictRoot.TryGetValue("level", out tmp) && tmp != null && int.TryParse(tmp.ToString(), out ivalue) ? ivalue : 1;
        sex = dictRoot.TryGetValue("sex", out tmp) && tmp != null ? tmp.ToString() : null;
        country = dictRoot.TryGetValue("country", out tmp) && tmp != null ? tmp.ToString() : null;
        long lvalue;
        bool bvalue;
        isConnected = dictRoot.TryGetValue("isConnected", out tmp) && tmp != null && bool.TryParse(tmp.ToString(), out bvalue) ? bvalue : false;
        // Uses the same integer division by 1000 as the GSData constructor, so 2500 becomes 2.
        lastConnectionTS = dictRoot.TryGetValue("lastConnectionTS", out tmp) && tmp != null && long.TryParse(tmp.ToString(), out lvalue) ? lvalue / 1000 : 0;
        newMessages = dictRoot.TryGetValue("newMessages", out tmp) && tmp != null && int.TryParse(tmp.ToString(), out ivalue) ? ivalue : 0;
        totalMessages = dictRoot.TryGetValue("totalMessages", out tmp) && tmp != null && int.TryParse(tmp.ToString(), out ivalue) ? ivalue : 0;
        invited = dictRoot.TryGetValue("invited", out tmp) && tmp != null && bool.TryParse(tmp.ToString(), out bvalue) ? bvalue : false;
        blocked = dictRoot.TryGetValue("blocked", out tmp) && tmp != null && bool.TryParse(tmp.ToString(), out bvalue) ? bvalue : false;
        accountDeleted = dictRoot.TryGetValue("accountDeleted", out tmp) && tmp != null && bool.TryParse(tmp.ToString(), out bvalue) ? bvalue : false;
        isInvitation = _isInvitation;
        isFriend = _isFriend;
        isCertified = dictRoot.TryGetValue("isCertified", out tmp) && tmp != null && bool.TryParse(tmp.ToString(), out bvalue) ? bvalue : false;
    }

    public string userId { get; private set; }
    public string pseudo { get; private set; }
    public int level { get; private set; }
    public string sex { get; private set; }
    public string country { get; private set; }
    public long lastConnectionTS { get; private set; }
    public bool isConnected { get; set; }
    public bool isInvitation { get; set; }
    public bool invited { get; set; }
    public bool blocked { get; set; }
    public bool isFriend { get; set; }
    public bool isCertified { get; set; }
    public int newMessages { get; set; }
    public int totalMessages { get; set; }
    public bool accountDeleted { get; set; }

    /// <summary>
    /// Maps the flags to 1 or 0 so lists can be sorted by them, for example with invitations
    /// grouped first in a descending sort.
    /// </summary>
    public int isInvitationSortingInt { get { return isInvitation ? 1 : 0; } }
    public int IsConnectedSortingInt { get { return isConnected ? 1 : 0; } }
}
