/*
 * Keeps one boat's record by combining two sources of data. Fixed asset settings come from the
 * server settings list through the BoatAsset overload of Set. Per-player state, such as status,
 * levels and a running upgrade, comes through the GSData, dictionary or record-merge overloads of
 * Set. Each overload fills only its own group of fields and returns the same instance, so calls
 * can chain and one source does not wipe the other. Equality and hashing use BoatId alone, so list
 * searches can match a freshly parsed record against a stored one. The nested Upgrade type stores
 * its start and duration in seconds and derives the remaining time from the current clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameSparks.Core;
using AlvaRen.Common;

[Serializable]
public class BoatSetupData
{
	/// <summary>
	/// Identity used by Equals and GetHashCode. IsValid only requires it to be above -1, while the
	/// list manager skips records whose id is 0.
	/// </summary>
	public int BoatId;
	
	public string Name;

    public StatusType Status;
    public Upgrade BoatUpgrade;

    public string UnityTag;
	public string PrefabName;

    /// <summary>
    /// Tuning values copied only from the boat asset; none of the player-state Set overloads or
    /// ResetToServerSettings change them.
    /// </summary>
    public float boatAdvSpeedUpwindModStep;
    public float boatAdvSpeedDownwindModStep;
    public float boatRotSpeedModStep;
    public float sailSwitchTimeS;

    public int Level;
    public int DownwindLevel;
    public int UpwindLevel;
    public int ManoeuvrabilityLevel;

	public bool IsOwned;

    /// <summary>
    /// Starting values until an asset is applied; Set(BoatAsset) overwrites all three.
    /// </summary>
    public int TrainingChallengeId = -1;
    public int PrivateChallengeId = -1;
    public int MatchRaceCourseId = 12;

    public BoatSetupData() {}

    /// <summary>
    /// Each constructor delegates to the matching Set overload, so a new record holds only that
    /// source's fields.
    /// </summary>
    public BoatSetupData(SerializableServerSettings.BoatAsset boatAsset)
    {
        Set(boatAsset);
    }

    public BoatSetupData(GSData data)
    {
        Set(data);
    }

    public BoatSetupData(Dictionary<string, object> jsonDict)
    {
        Set(jsonDict);
    }

    /// <summary>
    /// The player-state Set overloads never fill PrefabName or UnityTag, so a record built only
    /// from player data is never valid.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return BoatId > -1 &&
                   !string.IsNullOrEmpty(PrefabName) &&
                   !string.IsNullOrEmpty(UnityTag);
        }
    }

    /// <summary>
    /// Needs both the status and a parsed upgrade with a real characteristic. A record whose status
    /// says upgrading but whose upgrade is null counts as not upgrading. HasUpgradeReady,
    /// HasUpgradeRunning and RemainingTimeS check this before they read BoatUpgrade.
    /// </summary>
    public bool IsUpgrading
    {
        get
        {
            return Status == StatusType.upgrading && 
                   BoatUpgrade != null && BoatUpgrade.LevelType != UpgradeLevelType.none;
        }
    }

    /// <summary>
    /// With none, returns whether Level has reached the server maximum; without a GameManager or
    /// settings response that check stays false. For a specific characteristic it returns true if
    /// either the overall level is maxed or that characteristic has reached Upgrade.MaxLevel.
    /// Example: Level 3, server max 5 and DownwindLevel 10 give false for none but true for
    /// downwindLevel. Any other characteristic returns null.
    /// </summary>
    public bool? IsMaxLevel(UpgradeLevelType upgradeLevelType = UpgradeLevelType.none)
    {
        bool? isMax = false;
        var gameManager = Singleton<GameManager>.Instance;
        var serverSettingsResp = gameManager != null ? gameManager.ServerSettingsResponse : null;
        if (serverSettingsResp != null)
        {
            var upgrades = serverSettingsResp.serverSettings.Upgrades;
            isMax = Level >= upgrades.MaxLevel;
        }
        switch (upgradeLevelType)
        {
            case UpgradeLevelType.none:
                return isMax;
            case UpgradeLevelType.downwindLevel:
                bool tempIsMaxLevel = DownwindLevel >= Upgrade.MaxLevel;
                return isMax == true ? isMax : tempIsMaxLevel; 
            case UpgradeLevelType.manoeuvrabilityLevel:
                tempIsMaxLevel = ManoeuvrabilityLevel >= Upgrade.MaxLevel;
                return isMax == true ? isMax : tempIsMaxLevel;
            case UpgradeLevelType.upwindLevel:
                tempIsMaxLevel = UpwindLevel >= Upgrade.MaxLevel;
                return isMax == true ? isMax : tempIsMaxLevel;
        }
        return null;
    }

    /// <summary>
    /// Counts as ready once the end time has passed, including exactly zero seconds remaining;
    /// HasUpgradeRunning covers the strictly positive case.
    /// </summary>
    public bool HasUpgradeReady
    {
        get
        {
            if (IsUpgrading == false)
            {
                return false;
            }
            return BoatUpgrade.RemainingTimeS <= 0;
        }
    }

    public bool HasUpgradeRunning
    {
        get
        {
            if (IsUpgrading == false)
            {
                return false;
            }
            return BoatUpgrade.RemainingTimeS > 0;
        }
    }

    /// <summary>
    /// -1 means no upgrade. Otherwise the value reaches zero or goes negative once the upgrade time
    /// has elapsed.
    /// </summary>
    public long RemainingTimeS
    {
        get
        {
            if (IsUpgrading == false)
            {
                return -1;
            }
            return BoatUpgrade.RemainingTimeS;
        }
    }

    /// <summary>
    /// Merges player state from a GameSparks record. Level fields that are missing keep their
    /// current values. Name, Status and BoatUpgrade are always reassigned, and the record is marked
    /// owned. A null argument leaves the instance unchanged.
    /// </summary>
    public BoatSetupData Set(GSData data)
    {
        if(data == null) {
            return this;
        }

        // The boat id sits inside a nested "_id" object, not at the top level.
        GSData subGSData = data.GetGSData("_id");
        if (subGSData != null)
        {
            var boatId = subGSData.GetInt("boatId");
			if(boatId != null)
                BoatId = boatId.Value;
        }

        Name = data.GetString("name");

        // On a missing or unknown status, TryParse writes the default through the out parameter,
        // which is then replaced by ready.
        if (!Enum.TryParse<StatusType>(data.GetString("status"), out Status))
        {
			Status = StatusType.ready;
        }
		// Make returns null for a null object or when characteristic, start or duration fails to
		// parse. That turns IsUpgrading off even if the status says upgrading.
		BoatUpgrade = Upgrade.Make(data.GetGSData("upgrade"));

        var level = data.GetInt("level");
        if (level != null)
        {
            Level = level.Value;
        }

        var downwindLevel = data.GetInt("downwindLevel");
        if (downwindLevel != null)
        {
            DownwindLevel = downwindLevel.Value;
        }

        var upwindLevel = data.GetInt("upwindLevel");
        if (upwindLevel != null)
        {
            UpwindLevel = upwindLevel.Value;
        }

        var manoeuvrabilityLevel = data.GetInt("manoeuvrabilityLevel");
        if (manoeuvrabilityLevel != null)
        {
            ManoeuvrabilityLevel = manoeuvrabilityLevel.Value;
        }

        IsOwned = true;

        return this;
    }

    /// <summary>
    /// Copies only values that look set: a positive id, a non-empty name, a non-ready status and
    /// positive levels. A source with ready status or level 0 therefore never lowers the target's
    /// values. The upgrade is always replaced by a copy, so a source without one clears it. The
    /// source must not be null.
    /// </summary>
    public BoatSetupData Set(BoatSetupData boatSetupData, bool isOwned = true)
    {
        if (boatSetupData.BoatId > 0)
        {
            BoatId = boatSetupData.BoatId;
        }

        if (string.IsNullOrEmpty(boatSetupData.Name) == false)
        {
            Name = boatSetupData.Name;
        }

        if (boatSetupData.Status != StatusType.ready)
        {
            Status = boatSetupData.Status;
        }

        BoatUpgrade = Upgrade.Make(boatSetupData.BoatUpgrade);

        if (boatSetupData.Level > 0)
        {
            Level = boatSetupData.Level;
        }

        if (boatSetupData.DownwindLevel > 0)
        {
            DownwindLevel = boatSetupData.DownwindLevel;
        }

        if (boatSetupData.UpwindLevel > 0)
        {
            UpwindLevel = boatSetupData.UpwindLevel;
        }

        if (boatSetupData.ManoeuvrabilityLevel > 0)
        {
            ManoeuvrabilityLevel = boatSetupData.ManoeuvrabilityLevel;
        }

        IsOwned = isOwned;

		return this;
	}

	/// <summary>
	/// Builds the modification from the three characteristic levels and the decoration ids
	/// currently selected for BoatId. If the decorations manager is missing or returns no
	/// selection, the ids stay null.
	/// </summary>
	public BoatModification GetBoatModification()
	{
		int upwindLevel = GetLevel(UpgradeLevelType.upwindLevel);
		int downwindLevel = GetLevel(UpgradeLevelType.downwindLevel);
		int manoeuvrabilityLevel = GetLevel(UpgradeLevelType.manoeuvrabilityLevel);

		string colorId = null;
		string logoId = null;
		string sponsorId = null;

		if (Singleton<BoatsDecorationsManager>.Instance != null)
		{
			Dictionary<BoatsDecorationsManager.DecorationType, BoatsDecorationsManager.Decoration> decDict = 
				Singleton<BoatsDecorationsManager>.Instance.GetSelectedDecorations(BoatId);

			if (decDict != null)
			{
				foreach (KeyValuePair<BoatsDecorationsManager.DecorationType, BoatsDecorationsManager.Decoration> kvPair in decDict)
				{
					var kvId = kvPair.Value._id;
					// Decoration types other than color, logo and sponsor are ignored.
					switch (kvPair.Key)
					{
						case BoatsDecorationsManager.DecorationType.Color:
							colorId = kvId;
							break;
						case BoatsDecorationsManager.DecorationType.Logo:
							logoId = kvId;
							break;
						case BoatsDecorationsManager.DecorationType.Sponsor:
							sponsorId = kvId;
							break;
					}
				}
			}
		}

        const float defaultManeuverToVisualsFactor = 1f;
        const float defaultBoatAcellerationTuningStep = 1f;
        return new BoatModification(downwindLevel, upwindLevel, manoeuvrabilityLevel, colorId, logoId, sponsorId,
                                    defaultManeuverToVisualsFactor, defaultBoatAcellerationTuningStep, defaultBoatAcellerationTuningStep, defaultBoatAcellerationTuningStep, false);
    }

    /// <summary>
    /// Clears all per-player state but keeps the asset fields, so owned boats can be merged back in
    /// afterwards. Returns false when the record has no id.
    /// </summary>
    public bool ResetToServerSettings()
    {
        Status = StatusType.ready;
        BoatUpgrade = null;
        Level = 0;
        DownwindLevel = 0;
        UpwindLevel = 0;
        ManoeuvrabilityLevel = 0;
        IsOwned = false;
        return BoatId != 0;
    }

    /// <summary>
    /// Copies the asset fields without touching player state. Name is taken from the asset only
    /// while it is still empty, so a name already set from player data is kept. boatAsset must not
    /// be null.
    /// </summary>
    public BoatSetupData Set(SerializableServerSettings.BoatAsset boatAsset)
    {
        BoatId = boatAsset._id;
        UnityTag = boatAsset.unityTag;
        PrefabName = boatAsset.prefabName;
        TrainingChallengeId = boatAsset.trainingChallengeId;
        PrivateChallengeId = boatAsset.privateChallengeId;
        MatchRaceCourseId = boatAsset.matchRaceCourseId;
        boatAdvSpeedDownwindModStep = boatAsset.boatAdvSpeedDownwindModStep;
        boatAdvSpeedUpwindModStep = boatAsset.boatAdvSpeedUpwindModStep;
        boatRotSpeedModStep = boatAsset.boatRotSpeedModStep;
        sailSwitchTimeS = boatAsset.sailSwitchTimeS;
        if (string.IsNullOrEmpty(Name))
        {
            Name = boatAsset.BoatName;
        }
        return this;
    }

    /// <summary>
    /// Merges player state from a parsed JSON dictionary. Unlike the GSData overload, missing or
    /// unparsable levels are reset to 0, and Name is filled only while it is still empty. Values
    /// are read through ToString, so both numeric values and numbers stored as strings parse.
    /// </summary>
    public BoatSetupData Set(Dictionary<string, object> jsonDict)
    {
        if(jsonDict == null)
        {
            return this;
        }

        int jsonInt;
        object jsonObject;

        if(jsonDict.TryGetValue("_id", out jsonObject))
        {
            var subJsonObject = jsonObject as Dictionary<string, object>;
            if(subJsonObject != null && subJsonObject.TryGetValue("boatId", out jsonObject) && jsonObject != null)
            {
                // int.TryParse writes 0 into BoatId when the value does not parse.
                int.TryParse(jsonObject.ToString(), out BoatId);
            }
        }

        if (string.IsNullOrEmpty(Name))
        {
            Name =  jsonDict.TryGetValue("name", out jsonObject) && jsonObject != null ? jsonObject.ToString () : null;
        }

        // Any failure in the chain, whether an absent key, a null value or an unknown name, ends
        // with ready.
        if (! jsonDict.TryGetValue("status", out jsonObject) || jsonObject == null || ! Enum.TryParse<StatusType>(jsonObject.ToString(), out Status))
        {
			Status = StatusType.ready;
        }
		
        // A present key whose value is not a dictionary also gives null, because the cast yields
        // null and Make rejects it.
        BoatUpgrade = jsonDict.TryGetValue("upgrade", out jsonObject) ? Upgrade.Make(jsonObject as Dictionary<string, object>) : null;

        if (! jsonDict.TryGetValue("level", out jsonObject) || jsonObject == null || ! int.TryParse(jsonObject.ToString(), out jsonInt))
        {
            Level = 0;
        }
        else
        {
            Level = jsonInt;
        }

        if (! jsonDict.TryGetValue("downwindLevel", out jsonObject) || jsonObject == null || ! int.TryParse(jsonObject.ToString(), out jsonInt))
        {
            DownwindLevel = 0;
        }
        else
        {
            DownwindLevel = jsonInt;
        }

        if (! jsonDict.TryGetValue("upwindLevel", out jsonObject) || jsonObject == null || ! int.TryParse(jsonObject.ToString(), out jsonInt))
        {
            UpwindLevel = 0;
        }
        else
        {
            UpwindLevel = jsonInt;
        }

        if (! jsonDict.TryGetValue("manoeuvrabilityLevel", out jsonObject) || jsonObject == null || ! int.TryParse(jsonObject.ToString(), out jsonInt))
        {
            ManoeuvrabilityLevel = 0;
        }
        else
        {
            ManoeuvrabilityLevel = jsonInt;
        }

        IsOwned = true;

        return this;
    }

    /// <summary>
    /// -1 for none or any other characteristic lets callers tell it apart from a real level 0.
    /// </summary>
    public int GetLevel(UpgradeLevelType levelType)
    {
        switch (levelType)
        {
            case UpgradeLevelType.downwindLevel:
                return DownwindLevel;
            case UpgradeLevelType.upwindLevel:
                return UpwindLevel;
            case UpgradeLevelType.manoeuvrabilityLevel:
                return ManoeuvrabilityLevel;
        }
        return -1;
    }

	/// <summary>
	/// Hash and equality both use only BoatId and stay consistent with each other.
	/// BoatsListManager's IndexOf calls rely on this to find a stored record from a newly built
	/// one.
	/// </summary>
	public override int GetHashCode()
	{
		return BoatId.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as BoatSetupData);
	}

	public bool Equals(BoatSetupData setupData)
	{
		if(setupData == null)
		{
			return false;
		}
		return BoatId == setupData.BoatId;
	}

	public override string ToString()
	{
		var result = new StringBuilder("{");
        result.AppendFormat("BoatId : {0}, Name : {1}, Status : {2}, PrefabName : {3}, UnityTag : {4}, Level : {5}, DownwindLevel : {6}, UpwindLevel : {7}, ManoeuvrabilityLevel : {8}",
    		                                            BoatId, Name, Status, PrefabName, UnityTag, Level, DownwindLevel, UpwindLevel, ManoeuvrabilityLevel);
		return result.Append("}").ToString();
	}

    /// <summary>
    /// A single timed upgrade of one characteristic. The From methods return null on any missing or
    /// bad field, and Make passes that null through. Callers using Make therefore get either a
    /// fully filled upgrade or null.
    /// </summary>
    [Serializable]
    public class Upgrade
    {
        public UpgradeLevelType LevelType;

        public long DurationInSeconds;

        public long StartTS;

        /// <summary>
        /// Per-characteristic cap used by IsMaxLevel; the cap on the overall level comes from
        /// server settings instead.
        /// </summary>
        public const int MaxLevel = 10;

        public Upgrade()
        {}

        public static Upgrade Make(GSData gsData)
        {
            if(gsData == null)
            {
                return null;
            }
            return new Upgrade().FromGSData(gsData);
        }

        public static Upgrade Make(Dictionary<string, object> jsonDict)
        {
            if(jsonDict == null)
            {
                return null;
            }
            return new Upgrade().FromJsonDict(jsonDict);
        }

        public static Upgrade Make(Upgrade boatUpgrade)
        {
            if(boatUpgrade == null)
            {
                return null;
            }
            return new Upgrade().FromCopy(boatUpgrade);
        }

        /// <summary>
        /// Seconds until the upgrade ends. Example: StartTS 1000, DurationInSeconds 3600 and a
        /// current time of 2000 give 2600. The value turns negative after the end.
        /// </summary>
        public long RemainingTimeS
        {
            get
            {
                return DurationInSeconds - TimeUtils.UnixTimeStampNowInSecs + StartTS;
            }
        }

        public Upgrade FromGSData(GSData gsData)
        {
            if(gsData == null)
            {
                return null;
            }

            var levelType = gsData.GetString("characteristic");
            if (string.IsNullOrEmpty(levelType) || !Enum.TryParse<UpgradeLevelType>(levelType, out LevelType))
            {
                return null;
            }

            var startTS = gsData.GetLong("start");

            if(startTS == null)
            {
                return null;
            }
            // Dividing by 1000 turns the incoming values into whole seconds, the unit that
            // RemainingTimeS compares against the clock.
            StartTS = startTS.Value / 1000L;

            var durationS = gsData.GetLong("duration");

            if(durationS == null)
            {
                return null;
            }

            DurationInSeconds = durationS.Value / 1000L;
            return this;
        }

        public Upgrade FromJsonDict(Dictionary<string, object> jsonDict)
        {
            if(jsonDict == null)
            {
                return null;
            }
            object jsonObject;

            if(!jsonDict.TryGetValue("characteristic", out jsonObject) || jsonObject == null || ! Enum.TryParse<UpgradeLevelType>(jsonObject.ToString(), out LevelType))
            {
                return null;
            }

            long jsonLong;
            if(!jsonDict.TryGetValue("start", out jsonObject) || jsonObject == null || ! long.TryParse(jsonObject.ToString(), out jsonLong))
            {
                return null;
            }
            StartTS = jsonLong / 1000L;

            if(!jsonDict.TryGetValue("duration", out jsonObject) || jsonObject == null || ! long.TryParse(jsonObject.ToString(), out jsonLong))
            {
                return null;
            }
            DurationInSeconds = jsonLong / 1000L;
            return this;
        }

        /// <summary>
        /// Copies field by field, so the new instance shares no object with the source record.
        /// </summary>
        public Upgrade FromCopy(Upgrade boatUpgrade)
        {
            if(boatUpgrade == null)
                return null;

            LevelType = boatUpgrade.LevelType;
            DurationInSeconds = boatUpgrade.DurationInSeconds;
            StartTS = boatUpgrade.StartTS;
            return this;
        }
    }

    /// <summary>
    /// ready is the fallback for every failed parse. upgrading only has an effect through
    /// IsUpgrading, together with a valid upgrade.
    /// </summary>
    public enum StatusType
    {
        ready,
        upgrading
    }
}
