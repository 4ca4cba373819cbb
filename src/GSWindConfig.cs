/*
 * Holds wind settings parsed from a string-keyed dictionary and prints them as JSON through
 * Unity's JsonUtility. Each nested class has a FromJsonDict that fills its fields and returns
 * itself, so calls chain onto new instances. The top-level FromJsonDict drives the nested ones for
 * the amplitude list, the sinusoid and the wind shadow. Every number is parsed from its value's
 * ToString, and a missing, null or unparsable value gets a fixed fallback for that field. Lists
 * are read only from List<object> values, and their items are cast to dictionaries with as.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Config;

[System.Serializable]
public class GSWindConfig {
    [System.Serializable]
    public class GSWindConfigAmplitudeVsTWS {
        public float tws;
        public float dTws;
        public float dTwd;

        /// <summary>
        /// These 20s hold only until FromJsonDict runs, because it falls back to 1 for every
        /// missing or bad key.
        /// </summary>
        public GSWindConfigAmplitudeVsTWS() {
            this.tws = 20.0f;
            this.dTws = 20.0f;
            this.dTwd = 20.0f;
        }

        /// <summary>
        /// dictRoot must not be null; callers pass each list item through an as-cast, which gives
        /// null for anything that isn't a dictionary.
        /// </summary>
        public GSWindConfigAmplitudeVsTWS FromJsonDict(Dictionary<string, object> dictRoot) {
            object value = null;
            // TryParse writes straight into the field and writes 0 when it fails; the fallback
            // assignment then replaces that 0. For example, "abc" ends as 1, while "7.5" gives
            // 7.5.
            if (!dictRoot.TryGetValue("tws", out value) || value == null || !float.TryParse(value.ToString(), out this.tws))
                this.tws = 1.0f;
            if (!dictRoot.TryGetValue("dTws", out value) || value == null || !float.TryParse(value.ToString(), out this.dTws))
                this.dTws = 1.0f;
            if (!dictRoot.TryGetValue("dTwd", out value) || value == null || !float.TryParse(value.ToString(), out this.dTwd))
                this.dTwd = 1.0f;

            return this;
        }
    }

    [System.Serializable]
    public class GSWindConfigSinusoidItem {
        public int periodMin;
        public int periodMax;
        public float twsCorr;
        public float twdCorr;
        public float wlCorr;

        public GSWindConfigSinusoidItem() {

        }

        public GSWindConfigSinusoidItem FromJsonDict(Dictionary<string, object> dictRoot) {
            object value = null;
            // Missing periods become 0 and missing corrections become 1; for example,
            // {"periodMin":"30"} gives periodMin 30, periodMax 0 and every correction 1.
            if (!dictRoot.TryGetValue("periodMin", out value) || value == null || !int.TryParse(value.ToString(), out this.periodMin))
                this.periodMin = 0;
            if (!dictRoot.TryGetValue("periodMax", out value) || value == null || !int.TryParse(value.ToString(), out this.periodMax))
                this.periodMax = 0;
            if (!dictRoot.TryGetValue("twsCorr", out value) || value == null || !float.TryParse(value.ToString(), out this.twsCorr))
                this.twsCorr = 1.0f;
            if (!dictRoot.TryGetValue("twdCorr", out value) || value == null || !float.TryParse(value.ToString(), out this.twdCorr))
                this.twdCorr = 1.0f;
            if (!dictRoot.TryGetValue("wlCorr", out value) || value == null || !float.TryParse(value.ToString(), out this.wlCorr))
                this.wlCorr = 1.0f;

            return this;
        }
    }

    [System.Serializable]
    public class GSWindConfigSinusoid {
        public List<GSWindConfigSinusoidItem> mean;
        public List<GSWindConfigSinusoidItem> local;

        public GSWindConfigSinusoid() {
            this.mean = new List<GSWindConfigSinusoidItem>();
            this.local = new List<GSWindConfigSinusoidItem>();
        }

        public GSWindConfigSinusoid FromJsonDict(Dictionary<string, object> dictRoot) {
            object value = null;
            // A missing key or a value that isn't List<object> leaves the list empty as the
            // constructor made it. Items are appended, so parsing into the same instance twice
            // doubles them.
            if (dictRoot.TryGetValue("mean", out value) && value is List<object>) {
                List<object> list = value as List<object>;
                foreach (var item in list) {
                    GSWindConfigSinusoidItem newWindConfigData = new GSWindConfigSinusoidItem().FromJsonDict(item as Dictionary<string, object>);
                    this.mean.Add(newWindConfigData);
                }
            }
            if (dictRoot.TryGetValue("local", out value) && value is List<object>) {
                List<object> list = value as List<object>;
                foreach (var item in list) {
                    GSWindConfigSinusoidItem newWindConfigData = new GSWindConfigSinusoidItem().FromJsonDict(item as Dictionary<string, object>);
                    this.local.Add(newWindConfigData);
                }
            }

            return this;
        }
    }
    
    [System.Serializable]
    public class GSWindConfigWindShadowItem {
        public float dAwa;
        public float dTws;
        public float dTwd;

        public GSWindConfigWindShadowItem() {

        }

        public GSWindConfigWindShadowItem FromJsonDict(Dictionary<string, object> dictRoot) {
            object value = null;
            // Each of the three deltas falls back to 1 on its own.
            if (!dictRoot.TryGetValue("dAwa", out value) || value == null || !float.TryParse(value.ToString(), out this.dAwa))
                this.dAwa = 1.0f;
            if (!dictRoot.TryGetValue("dTws", out value) || value == null || !float.TryParse(value.ToString(), out this.dTws))
                this.dTws = 1.0f;
            if (!dictRoot.TryGetValue("dTwd", out value) || value == null || !float.TryParse(value.ToString(), out this.dTwd))
                this.dTwd = 1.0f;

            return this;
        }
    }

    [System.Serializable]
    public class GSWindConfigWindShadow {
        public float scaleFactor;
        public int dropOffRate;
        public int twaCutOff;
        public int twaSpread;
        public int coneSize;
        public float hullLengthMultiplier;
        public List<GSWindConfigWindShadowItem> upwind;
        public List<GSWindConfigWindShadowItem> downwind;

        public GSWindConfigWindShadow() {
            this.upwind = new List<GSWindConfigWindShadowItem>();
            this.downwind = new List<GSWindConfigWindShadowItem>();
        }

        /// <summary>
        /// Missing or bad numbers fall back to 1.75 for scaleFactor and 10 for each integer.
        /// hullLengthMultiplier falls back to 0.
        /// </summary>
        public GSWindConfigWindShadow FromJsonDict(Dictionary<string, object> dictRoot) {
            object value = null;
            if (!dictRoot.TryGetValue("scaleFactor", out value) || value == null || !float.TryParse(value.ToString(), out this.scaleFactor))
                this.scaleFactor = 1.75f;
            if (!dictRoot.TryGetValue("dropOffRate", out value) || value == null || !int.TryParse(value.ToString(), out this.dropOffRate))
                this.dropOffRate = 10;
            if (!dictRoot.TryGetValue("twaCutOff", out value) || value == null || !int.TryParse(value.ToString(), out this.twaCutOff))
                this.twaCutOff = 10;
            if (!dictRoot.TryGetValue("twaSpread", out value) || value == null || !int.TryParse(value.ToString(), out this.twaSpread))
                this.twaSpread = 10;
            if (!dictRoot.TryGetValue("coneSize", out value) || value == null || !int.TryParse(value.ToString(), out this.coneSize))
                this.coneSize = 10;
            // This reads the hull length multiplier as a float.
            if (!dictRoot.TryGetValue("hullLengthMultiplier", out value) || value == null || !float.TryParse(value.ToString(), out this.hullLengthMultiplier))
                this.hullLengthMultiplier = 0.0f;
            // upwind and downwind are read like the sinusoid lists, by appending to the lists the
            // constructor created.
            if (dictRoot.TryGetValue("upwind", out value) && value is List<object>) {
                List<object> list = value as List<object>;
                foreach (var item in list) {
                    GSWindConfigWindShadowItem newWindConfigData = new GSWindConfigWindShadowItem().FromJsonDict(item as Dictionary<string, object>);
                    this.upwind.Add(newWindConfigData);
                }
            }
            if (dictRoot.TryGetValue("downwind", out value) && value is List<object>) {
                List<object> list = value as List<object>;
                foreach (var item in list) {
                    GSWindConfigWindShadowItem newWindConfigData = new GSWindConfigWindShadowItem().FromJsonDict(item as Dictionary<string, object>);
                    this.downwind.Add(newWindConfigData);
                }
            }

            return this;
        }
    }

    /// <summary>
    /// These initial values last only until FromJsonDict, which applies its own fallbacks: the
    /// three ratios become 1, not 0, and description becomes "desc".
    /// </summary>
    public int _id = 0;
    public string description = null;
    public float tws_ratio = 0.0f;
    public float twd_ratio = 0.0f;
    public float period_ratio = 0.0f;
    public float twd_offset = 0.0f;
    public bool mean_wind_osci = false;
    public List<GSWindConfigAmplitudeVsTWS> wind_amplitude_vs_tws = new List<GSWindConfigAmplitudeVsTWS>();
    /// <summary>
    /// source stays null until FromJsonDict builds it, so code that runs before parsing sees null.
    /// </summary>
    public List<int> source = null;

    public GSWindConfigSinusoid sinusoid;
    public GSWindConfigWindShadow windShadow;

    /// <summary>
    /// FromJsonDict doesn't read Seed, WindDirectionMean or WindSpeedMean, so parsing leaves them
    /// as they are.
    /// </summary>
    public int Seed = 111;
    public float WindDirectionMean = 0.0f;
    public float WindSpeedMean = 20.0f;

    public GSWindConfig() { }

    public GSWindConfig(WindConfig config) {
        if (config == null) {
            return;
        }
        
    }
    
    public static WindConfig FromGSResponse(GSWindConfig gs) {
        return new WindConfig(gs);
    }

    public static GSWindConfig ToGSWindConfig(WindConfig config) {
        return new GSWindConfig(config);
    }

    public GSWindConfig FromJsonDict(Dictionary<string, object> dictRoot) {
        object value;
        if (!dictRoot.TryGetValue("_id", out value) || value == null || !int.TryParse(value.ToString(), out this._id))
            this._id = 0;

        // The assignment inside the condition stores the string first, and an empty result is then
        // replaced by "desc"; a missing or null value also gives "desc".
        if (!dictRoot.TryGetValue("description", out value) || value == null || (this.description = value.ToString()).Length == 0)
            this.description = "desc";
        if (!dictRoot.TryGetValue("tws_ratio", out value) || value == null || !float.TryParse(value.ToString(), out this.tws_ratio))
            this.tws_ratio = 1.0f;
        if (!dictRoot.TryGetValue("twd_ratio", out value) || value == null || !float.TryParse(value.ToString(), out this.twd_ratio))
            this.twd_ratio = 1.0f;
        if (!dictRoot.TryGetValue("period_ratio", out value) || value == null || !float.TryParse(value.ToString(), out this.period_ratio))
            this.period_ratio = 1.0f;
        if (!dictRoot.TryGetValue("twd_offset", out value) || value == null || !float.TryParse(value.ToString(), out this.twd_offset))
            this.twd_offset = 0.0f;
        // bool.TryParse ignores case, so "True" and "false" both parse; any other text gives
        // false.
        if (!dictRoot.TryGetValue("mean_wind_osci", out value) || value == null || !bool.TryParse(value.ToString(), out this.mean_wind_osci))
            this.mean_wind_osci = false;

        // This list and source are replaced rather than appended, so parsing twice into the same
        // instance doesn't pile up items.
        this.wind_amplitude_vs_tws = new List<GSWindConfigAmplitudeVsTWS>();
        if (dictRoot.TryGetValue("wind_amplitude_vs_tws", out value) && value is List<object>) {
            List<object> list = value as List<object>;
            foreach (var item in list) {
                GSWindConfigAmplitudeVsTWS newWindConfigData = new GSWindConfigAmplitudeVsTWS().FromJsonDict(item as Dictionary<string, object>);
                this.wind_amplitude_vs_tws.Add(newWindConfigData);
            }
        }

        this.source = new List<int>();
        if (dictRoot.TryGetValue("source", out value) && value is List<object>) {
            List<object> list = value as List<object>;
            foreach (var item in list) {
                // Source items that don't parse as int are dropped rather than defaulted; for
                // example, [1, "x", 3] gives [1, 3].
                int newSource = 0;
                if (int.TryParse(item.ToString(), out newSource))
                    this.source.Add(newSource);
            }
        }

        // Only the key's presence is checked here, and a missing key gives null. The value is cast
        // with as before it reaches the nested FromJsonDict.
        this.sinusoid = dictRoot.TryGetValue("sinusoid", out value) ? new GSWindConfigSinusoid().FromJsonDict(value as Dictionary<string, object>) : null;
        
        this.windShadow = dictRoot.TryGetValue("windShadow", out value) ? new GSWindConfigWindShadow().FromJsonDict(value as Dictionary<string, object>) : null;

        return this;
    }

    /// <summary>
    /// JsonUtility writes the public fields, including the nested [Serializable] classes and their
    /// lists.
    /// </summary>
    public override string ToString() {
        return JsonUtility.ToJson(this);
    }
}
