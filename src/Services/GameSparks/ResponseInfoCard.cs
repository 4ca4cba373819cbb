/*
 * Fills a player's info card from the infos object of a reply's script data: identity, friendship
 * and block flags, profile text and social links, country, elo and talririx ratings with their
 * ranks, XP and friend count. The reply is valid only when CheckResponse and CheckRC pass and
 * infos is a non-null object. Fields are updated key by key, so the same instance can be reused,
 * but keys absent from a later reply do not all reset.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    public class ResponseInfoCard : ResponseBase<ResponseInfoCard>
    {
        public string name;
        public string id;
        public string countryCode;
        public string countryName;
        public bool isMyFriend;
        public bool isConnected;
        public bool isCertified;
        public string description;

        public string facebook_url;
        public string tweet_name;
        public string instagram_tag;
        public string website_url;
        public bool invited;
        public bool blocked;

        public PlayerDetails.XPData XP;
        public PlayerDetails.EloData elo;
        public int rankELO;

        public int rankTALRIRIX;
        public PlayerDetails.TalririxData talririx;
        public int friendsCount;

        public ResponseInfoCard() : base("scriptData", true) { }

        public override ResponseInfoCard FromDefault() => this;

        public override ResponseInfoCard FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!CheckResponse(eventResponse))
                return FromDefault();

            if (!CheckRC(eventResponse))
                return FromDefault();

            // ContainsKey alone is not enough: GetGSData must also return a non-null object,
            // otherwise FromDefault is returned and no field changes.
            if (eventResponse.ScriptData != null && eventResponse.ScriptData.ContainsKey("infos"))
            {
                GSData _result_User;
                if ((_result_User = eventResponse.ScriptData.GetGSData("infos")) != null)
                {
                    // name, id and the two friendship flags change only when their key is present;
                    // a key holding null sets a flag to false through the ?? fallback.
                    if (_result_User.ContainsKey("name")) name = _result_User.GetString("name");
                    if (_result_User.ContainsKey("id")) id = _result_User.GetString("id");
                    if (_result_User.ContainsKey("isMyFriend")) isMyFriend = _result_User.GetBoolean("isMyFriend") ?? false;
                    if (_result_User.ContainsKey("isConnected")) isConnected = _result_User.GetBoolean("isConnected") ?? false;
                    // Unlike the fields above, isCertified, description and the four social links
                    // are reset to false or an empty string when their key is missing, so values
                    // from an earlier card do not remain.
                    if (_result_User.ContainsKey("isCertified")) isCertified = _result_User.GetBoolean("isCertified") ?? false;
                    else isCertified = false;
                    if (_result_User.ContainsKey("description")) description = _result_User.GetString("description");
                    else description = string.Empty;

                    if (_result_User.ContainsKey("facebook_url")) facebook_url = _result_User.GetString("facebook_url");
                    else facebook_url = string.Empty;

                    if (_result_User.ContainsKey("tweet_name")) tweet_name = _result_User.GetString("tweet_name");
                    else tweet_name = string.Empty;

                    if (_result_User.ContainsKey("instagram_tag")) instagram_tag = _result_User.GetString("instagram_tag");
                    else instagram_tag = string.Empty;

                    if (_result_User.ContainsKey("website_url")) website_url = _result_User.GetString("website_url");
                    else website_url = string.Empty;

                    // invited and blocked follow the first pattern and keep their old value when
                    // their key is absent.
                    if (_result_User.ContainsKey("invited")) invited = _result_User.GetBoolean("invited") ?? false;
                    if (_result_User.ContainsKey("blocked")) blocked = _result_User.GetBoolean("blocked") ?? false;

                    if (_result_User.ContainsKey("elo"))
                    {
                        // The whole elo object goes to EloData, while rankELO is set only when
                        // rank holds an integer. For elo {rank: 12}, rankELO becomes 12; for elo
                        // without rank, it keeps its previous value.
                        elo = new PlayerDetails.EloData(_result_User.GetGSData("elo"));

                        if (_result_User.GetGSData("elo").ContainsKey("rank"))
                        {
                            if (_result_User.GetGSData("elo").GetInt("rank").HasValue)
                            {
                                rankELO = _result_User.GetGSData("elo").GetInt("rank").Value;
                            }
                        }
                    }

                    // Both country fields are read only when the country object has a code key;
                    // countryName is then taken from its name key.
                    if (_result_User.ContainsKey("country") && _result_User.GetGSData("country").ContainsKey("code"))
                    {
                        countryCode = _result_User.GetGSData("country").GetString("code");
                    }

                    if (_result_User.ContainsKey("country") && _result_User.GetGSData("country").ContainsKey("code"))
                    {
                        countryName = _result_User.GetGSData("country").GetString("name");
                    }

                    if (_result_User.ContainsKey("talririx"))
                    {
                        // talririx mirrors elo: the object builds TalririxData, and an integer
                        // rank sets rankTALRIRIX.
                        talririx = new PlayerDetails.TalririxData(_result_User.GetGSData("talririx"));

                        if (_result_User.GetGSData("talririx").ContainsKey("rank"))
                        {
                            if (_result_User.GetGSData("talririx").GetInt("rank").HasValue)
                            {
                                rankTALRIRIX = _result_User.GetGSData("talririx").GetInt("rank").Value;
                            }
                        }
                    }

                    if (_result_User.ContainsKey("XP"))
                    {
                        XP = new PlayerDetails.XPData(_result_User.GetGSData("XP"));
                    }

                    // friendsCount changes only when the key holds an integer, so a null or
                    // missing count keeps the last value.
                    if (_result_User.ContainsKey("friendsCount"))
                    {
                        if (_result_User.GetInt("friendsCount").HasValue)
                        {
                            friendsCount = _result_User.GetInt("friendsCount").Value;
                        }
                    }

                    IsValid = true;

                    return this;
                }
            }

            return FromDefault();
        }

        public override string ToString() => "ResponseInfoCard";
    }
}
