/*
 * Turns the reply to accepting a Raid challenge into a map of free helps, keeping each key as
 * received and flagging it true when its value is a positive number.
 */
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to accept a Raid challenge sent by a player.
    /// </summary>
    public class ResponseDuelAcceptChallenge : ResponseBase<ResponseDuelAcceptChallenge>
    {
        /// <summary>
        /// FromJsonDict fills this map: "3" or 1.5 gives true, while "0", a negative number or a
        /// non-numeric value gives false.
        /// </summary>
        public Dictionary<string, bool> FreeHelps;

        public ResponseDuelAcceptChallenge()
          : base("scriptData", true)
        { }

        public override ResponseDuelAcceptChallenge FromDefault()
        {
            return this;
        }

        public override ResponseDuelAcceptChallenge FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // On a failed return code FromDefault returns this unchanged, so FreeHelps keeps
            // whatever it held and IsValid is not set.
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }

            Dictionary<string, object> dictFreeHelps = dictRoot.ContainsKey("freeHelps") ? dictRoot["freeHelps"] as Dictionary<string, object> : null;
            // A reply without a "freeHelps" object still ends valid, with an empty map.
            FreeHelps = new Dictionary<string, bool>();
            if (dictFreeHelps != null)
            {
                foreach (var item in dictFreeHelps)
                {
                    bool value = false;
                    float amount = 0f;
                    if (float.TryParse(item.Value.ToString(), out amount))
                    {
                        value = amount > 0f;
                    }

                    FreeHelps.Add(item.Key, value);
                }
            }

            IsValid = true;
            return this;
        }

        public override string ToString()
        {
            return "ResponseDuelAcceptChallenge";
        }
    }
}
