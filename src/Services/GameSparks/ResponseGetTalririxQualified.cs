/*
 * Parses a list of qualified players. Each entry of list goes through Data.FromJsonDict, which
 * returns null for entries lacking a name or a parsable dateQualified, and the rest are kept in
 * DataPlayers. Pagination is set to null on every path here.
 */
using System.Collections.Generic;

namespace Services.GameSparks
{
    public class ResponseGetTalririxQualified : ResponseBase<ResponseGetTalririxQualified>
    {
        public PaginationData Pagination;
        public List<Data> DataPlayers = new List<Data>();

        public ResponseGetTalririxQualified() : base("scriptData", true) { }

        public override ResponseGetTalririxQualified FromDefault()
        {
            DataPlayers.Clear();
            Pagination = null;

            return this;
        }

        public override ResponseGetTalririxQualified FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A failed CheckRC, a missing or non-list list key, or an empty list each clear the
            // previous players.
            if (!CheckRC(dictRoot)) return FromDefault();
            if (!dictRoot.ContainsKey("list")) return FromDefault();

            List<object> listPlayer = dictRoot["list"] as List<object>;
            int c;

            if (listPlayer == null || (c = listPlayer.Count) == 0) return FromDefault();

            DataPlayers.Clear();
            for (int i = 0; i < c; i++)
            {
                Data rp = Data.FromJsonDict(listPlayer[i] as Dictionary<string, object>);
                if (rp == null) continue;

                DataPlayers.Add(rp);
            }

            Pagination = null;
            // Valid only when at least one player entry was accepted.
            IsValid = DataPlayers.Count > 0;

            return this;
        }

        public class Data
        {
            public string name;
            public long dateQualified;
            public string country;
            public int xp;
            public string userId;
            public bool isCertified;

            public static Data FromJsonDict(Dictionary<string, object> dictRoot)
            {
                if (dictRoot == null) return null;

                Data d = new Data();
                object obj;

                if (!dictRoot.TryGetValue("name", out obj) || obj == null || (d.name = obj.ToString()).Length == 0)
                    return null;

                // A player without a parsable dateQualified is rejected entirely. The value
                // arrives in milliseconds and is stored in seconds.
                if (!dictRoot.TryGetValue("dateQualified", out obj) || obj == null || !long.TryParse(obj.ToString(), out d.dateQualified))
                    return null;

                d.dateQualified /= 1000;

                // The cntry key is read first, and country only when cntry is missing or empty. If
                // both are absent, country stays null.
                if (!dictRoot.TryGetValue("cntry", out obj) || obj == null || (d.country = obj.ToString()).Length == 0) d.country = null;
                if (string.IsNullOrEmpty(d.country))
                    if (!dictRoot.TryGetValue("country", out obj) || obj == null || (d.country = obj.ToString()).Length == 0) d.country = null; // fix old account

                // Optional fields get defaults instead of rejecting the player: xp 0, userId null
                // when empty, isCertified false.
                if (!dictRoot.TryGetValue("xp", out obj) || obj == null || !int.TryParse(obj.ToString(), out d.xp)) d.xp = 0;
                if (!dictRoot.TryGetValue("userId", out obj) || obj == null || (d.userId = obj.ToString()).Length == 0) d.userId = null;
                if (!dictRoot.TryGetValue("isCertified", out obj) || obj == null || !bool.TryParse(obj.ToString(), out d.isCertified)) d.isCertified = false;

                return d;
            }
        }
    }
}
