/*
 * Reads the player's boats from the "boats" array and turns each entry into an ABBoatData value.
 * Valid entries are sorted into an owned array and a locked array, keeping the server's order.
 * ABBoatData fills itself from a dictionary and judges its own validity; missing or unparseable
 * fields fall back to -1, an empty string, or true.
 */
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// This is a value type, so FromDefault and FromJsonDict change this copy and return it; callers
/// must use the returned value, as new ABBoatData().FromJsonDict(o) does.
/// </summary>
public struct ABBoatData
{
    public int    _id;
    public string name;
    public string unityTag;
    public bool   isOwned;

    public bool IsValid
    {
        // An id of 0 counts as valid. Only the -1 fallback, an empty name or an empty tag makes
        // the boat invalid.
        get { return this._id > -1 && this.name != null && this.name.Length > 0 && this.unityTag != null && this.unityTag.Length > 0; }
    }

    public ABBoatData FromDefault()
    {
        this._id      = -1;
        this.name     = string.Empty;
        this.unityTag = string.Empty;
        // Ownership defaults to true, so a boat whose entry lacks "isOwned" ends up in the owned
        // array.
        this.isOwned  = true;
        return this;
    }

    public ABBoatData FromJsonDict(Dictionary<string, object> dict)
    {
        if (dict == null)
        {
            return FromDefault();
        }

        object value;
        // The value's text form is parsed, so both the number 12 and the string "12" give 12;
        // anything else gives -1.
        if (!dict.TryGetValue("_id", out value) || value == null || !int.TryParse(value.ToString(), out this._id))
        {
            this._id = -1;
        }

        this.name     = dict.TryGetValue("name", out value) && value != null ? value.ToString() : string.Empty;
        this.unityTag = dict.TryGetValue("unityTag", out value) && value != null ? value.ToString() : string.Empty;
        if (!dict.TryGetValue("isOwned", out value) || value == null || !bool.TryParse(value.ToString(), out this.isOwned))
        {
            this.isOwned = true;
        }

        value = null;
        return this;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // Equality compares ids only, so two entries with the same id but different names are
        // equal.
        return ((ABBoatData)obj)._id == this._id;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return "{ _id : " + this._id + ", name : " + this.name + ", unityTag : " + this.unityTag + ", isOwned : " + this.isOwned + ", isValid : " + this.IsValid + " }";
    }
}

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to get the boats available to the player.
    /// </summary>
    public class ResponseGetBoats : ResponseBase<ResponseGetBoats>
    {
        public ABBoatData[] ownedBoats;
        public ABBoatData[] lockedBoats;

        public ResponseGetBoats()
          : base("scriptData", true)
        { }

        public override ResponseGetBoats FromDefault()
        {
            this.ownedBoats  = new ABBoatData[0];
            this.lockedBoats = new ABBoatData[0];
            return this;
        }

        public override ResponseGetBoats FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!this.CheckRC(dictRoot))
            {
                return this.FromDefault();
            }

            List<object> list = dictRoot["boats"] as List<object>;
            if (list == null || list.Count == 0)
            {
                // An empty or non-list "boats" value resets both arrays to empty without setting
                // IsValid.
                return FromDefault();
            }

            List<ABBoatData> owned = new List<ABBoatData>();
            List<ABBoatData> locked = new List<ABBoatData>();
            ABBoatData tmp;
            foreach (Dictionary<string, object> o in list)
            {
                tmp = new ABBoatData().FromJsonDict(o);
                // Entries with id -1, an empty name or an empty tag are dropped and do not count
                // toward validity.
                if (!tmp.IsValid)
                {
                    continue;
                }

                if (tmp.isOwned)
                {
                    owned.Add(tmp);
                }
                else
                {
                    locked.Add(tmp);
                }
            }

            ownedBoats = owned.ToArray();
            lockedBoats = locked.ToArray();

            // True when either array holds at least one boat; if every entry was dropped, this
            // sets IsValid to false.
            IsValid = ownedBoats.Length + lockedBoats.Length > 0;
            return this;
        }

        public override string ToString()
        {
            // Example: one owned boat and no locked boats gives "owned boats :", then a
            // tab-indented line with that boat, then "locked boats :".
            string output = "owned boats :";
            int length = ownedBoats.Length;
            for (int i = 0; i < length; i++)
            {
                output += "\n\t" + ownedBoats[i].ToString();
            }

            output += "\nlocked boats :";
            length = lockedBoats.Length;
            for (int i = 0; i < length; i++)
            {
                output += "\n\t" + lockedBoats[i].ToString();
            }

            return output;
        }
    }
}
