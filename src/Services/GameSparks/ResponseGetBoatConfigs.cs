/*
 * Parses the boat configuration list under "res" into Data and builds two lookups, from boat name
 * and from boat id, to each config's position in Data. An entry is skipped if it has no positive
 * id, has no name, or equals a config already kept.
 */
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// GameSparks ResponseBase to get the boat configurations.
    /// </summary>
    public class ResponseGetBoatConfigs : ResponseBase<ResponseGetBoatConfigs>
    {
        /// <summary>
        /// Data, NamesIndex and IdIndex are filled together, and every value in the two lookups is
        /// a position in Data.
        /// </summary>
        public List<GSBoatConfig> Data = new List<GSBoatConfig>();
        public Dictionary<string, int> NamesIndex = new Dictionary<string, int>();
        public Dictionary<int, int>    IdIndex    = new Dictionary<int, int>();

        public ResponseGetBoatConfigs()
          : base("scriptData", true)
        { }

        public override ResponseGetBoatConfigs FromDefault()
        {
            Data.Clear();
            NamesIndex.Clear();
            IdIndex.Clear();
            return this;
        }

        public override ResponseGetBoatConfigs FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // Clearing first means a reused instance never mixes old configs with new ones.
            FromDefault();

            if (!CheckRC(dictRoot) || !dictRoot.ContainsKey("res"))
            {
                return this;
            }

            List<object> list = dictRoot["res"] as List<object>;
            if (list == null)
            {
                return this;
            }

            int size = list.Count;
            if (size == 0)
            {
                return this;
            }

            GSBoatConfig config;
            int index;
            foreach (object row in list)
            {
                config = new GSBoatConfig().FromJsonDict(row as Dictionary<string, object>);
                if (config.General.BoatId <= 0 || string.IsNullOrEmpty(config.General.Name) || Data.Contains(config))
                {
                    continue;
                }

                // The index is taken before Add, so the first kept config gets 0 and the second
                // gets 1. A later config with the same name or id replaces that lookup entry, so
                // the key then points at the later config.
                index = Data.Count;
                Data.Add(config);
                NamesIndex[config.General.Name] = index;
                IdIndex[config.General.BoatId]  = index;
            }

            // Valid only when at least one config passed the filter.
            IsValid = Data.Count > 0;
            return this;
        }
    }
}
