/*
 * Validates the reply to registering the player in the Talririx mode; the return code alone
 * decides, and no payload is read.
 */
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase called to register a player to the Talririx mode.
    /// </summary>
    public class ResponseTalririxUserRegister : ResponseBase<ResponseTalririxUserRegister>
    {
        public ResponseTalririxUserRegister()
          : base("scriptData", true)
        { }

        public override ResponseTalririxUserRegister FromDefault()
        {
            return this;
        }

        public override ResponseTalririxUserRegister FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // On a failed code FromDefault returns this unchanged, so IsValid is not set.
            if (!CheckRC(dictRoot))
            {
                return FromDefault();
            }
            
            IsValid = true;
            return this;
        }
    }
}
