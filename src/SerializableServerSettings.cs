/*
 * Holds the game configuration sent by the server and turns a loosely typed JSON dictionary into
 * typed fields, falling back to fixed values wherever a key is missing, null or unparsable.
 * FromJsonDict reads scalar settings first, then the nested structs for currency caps, game
 * points, speed-up prices, XP, boat assets, upgrades and features, and finally the per-platform
 * version table. That table feeds currentPlatformVersion, which drives the obsolete-app check and
 * the asset bundle version and URL. FromDefault and FromJsonDict both change this instance and
 * return it, so either can be chained straight after construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

[System.Serializable]
public class SerializableServerSettings
{
    public long timeStamp;
    public string _id;
    public string server_name;
    public string server_stage;
    public int globalConfigCacheExpiryTimeMinutes;
    public float playerStateUpdateRadius;
    public bool collision3DEnabled;
    public bool panicModeEnabled;
    public string pathToStatic;
    public string assetBundleDir;
    public int talririxCurrentSeason;
    public int talririxLastSeason;
    public long talririxLastCalc;
    public int nbQualified;
    public CanMax canMax;
    public GamePoints gamePoints;
    public SpeedUp speedUp;
    /// <summary>
    /// FromDefault and FromJsonDict both set 120 when no value is given, so this initialiser only
    /// matters for instances that never pass through either of them.
    /// </summary>
    public int AFKDelayInSeconds = 500000;
    public XPSettings xpSettings;
    /// <summary>
    /// FromDefault and FromJsonDict rebuild this list with the same Star asset first, so after
    /// either call it is never empty.
    /// </summary>
    public List<BoatAsset> boatAssets = new List<BoatAsset>() { new BoatAsset(40, "star", "Star", -1, "Star") };
    public List<BoatsDecorationsManager.Decoration> boatDecorations;
    public BoatUpgrades Upgrades;
    public int usersSearchDelay;
    /// <summary>
    /// Seconds between sends; FromJsonDict logs a warning whenever the server overrides it.
    /// </summary>
    public float SendRateS = 0.1f;
    public int certifiedDescMaxNumChars = 1000;
    /// <summary>
    /// FromJsonDict only replaces this when the "talririxText" key exists; FromDefault leaves it as
    /// it is.
    /// </summary>
    public Dictionary<string, string> talririxTexts;

    /// <summary>
    /// Marker inside asset bundle directories that is swapped for the asset bundle version when a
    /// URL is built.
    /// </summary>
    const string VersionPlaceholder = "%version%";
    const string DefaultAssetBundleDir = "http://static.example/ressources/WebGL/obraren/AssetBundles/%version%";
    const string DefaultAssetBundleVersion = "20170608";

    public DataFeatures Features;

    /// <summary>
    /// Reads from currentPlatformVersion, so with no entry for the current key the answer comes
    /// from a freshly built PlatformVersion.
    /// </summary>
    public bool IsAppVersionObsolete
    {
        get { return this.currentPlatformVersion.IsObsolete; }
    }

    #region Version dictionary per platform

    const string versionsKey = "versions";
    const string androidVersionsKey = "android";
    const string iOSVersionsKey = "ios";
    const string webGLVersionsKey = "webgl";
    const string windowsVersionsKey = "win";
    const string osxVersionsKey = "osx";
    const string linuxVersionsKey = "linux";
    const string defaultVersionsKey = "default";

    /// <summary>
    /// Keyed by the platform key constants above; FromJsonDict fills it only with keys from that
    /// fixed set.
    /// </summary>
    public Dictionary<string, PlatformVersion> versions;

    /// <summary>
    /// Returns the Android key whatever platform the app runs on, so every lookup and insert in
    /// this class goes through the "android" entry.
    /// </summary>
    public string currentPlatformKey
    {
        get
        {
            return androidVersionsKey;
        }
    }

    /// <summary>
    /// Never returns null: when the table is null or lacks the key, a new PlatformVersion is built
    /// on each call, and changes made to that object are not stored anywhere.
    /// </summary>
    public PlatformVersion currentPlatformVersion
    {
        get
        {
            if (this.versions != null && this.currentPlatformKey != null && this.versions.ContainsKey(this.currentPlatformKey))
            {
                return this.versions[this.currentPlatformKey];
            }
            return new PlatformVersion();
        }
    }

    /// <summary>
    /// Order of choice: the platform's own currentAssetBundleVersion if non-empty, else the nested
    /// Value of MostRecentVersionAccepted if that is set, else DefaultAssetBundleVersion.
    /// </summary>
    public string currentAssetBundleVersion
    {
        get
        {
            var ret = DefaultAssetBundleVersion;
            if (!string.IsNullOrEmpty(this.currentPlatformVersion.currentAssetBundleVersion))
            {
                ret = this.currentPlatformVersion.currentAssetBundleVersion;
            }
            else if (this.currentPlatformVersion.MostRecentVersionAccepted != null)
            {
                ret = this.currentPlatformVersion.MostRecentVersionAccepted.Value.Value;
            }
            return ret;
        }
    }

    /// <summary>
    /// Overwrites the assetBundleDir field as a side effect, so ToString afterwards shows the live
    /// or preview directory instead of the parsed or default one. For a version "V" with isProd
    /// true the result is the live directory followed by "V/".
    /// </summary>
    public string currentAssetBundleUrl(bool isProd)
    {
        assetBundleDir = isProd
                    ? "https://static.example/inshore/assetBundles/live/" + VersionPlaceholder
                    : "https://static.example/inshore/assetBundles/preview/" + VersionPlaceholder;
        return assetBundleDir.Replace(VersionPlaceholder, currentAssetBundleVersion) + "/";
    }

    /// <summary>
    /// Returns true only when the version was stored under the current platform key; an empty
    /// version or an empty key returns false with nothing changed.
    /// </summary>
    public bool InsertAssetBundleVersion(string abVersion, bool canOverride = false)
    {
        if (string.IsNullOrEmpty(abVersion))
        {
            return false;
        }
        var key = this.currentPlatformKey;
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        PlatformVersion pv;
        // With no entry for this platform yet, a fresh PlatformVersion receives the version first.
        if (!this.versions.TryGetValue(key, out pv))
        {
            // Add default version for this platform.
            pv = new PlatformVersion();
            if (!pv.InsertAssetBundleVersion(abVersion, canOverride))
            {
                return false;
            }
            // The new entry is added only after its insert succeeded, so a refused version leaves
            // the table untouched.
            this.versions.Add(key, pv);
            return true;
        }

        if (!pv.InsertAssetBundleVersion(abVersion, canOverride))
        {
            return false;
        }
        // The updated value is written back under the same key.
        this.versions[key] = pv;
        return true;
    }

    #endregion

    public override string ToString()
    {
        // Opens a Unity rich-text colour tag that the closing "</color>" at the end of the method
        // matches.
        var builder = new StringBuilder("<color=#00ff44>[Server Settings]\n\n");

        builder
        .Append(" AssetBundle dir : ").Append(assetBundleDir)
        .Append(",  Current App version " + currentPlatformVersion.ToString())
        .Append(",  Current App " + Application.version + " obsolete ? " + IsAppVersionObsolete)
        .Append(",  Current platform app accepted range  : " + currentPlatformVersion.OlderVersionAccepted
                        + " - " + currentPlatformVersion.MostRecentVersionAccepted)
        .Append(",  Current platform Asset bundle version : ").Append(currentAssetBundleVersion)
        .Append(",  All versions : ");

        // Each platform entry is printed as "{key : value}" with no separator between entries.
        if (this.versions != null)
        {
            foreach (var kv in this.versions)
            {
                var vers = "{" + kv.Key + " : " + kv.Value.ToString() + "}";
                builder.Append(vers + "");
            }
            builder.Append(" }");
        }
        else
        {
            builder.Append("{}");
        }

        builder
        .Append("{")
        .Append("\n_id : ").Append(this._id)
        .Append(",\nserver_name : ").Append(this.server_name)
        .Append(",\nserver_stage : ").Append(this.server_stage)
        .Append(",\nglobalConfigCacheExpiryTimeMinutes : ").Append(this.globalConfigCacheExpiryTimeMinutes)
        .Append(",\nplayerStateUpdateRadius : ").Append(this.playerStateUpdateRadius)
        .Append(",\ncollision3DEnabled : ").Append(this.collision3DEnabled)
        .Append(",\npanicMode : ").Append(this.panicModeEnabled)
        .Append(",\npathToStatic : ").Append(this.pathToStatic)
        .Append(",\nAssetBundle dir :  ").Append(this.assetBundleDir)
        .Append(",\nCurrent App version :  ").Append(this.currentPlatformVersion.ToString());

        builder.Append(",\nBoat assets : [");
        {
            // A null list is treated as empty, so only the surrounding brackets are printed.
            int atc = (this.boatAssets == null) ? 0 : this.boatAssets.Count;
            for (int i = 0; i < atc; ++i)
            {
                var ba = this.boatAssets[i];
                // Every asset except the last is followed by a comma.
                if (i == atc - 1)
                {
                    builder.AppendFormat("\n\t{0}", ba.ToString());
                }
                else
                {
                    builder.AppendFormat("\n\t{0},", ba.ToString());
                }
            }
        }
        builder.Append("\n]");

        // Upgrades is a struct and cannot be null here; its ToString handles null arrays itself.
        builder.AppendFormat(",\nUpgrades : {0}", this.Upgrades.ToString());

        // talririxLastCalc holds seconds after FromJsonDict, and "d" asks for the short date
        // pattern.
        builder.AppendFormat(",\ntalririx last calc date : {0}", TimeUtils.TimeStampToDateTimeString(talririxLastCalc, "d"));

        return builder.Append("</color>").ToString();
    }

    /// <summary>
    /// Resets every field except timeStamp, talririxTexts, xpSettings, speedUp, canMax, gamePoints,
    /// SendRateS and certifiedDescMaxNumChars, which keep their current values.
    /// </summary>
    public SerializableServerSettings FromDefault()
    {
        // Same fallback id that FromJsonDict uses when "_id" is missing.
        _id = "AlvaRen";
        server_name = null;
        server_stage = null;
        globalConfigCacheExpiryTimeMinutes = 60;
        playerStateUpdateRadius = 500;
        collision3DEnabled = false;
        panicModeEnabled = false;
        pathToStatic = "https://static.example/inshore/images";
        talririxCurrentSeason = 0;
        talririxLastSeason = 0;
        talririxLastCalc = 0;
        nbQualified = 0;
        AFKDelayInSeconds = 120;
        versions = new Dictionary<string, PlatformVersion>();
        assetBundleDir = DefaultAssetBundleDir;
        boatAssets = new List<BoatAsset> { new BoatAsset(40, "star", "Star", -1, "Star") };
        boatDecorations = new List<BoatsDecorationsManager.Decoration>();
        // A null dictionary makes BoatUpgrades fall back to its defaults: empty price and duration
        // arrays and a max level of 1.
        Upgrades = BoatUpgrades.MakeFromJsonDict(null);
        usersSearchDelay = 500;
        // Turns the duel feature off.
        Features = new DataFeatures().FromDefault();
        return this;
    }


    /// <summary>
    /// Expects a non-null dictionary. Keys that are absent or unparsable mostly reset their field
    /// to a fallback value, but server_name and server_stage keep their previous values when their
    /// keys are missing, and talririxTexts and Features change only when their keys hold usable
    /// data.
    /// </summary>
    public SerializableServerSettings FromJsonDict(Dictionary<string, object> dictRoot)
    {
        object obj;

        if (dictRoot.TryGetValue("_id", out obj))
        {
            _id = obj.ToString();
        }
        else
        {
            _id = "AlvaRen";
        }
        if (dictRoot.TryGetValue("server_name", out obj))
        {
            server_name = obj.ToString();
        }

        // A missing key, a null value or text that is not an integer all end at 0; the same
        // pattern is used for the other numeric fields below.
        if (!dictRoot.TryGetValue("talririxCurrentSeason", out obj) || obj == null || !int.TryParse(obj.ToString(), out talririxCurrentSeason))
        {
            talririxCurrentSeason = 0;
        }
        if (!dictRoot.TryGetValue("talririxLastSeason", out obj) || obj == null || !int.TryParse(obj.ToString(), out talririxLastSeason))
        {
            talririxLastSeason = 0;
        }
        // The last season is never reported below the current one; for example current 5 and last
        // 3 leave both at 5.
        if (talririxLastSeason < talririxCurrentSeason)
        {
            talririxLastSeason = talririxCurrentSeason;
        }

        if (!dictRoot.TryGetValue("talririxLastCalc", out obj) || obj == null || !long.TryParse(obj.ToString(), out talririxLastCalc))
        {
            talririxLastCalc = 0;
        }
        else
        {
            // Integer division, for example 1700000123456 ms becomes 1700000123 s, with the
            // remainder dropped.
            talririxLastCalc = talririxLastCalc / 1000;     // convert milliseconds to seconds
        }

        if (!dictRoot.TryGetValue("nbQualified", out obj) || obj == null || !int.TryParse(obj.ToString(), out nbQualified))
        {
            nbQualified = 0;
        }

        if (dictRoot.TryGetValue("server_stage", out obj))
        {
            server_stage = obj.ToString();
        }

        if (!dictRoot.TryGetValue("globalConfigCacheExpiryTimeMinutes", out obj) || obj == null
                || !int.TryParse(obj.ToString(), out globalConfigCacheExpiryTimeMinutes))
        {
            globalConfigCacheExpiryTimeMinutes = 60;
        }

        if (!dictRoot.TryGetValue("playerStateUpdateRadius", out obj) || obj == null
                || !float.TryParse(obj.ToString(), out playerStateUpdateRadius))
        {
            playerStateUpdateRadius = 500;
        }

        if (!dictRoot.TryGetValue("collision3DEnabled", out obj) || obj == null
                || !bool.TryParse(obj.ToString(), out collision3DEnabled))
        {
            collision3DEnabled = false;
        }

        // The JSON key is "panicMode", while the field is named panicModeEnabled.
        if (!dictRoot.TryGetValue("panicMode", out obj) || obj == null
                || !bool.TryParse(obj.ToString(), out panicModeEnabled))
        {
            panicModeEnabled = false;
        }

        // A present but null value also takes the default images path.
        pathToStatic = dictRoot.TryGetValue("pathToStatic", out obj) && obj != null
                ? obj.ToString()
                : "https://static.example/inshore/images";
        int len = 0;
        if (pathToStatic != null && (len = pathToStatic.Length) > 0)
        {
            if (pathToStatic.IndexOf("http://") == 0)
            {
                pathToStatic = pathToStatic.Replace("http://", "https://");
                len = pathToStatic.Length;
            }
            // Eliminate trailing / if any.
            if (pathToStatic[len - 1] == '/')
            {
                // len is taken again after the https replacement, which makes the string one character
                // longer. The last-character check therefore looks at the new end.
                pathToStatic = pathToStatic.Substring(0, len - 1);
            }
        }

        if (!dictRoot.TryGetValue("AFKDelayInSeconds", out obj) || obj == null
                || !int.TryParse(obj.ToString(), out AFKDelayInSeconds))
        {
            AFKDelayInSeconds = 120;
        }

        // Parse talririx text dictionary.
        if (dictRoot.TryGetValue("talririxText", out obj))
        {
            var dictProps = obj as Dictionary<string, object>;
            this.talririxTexts = new Dictionary<string, string>();
            if (dictProps != null)
            {
                foreach (var kv in dictProps)
                {
                    this.talririxTexts[kv.Key] = kv.Value.ToString();
                }
            }
        }

        // The default struct has a null xpLevels list and zero race values, unlike a parsed one,
        // whose list is always created.
        if (!dictRoot.TryGetValue("xpSettings", out obj))
        {
            xpSettings = default(XPSettings);
        }
        else
        {
            xpSettings = new XPSettings(obj as Dictionary<string, object>);
        }

        if (!dictRoot.TryGetValue("speedUp", out obj))
        {
            speedUp = default(SpeedUp);
        }
        else
        {
            speedUp = new SpeedUp(obj as Dictionary<string, object>);
        }

        if (!dictRoot.TryGetValue("canMax", out obj))
        {
            canMax = default(CanMax);
        }
        else
        {
            canMax = new CanMax(obj as Dictionary<string, object>);
        }

        if (!dictRoot.TryGetValue("gamePoints", out obj))
        {
            gamePoints = default(GamePoints);
        }
        else
        {
            gamePoints = new GamePoints(obj as Dictionary<string, object>);
        }

        List<object> lst;
        // The built-in Star asset always comes first, and server assets are appended after it.
        boatAssets = new List<BoatAsset> { new BoatAsset(40, "star", "Star", -1, "Star") };
        if (dictRoot.TryGetValue("boatAssets", out obj))
        {
            if ((lst = obj as List<object>) != null)
            {
                BoatAsset ba;
                foreach (var o in lst)
                {
                    if (o is Dictionary<string, object>)
                    {
                        ba = new BoatAsset(o as Dictionary<string, object>);
                        // Contains compares the structs by value across all fields, so an entry is
                        // skipped only when every field matches one already in the list; two
                        // assets that share an _id but differ elsewhere are both kept.
                        if (!boatAssets.Contains(ba))
                        {
                            boatAssets.Add(ba);
                        }
                    }
                }
            }
        }
        BoatsDecorationsManager.Decoration deco;
        // Logos and colours end up in one list, logos first; entries that Make turns into null are
        // dropped.
        boatDecorations = new List<BoatsDecorationsManager.Decoration>();
        if (dictRoot.TryGetValue("logos", out obj))
        {
            if ((lst = obj as List<object>) != null)
            {
                foreach (var o in lst)
                {
                    deco = BoatsDecorationsManager.Decoration.Make(o as Dictionary<string, object>);
                    if (deco != null)
                    {
                        boatDecorations.Add(deco);
                    }
                }
            }
        }
        if (dictRoot.TryGetValue("colors", out obj))
        {
            if ((lst = obj as List<object>) != null)
            {
                foreach (var o in lst)
                {
                    deco = BoatsDecorationsManager.Decoration.Make(o as Dictionary<string, object>);
                    if (deco != null)
                    {
                        boatDecorations.Add(deco);
                    }
                }
            }
        }

        // When "upgrades" is missing or is not a dictionary, null is passed and the default
        // upgrades result.
        Upgrades = BoatUpgrades.MakeFromJsonDict(dictRoot.TryGetValue("upgrades", out obj) ? obj as Dictionary<string, object> : null);

        if (!dictRoot.TryGetValue("usersSearchDelay", out obj) || obj == null
                || !int.TryParse(obj.ToString(), out usersSearchDelay))
        {
            usersSearchDelay = 500;
        }

        // Add accepted versions.
        this.versions = new Dictionary<string, PlatformVersion>();
        // The table is rebuilt on every call; only the seven known platform keys are read, any
        // other key is ignored, and each platform value is handed to PlatformVersion as a list.
        if (dictRoot.ContainsKey(versionsKey) && dictRoot.TryGetValue(versionsKey, out obj))
        {
            var versionDict = obj as Dictionary<string, object>;
            var platformKeys = new List<string> { androidVersionsKey, iOSVersionsKey, webGLVersionsKey, windowsVersionsKey, osxVersionsKey, linuxVersionsKey, defaultVersionsKey };
            foreach (var key in platformKeys)
            {
                if (versionDict.ContainsKey(key) && versionDict.TryGetValue(key, out obj))
                {
                    PlatformVersion pv;
                    pv = new PlatformVersion();
                    pv.FromJsonDict(obj as List<object>);
                    this.versions.Add(key, pv);
                }
            }
        }
    
        // The JSON key "sendRate" maps to SendRateS, in seconds.
        if (!dictRoot.TryGetValue("sendRate", out obj) || obj == null
          || !float.TryParse(obj.ToString(), out SendRateS))
        {
            SendRateS = 0.1f;
        }
        else
        {
            // Logs only when the server value was parsed, so a default rate stays silent.
            Debug.LogWarningFormat(StringExtensions.ColorTo("Send rate is set from server to {0} seconds", "f2ad24"), SendRateS);
        }

        // Zero or negative values are rejected as well, for example 0 becomes 1000.
        if (!dictRoot.TryGetValue("certifiedDescMaxNumChars", out obj) || obj == null
          || !int.TryParse(obj.ToString(), out certifiedDescMaxNumChars) || certifiedDescMaxNumChars <= 0)
        {
            certifiedDescMaxNumChars = 1000;
        }

        // Features are replaced only by a non-empty dictionary; otherwise the current value stays,
        // which on a new instance is the default struct with duel off.
        if (dictRoot.ContainsKey("features"))
        {
            Dictionary<string, object> dictFeat = null;
            if (dictRoot.TryGetValue("features", out obj))
            {
                dictFeat = obj as Dictionary<string, object>;
                if (dictFeat != null && dictFeat.Count > 0)
                {
                    this.Features = new DataFeatures().FromJsonDict(dictFeat);
                }                
            }
        }

        return this;
    }

    #region [[ CURRENCIES ]]

    /// <summary>
    /// Maps each key to a CurrenciesBalance built from that key's nested dictionary; the source is
    /// a dictionary, so keys cannot repeat.
    /// </summary>
    [System.Serializable]
    public struct CanMax
    {
        public Dictionary<string, CurrenciesBalance> cansBalance;
        public CanMax(Dictionary<string, object> dictRoot)
        {
            this.cansBalance = new Dictionary<string, CurrenciesBalance>();
            foreach (var kv in dictRoot)
            {
                this.cansBalance.Add(kv.Key, new CurrenciesBalance(kv.Value as Dictionary<string, object>));
            }
        }
    }

    [System.Serializable]
    public struct GamePoint
    {
        public List<int> points;
        public int totPoints;

        /// <summary>
        /// Entries that do not parse as integers are skipped, which shifts later ranks forward; for
        /// example ["10","x","5"] gives points [10, 5].
        /// </summary>
        public GamePoint(Dictionary<string, object> dictRoot)
        {
            points = new List<int>();
            object obj;
            if (dictRoot.ContainsKey("points") && dictRoot["points"] is List<object>)
            {
                var lst = dictRoot["points"] as List<object>;
                var ivp = 0;
                foreach (var o in lst)
                {
                    if (int.TryParse(o.ToString(), out ivp))
                    {
                        points.Add(ivp);
                    }
                }
            }
            // A missing or non-integer total falls back to 0.
            if (!dictRoot.TryGetValue("totPoints", out obj) || !int.TryParse(obj.ToString(), out totPoints))
            {
                totPoints = 0;
            }
        }
    }

    [System.Serializable]
    public struct GamePoints
    {
        /// <summary>
        /// Keyed by the number of players in a race.
        /// </summary>
        public Dictionary<int, GamePoint> gamePointsByNb;

        public GamePoints(Dictionary<string, object> dictRoot)
        {
            this.gamePointsByNb = new Dictionary<int, GamePoint>();
            int nb;
            foreach (var kv in dictRoot)
            {
                nb = -1;
                // Keys that are not integers, and keys of 0 or less, stay at or below 0 and are
                // not stored.
                int.TryParse(kv.Key, out nb);
                if (nb > 0)
                {
                    this.gamePointsByNb.Add(nb, new GamePoint(kv.Value as Dictionary<string, object>));
                }
            }
        }
        /// <summary>
        /// Rank is 1-based: with points [10, 6, 3], rank 2 gives 6. A rank of 0 or less, a rank
        /// beyond the list, or an unknown player count gives 0.
        /// </summary>
        public int GetGamePoints(int rank, int nbPlayers)
        {
            var retValue = 0;
            if (this.gamePointsByNb.ContainsKey(nbPlayers))
            {
                var curGP = this.gamePointsByNb[nbPlayers];
                if (rank > 0 && curGP.points.Count >= rank)
                {
                    retValue = curGP.points[rank - 1];
                }
            }
            return retValue;
        }
        /// <summary>
        /// Falls back to 100 when no table exists for that player count.
        /// </summary>
        public int GetTotalPoints(int nbPlayers)
        {
            var retValue = 100;
            if (this.gamePointsByNb.ContainsKey(nbPlayers))
            {
                retValue = this.gamePointsByNb[nbPlayers].totPoints;
            }
            return retValue;
        }
    }
    [System.Serializable]
    public struct SpeedUp
    {
        public List<int> slots;
        public List<int> prices;

        /// <summary>
        /// Slots and prices are parsed independently; unparsable entries are dropped from each
        /// list, so index i of one list matches index i of the other only when no entries were
        /// skipped.
        /// </summary>
        public SpeedUp(Dictionary<string, object> dictRoot)
        {
            slots = new List<int>();

            if (dictRoot.ContainsKey("slots") && dictRoot["slots"] is List<object>)
            {
                var lst = dictRoot["slots"] as List<object>;
                var iv = 0;
                foreach (var o in lst)
                {
                    if (int.TryParse(o.ToString(), out iv))
                    {
                        slots.Add(iv);
                    }
                }
            }
            prices = new List<int>();

            if (dictRoot.ContainsKey("prices") && dictRoot["prices"] is List<object>)
            {
                var lst = dictRoot["prices"] as List<object>;
                var iv = 0;
                foreach (var o in lst)
                {
                    if (int.TryParse(o.ToString(), out iv))
                    {
                        prices.Add(iv);
                    }
                }
            }
        }

        /// <summary>
        /// Walks down from the highest slot to the last one whose threshold is not above
        /// totalMinutes, stopping at index 0. With slots [0, 30, 60] and prices [10, 20, 40], 45
        /// minutes stops at index 1 and returns 20, while 5 minutes returns 10.
        /// </summary>
        public int GetPrice(double totalMinutes)
        {
            if (this.slots != null && this.prices != null)
            {
                int index = this.slots.Count - 1;
                for (; index > 0 && this.slots[index] > totalMinutes; index--) ;
                return this.prices[index];
            }
            return 0;
        }
    }

    #endregion

    #region [[ XPSETTINGS ]]
    [System.Serializable]
    public struct XPSettings
    {
        public List<int> xpLevels;
        public int raceF;   //Championship race
        public int raceQ;   //Qualification race
        public int raceSolo;    //Solo race

        /// <summary>
        /// The solo race value is read from the "training" key.
        /// </summary>
        public XPSettings(Dictionary<string, object> dictRoot)
        {
            object obj;
            if (!dictRoot.TryGetValue("raceF", out obj) || !int.TryParse(obj.ToString(), out raceF))
            {
                raceF = 0;
            }
            if (!dictRoot.TryGetValue("raceQ", out obj) || !int.TryParse(obj.ToString(), out raceQ))
            {
                raceQ = 0;
            }
            if (!dictRoot.TryGetValue("training", out obj) || !int.TryParse(obj.ToString(), out raceSolo))
            {
                raceSolo = 0;
            }

            xpLevels = new List<int>();
            if (dictRoot.ContainsKey("levels") && dictRoot["levels"] is List<object>)
            {
                var lst = dictRoot["levels"] as List<object>;
                var ivp = 0;
                foreach (var o in lst)
                {
                    if (int.TryParse(o.ToString(), out ivp))
                    {
                        xpLevels.Add(ivp);
                    }
                }
            }
        }
    }
    #endregion

    #region [[ BOAT ASSET ]]
    [System.Serializable]
    public struct BoatAsset
    {
        public int _id;
        public string unityTag;       // "general" section
        public string prefabName;     // "general" section
        public string BoatName;
        public int trainingChallengeId;     // Id of the Arena race in training.
        public int privateChallengeId;      // Id of the Arena race in private race, -1 if there is no.
        public int matchRaceCourseId;
        public float boatAdvSpeedUpwindModStep;     // "upgrade" section
        public float boatAdvSpeedDownwindModStep;   // "upgrade" section
        public float boatRotSpeedModStep;   // "upgrade" section
        public float sailSwitchTimeS;   // "sails" section

        /// <summary>
        /// Used for the built-in Star asset, with a 2500 sail switch time and no private challenge.
        /// </summary>
        public BoatAsset(int id, string ut, string pn, int tcid, string name)
        {
            this._id = id;
            this.unityTag = ut;
            this.prefabName = pn;
            this.trainingChallengeId = tcid;
            this.privateChallengeId = -1;
            this.matchRaceCourseId = 12; // Multi race 
            this.BoatName = name;
            this.boatAdvSpeedUpwindModStep = 0.0025f;
            this.boatAdvSpeedDownwindModStep = 0.0025f;
            this.boatRotSpeedModStep = 0.025f;
            this.sailSwitchTimeS = 2500;//default value
        }

        /// <summary>
        /// Values absent from the "general" and "upgrade" sections keep the defaults set just
        /// before each section is read.
        /// </summary>
        public BoatAsset(Dictionary<string, object> dictRoot)
        {
            object obj;
            if (!dictRoot.TryGetValue("_id", out obj) || !int.TryParse(obj.ToString(), out this._id))
            {
                this._id = 0;
            }
            this.prefabName = string.Empty;
            this.unityTag = string.Empty;
            this.BoatName = null;
            this.trainingChallengeId = -1;
            this.privateChallengeId = -1;
            this.matchRaceCourseId = 12;
            if (dictRoot.TryGetValue("general", out obj) && obj != null && obj is Dictionary<string, object>)
            {
                var ivs = obj as Dictionary<string, object>;
                if (ivs.TryGetValue("unityPrefabName", out obj))
                {
                    this.prefabName = obj.ToString();
                }
                if (ivs.TryGetValue("unityTag", out obj))
                {
                    this.unityTag = obj.ToString();
                }
                if (ivs.TryGetValue("name", out obj))
                {
                    this.BoatName = obj.ToString();
                }
                if (!ivs.TryGetValue("trainingChallengeId", out obj) || !int.TryParse(obj.ToString(), out this.trainingChallengeId))
                {
                    this.trainingChallengeId = -1;
                }
                if (!ivs.TryGetValue("privateChallengeId", out obj) || !int.TryParse(obj.ToString(), out this.privateChallengeId))
                {
                    this.privateChallengeId = -1;
                }
                if (!ivs.TryGetValue("matchRaceCourseId", out obj) || !int.TryParse(obj.ToString(), out this.matchRaceCourseId))
                {
                    this.matchRaceCourseId = 12;    // Multi race 
                }
            }
            this.boatAdvSpeedUpwindModStep = 0.0025f;
            this.boatAdvSpeedDownwindModStep = 0.0025f;
            this.boatRotSpeedModStep = 0.025f;
            if (dictRoot.TryGetValue("upgrade", out obj) && obj != null && obj is Dictionary<string, object>)
            {
                var ivs = obj as Dictionary<string, object>;
                if (!ivs.TryGetValue("boatAdvSpeedDownwindModStep", out obj) || !float.TryParse(obj.ToString(), out this.boatAdvSpeedDownwindModStep))
                {
                    this.boatAdvSpeedDownwindModStep = 0.0025f;
                }
                if (!ivs.TryGetValue("boatAdvSpeedUpwindModStep", out obj) || !float.TryParse(obj.ToString(), out this.boatAdvSpeedUpwindModStep))
                {
                    this.boatAdvSpeedUpwindModStep = 0.0025f;
                }
                if (!ivs.TryGetValue("boatRotSpeedModStep", out obj) || !float.TryParse(obj.ToString(), out this.boatRotSpeedModStep))
                {
                    this.boatRotSpeedModStep = 0.025f;
                }
            }
            // With no "sails" section the switch time is 3000, but a "sails" section without a
            // usable value gives 2500.
            this.sailSwitchTimeS = 3000;
            if (dictRoot.TryGetValue("sails", out obj) && obj != null && obj is Dictionary<string, object>)
            {
                var ivs = obj as Dictionary<string, object>;
                if (!ivs.TryGetValue("sailSwitchTimeS", out obj) || !float.TryParse(obj.ToString(), out this.sailSwitchTimeS))
                {
                    this.sailSwitchTimeS = 2500;//default value
                }
            }
        }

        /// <summary>
        /// Prints only ids, tag and prefab; the name and the upgrade and sail values are left out.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("{")
            .AppendFormat("_id : {0}, unityTag : {1}, prefabName : {2}, trainingChallengeId : {3}, privateChallengeId : {4}, matchRaceCourseId : {5}", this._id, this.unityTag, this.prefabName, this.trainingChallengeId, this.privateChallengeId, this.matchRaceCourseId)
            .Append("}").ToString();
        }
    }
    #endregion

    #region [[ BOATUPGRADES ]]
    [System.Serializable]
    public struct BoatUpgrades
    {
        public const int IndividualUpgradesMaxLevel = 10;
        public float[] PriceInGold;
        public float[] DurationInSeconds;
        public int MaxLevel;

        /// <summary>
        /// Works on a fresh struct and returns the filled copy.
        /// </summary>
        public static BoatUpgrades MakeFromJsonDict(Dictionary<string, object> dictRoot)
        {
            var s = new BoatUpgrades();
            return s.FromJsonDict(dictRoot);
        }

        /// <summary>
        /// This is a struct, so callers must use the returned value rather than rely on the
        /// receiver changing.
        /// </summary>
        public BoatUpgrades FromDefault()
        {
            this.PriceInGold = new float[0];
            this.DurationInSeconds = new float[0];
            this.MaxLevel = 1;
            return this;
        }

        /// <summary>
        /// All-or-nothing: if maxLevel, any gold price or any duration is missing or unparsable,
        /// the whole struct reverts to FromDefault, which also resets a MaxLevel that had already
        /// been parsed back to 1.
        /// </summary>
        public BoatUpgrades FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (dictRoot == null)
            {
                return this.FromDefault();
            }
            object obj;
            if (!dictRoot.TryGetValue("maxLevel", out obj) || obj == null || !int.TryParse(obj.ToString(), out MaxLevel))
            {
                return this.FromDefault();
            }
            var lst = dictRoot.TryGetValue("gold", out obj) ? obj as List<object> : null;
            int count;
            if (lst == null || (count = lst.Count) == 0)
            {
                return this.FromDefault();
            }
            this.PriceInGold = new float[count];
            float value;
            for (int i = 0; i < count; i++)
            {
                obj = lst[i];
                if (obj == null || !float.TryParse(obj.ToString(), out value))
                {
                    return this.FromDefault();
                }
                PriceInGold[i] = value;
            }
            if (!dictRoot.TryGetValue("duration", out obj) || (lst = obj as List<object>) == null || (count = lst.Count) == 0)
            {
                return this.FromDefault();
            }
            this.DurationInSeconds = new float[count];
            for (int i = 0; i < count; i++)
            {
                obj = lst[i];
                if (obj == null || !float.TryParse(obj.ToString(), out value))
                {
                    return this.FromDefault();
                }
                // Durations arrive in minutes and are stored in seconds, for example 5 becomes
                // 300.
                DurationInSeconds[i] = value * 60;
            }
            return this;
        }

        /// <summary>
        /// Prices and durations are cast to int for display, so 2.7 prints as 2.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("{");
            builder.AppendFormat("max level : {0}, prices (gold) : [", MaxLevel);
            int l = this.PriceInGold == null ? 0 : this.PriceInGold.Length;
            for (int i = 0; i < l; ++i)
            {
                if (i == 0)
                {
                    builder.Append((int)PriceInGold[0]);
                }
                else
                {
                    builder.AppendFormat(", {0}", (int)PriceInGold[i]);
                }
            }
            builder.Append("], durations (secs.) : [");
            l = DurationInSeconds == null ? 0 : DurationInSeconds.Length;
            for (int i = 0; i < l; ++i)
            {
                if (i == 0)
                {
                    builder.Append((int)DurationInSeconds[0]);
                }
                else
                {
                    builder.AppendFormat(", {0}", (int)DurationInSeconds[i]);
                }
            }

            return builder.Append("]}").ToString();
        }
    }
    #endregion

    #region [[ FEATURES]]
    [System.Serializable]
    public struct DataFeatures
    {
        public bool duel;

        public DataFeatures FromDefault()
        {
            this.duel = false;
            return this;
        }

        /// <summary>
        /// Reads the "duelEnabled" key; a missing, null or non-boolean value turns duel off.
        /// </summary>
        public DataFeatures FromJsonDict(Dictionary<string, object> dictRoot)
        {
            object obj;
            if (!dictRoot.TryGetValue("duelEnabled", out obj) || obj == null || !bool.TryParse(obj.ToString(), out this.duel))
            {
                this.duel = false;
            }
            return this;
        }
    }
    #endregion
}
