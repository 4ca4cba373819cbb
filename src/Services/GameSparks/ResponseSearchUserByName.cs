/*
 * Turns a user search reply into UserResearched entries, one per item of the res array. Display
 * name, country, id and certification come from each item's top level, its scriptData object and
 * its _id object. Results are appended to ListUserResearched, which is created once with the
 * instance and not cleared by this method, so entries from earlier calls stay in the list.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseSearchUserByName : ResponseBase<ResponseSearchUserByName>
    {
        public List<UserResearched> ListUserResearched = new List<UserResearched>();

        public ResponseSearchUserByName() : base("scriptData", true) { }

        public override ResponseSearchUserByName FromDefault() => this;

        public override ResponseSearchUserByName FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            if (eventResponse.ScriptData != null)
            {
                List<GSData> response = eventResponse.ScriptData.GetGSDataList("res");
                if (response != null && response.Count > 0)
                {
                    foreach (var playerInfo in response)
                    {
                        UserResearched user = new UserResearched();

                        // Each property is set only when its key path exists; the id is the $oid
                        // string inside the _id object.
                        if (playerInfo.ContainsKey("displayName")) user.displayName = playerInfo.GetString("displayName");

                        if (playerInfo.ContainsKey("scriptData")  && playerInfo.GetGSData("scriptData").ContainsKey("country"))
                            user.country = playerInfo.GetGSData("scriptData").GetString("country");
                        
                        if (playerInfo.ContainsKey("_id")  && playerInfo.GetGSData("_id").ContainsKey("$oid"))
                            user.idUser = playerInfo.GetGSData("_id").GetString("$oid");

                        // isCertified needs scriptData, the isCertified key and a non-null
                        // boolean; any gap sets it to false.
                        if (playerInfo.ContainsKey("scriptData")  && playerInfo.GetGSData("scriptData").ContainsKey("isCertified")
                            && playerInfo.GetGSData("scriptData").GetBoolean("isCertified").HasValue)
                        {
                            user.isCertified = playerInfo.GetGSData("scriptData").GetBoolean("isCertified").Value;
                        }
                        else
                            user.isCertified = false;


                        ListUserResearched.Add(user);
                    }

                    // Validity requires at least one result: an absent or empty res array falls
                    // through to FromDefault, which leaves the instance as it was.
                    IsValid = true;

                    return this;
                }                    
            }

            return FromDefault();
        }

        public override string ToString() => "ResponseSearchUserByName";
    }
}
