/*
 * Keeps the game-wide list of boat records and answers questions about ownership and upgrades.
 * OnServerSettings fills the list first. OnPlayerDetails then resets every record's player state
 * and merges the owned boats back in, and OnNewBoat adds or merges single boats later. Three
 * dictionaries map boat id, name and Unity tag to positions in Boats and are rebuilt by these
 * update methods. Each lookup re-checks that the record at the stored position still carries the
 * key. The aggregate properties rescan the whole list on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using AlvaRen;

public class BoatsListManager : Singleton<BoatsListManager>
{
    /// <summary>
    /// Flags combined by CurrentUpgradeStatus. None is a nonzero bit here, so it combines with the
    /// other flags instead of acting as an empty set.
    /// </summary>
    [Flags]
    public enum UpgradeStatus : byte
    {
        None    = 0x1,
        Running = 0x2,
        Ready   = 0x4,
        Both    = Running | Ready
    }

    /// <summary>
    /// Public and mutable, but the indexes are rebuilt only inside this class. Changes made from
    /// outside must be followed by one of the update methods before the lookups reflect them.
    /// </summary>
    public List<BoatSetupData> Boats = new List<BoatSetupData>();

    /// <summary>
    /// Positions in Boats for each positive boat id, non-empty name and non-empty tag; with
    /// duplicate keys the last position wins.
    /// </summary>
    private Dictionary<int, int> m_indexesBoatId = new Dictionary<int, int>();
    private Dictionary<string, int> m_indexesBoatNames = new Dictionary<string, int>();
    private Dictionary<string, int> m_indexesUnityTag = new Dictionary<string, int>();

    /// <summary>
    /// Returns the name of the first upgrading boat in list order, or null if there is none.
    /// </summary>
    public string CurrentlyUpgradingBoatName
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return null;
            }

            for (var i = 0; i < boatsCount; i++)
            {
                var boatSetupData = Boats[i];
                if (boatSetupData != null && boatSetupData.IsUpgrading)
                {
                    return boatSetupData.Name;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Uses the same scan as CurrentlyUpgradingBoatName but returns the record itself.
    /// </summary>
    public BoatSetupData CurrentlyUpgradingBoat
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return null;
            }

            for (var i = 0; i < boatsCount; i++)
            {
                var boatSetupData = Boats[i];
                if (boatSetupData != null && boatSetupData.IsUpgrading)
                {
                    return boatSetupData;
                }
            }
            return null;
        }
    }

	public bool HasAnUpgrade
	{
		get
		{
			int boatsCount = Boats != null ? Boats.Count : 0;
			if (boatsCount == 0)
			{
				return false;
			}

			for (var i = 0; i < boatsCount; i++)
			{
				var boatSetupData = Boats[i];
				if (boatSetupData != null && boatSetupData.IsUpgrading)
				{
					return true;
				}
			}
			return false;
		}
	}

    public bool HasAnUpgradeReady
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return false;
            }

            for (var i = 0; i < boatsCount; i++)
            {
                var boatSetupData = Boats[i];
                if (boatSetupData != null && boatSetupData.HasUpgradeReady)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Starts from the None bit and adds a flag for each upgrading boat: Ready when its time has
    /// run out, Running otherwise. Example: one finished upgrade and no running ones give None |
    /// Ready.
    /// </summary>
    public UpgradeStatus CurrentUpgradeStatus
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return UpgradeStatus.None;
            }

            var upgradeStatus = UpgradeStatus.None;
            for (var i = 0; i < boatsCount; i++)
            {
                var boatSetupData = Boats[i];
                if(boatSetupData == null || boatSetupData.IsUpgrading == false)
                {
                    continue;
                }
                if(boatSetupData.RemainingTimeS <= 0)
                {
                    upgradeStatus |= UpgradeStatus.Ready;
                }
                else
                {
                    upgradeStatus |= UpgradeStatus.Running;
                }
                if(upgradeStatus == UpgradeStatus.Both)
                {
                    return upgradeStatus;
                }
            }
            return upgradeStatus;
        }
    }

    /// <summary>
    /// Counts every boat whose upgrade time has elapsed, however long ago it ended.
    /// </summary>
    public int NumUpgradesReadyToApply
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return 0;
            }

            int upgradesReady = 0;
            for (var i = 0; i < boatsCount; i++)
            {
                var boatSetupData = Boats[i];
                if(boatSetupData != null && boatSetupData.HasUpgradeReady == true)
                {
                    upgradesReady++;
                }
            }
            return upgradesReady;
        }
    }

    /// <summary>
    /// Returns the id of the highest-level boat with a finished upgrade, else of the highest-level
    /// boat with a running one, else 0. Levels are compared with a strict less-than, so among equal
    /// levels the earliest boat in the list wins. Example: A level 2 running, B level 5 running and
    /// C level 1 ready give C.
    /// </summary>
    public int HighestLevelBoatWithUpgrade
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return 0;
            }

            BoatSetupData highestLevelWithUpgradeReady = null;
            BoatSetupData highestLevelWithUpgradeRunning = null;
            BoatSetupData boatSetupData = null;
            for (var i = 0; i < boatsCount; i++)
            {
                if ((boatSetupData = Boats[i]) == null)
                {
                    continue;
                }

                if (boatSetupData.HasUpgradeReady == true)
                {
                    if (highestLevelWithUpgradeReady == null || highestLevelWithUpgradeReady.Level < boatSetupData.Level)
                    {
                        highestLevelWithUpgradeReady = boatSetupData;
                    }
                }
                else if (boatSetupData.HasUpgradeRunning == true)
                {
                    if ( highestLevelWithUpgradeRunning == null || highestLevelWithUpgradeRunning.Level < boatSetupData.Level)
                    {
                        highestLevelWithUpgradeRunning = boatSetupData;
                    }
                }
                else {/* do nothing, wasn't upgrading */}
            }

            return highestLevelWithUpgradeReady != null ? highestLevelWithUpgradeReady.BoatId :
                     highestLevelWithUpgradeRunning != null ? highestLevelWithUpgradeRunning.BoatId : 0;
        }
    }

    /// <summary>
    /// Uses the same preference as HighestLevelBoatWithUpgrade. When no boat is upgrading, it picks
    /// a random owned boat that is not upgrading, or returns 0 if there is none.
    /// </summary>
    public int HighestLevelBoatWithUpgradeOrRandom
    {
        get
        {
            int boatsCount = Boats != null ? Boats.Count : 0;
            if (boatsCount == 0)
            {
                return 0;
            }

            BoatSetupData highestLevelWithUpgradeReady = null;
            BoatSetupData highestLevelWithUpgradeRunning = null;
            List<BoatSetupData> readyBoats = new List<BoatSetupData>();
            BoatSetupData boatSetupData = null;
            for (var i = 0; i < boatsCount; i++)
            {
                if ((boatSetupData = Boats[i]) == null)
                {
                    continue;
                }

                if (boatSetupData.HasUpgradeReady == true)
                {
                    if (highestLevelWithUpgradeReady == null || highestLevelWithUpgradeReady.Level < boatSetupData.Level)
                    {
                        highestLevelWithUpgradeReady = boatSetupData;
                    }
                }
                else if (boatSetupData.HasUpgradeRunning == true)
                {
                    if ( highestLevelWithUpgradeRunning == null || highestLevelWithUpgradeRunning.Level < boatSetupData.Level)
                    {
                        highestLevelWithUpgradeRunning = boatSetupData;
                    }
                }
                else //ready to use
                {
                    if (boatSetupData.IsOwned == true)
                    {
                        readyBoats.Add(boatSetupData);
                    }
                }
            }

            int boatId = highestLevelWithUpgradeReady != null ? highestLevelWithUpgradeReady.BoatId :
                           highestLevelWithUpgradeRunning != null ? highestLevelWithUpgradeRunning.BoatId : 0;

            // Upgrading boats always take priority over the random pick.
            if(boatId > 0)
            {
                return boatId;
            }

            boatsCount = readyBoats.Count;
            if(boatsCount == 0)
            {
                return 0;
            }

            // Unity's integer Random.Range excludes the upper bound, so each collected boat has an
            // equal chance.
            return readyBoats[UnityEngine.Random.Range(0, boatsCount)].BoatId;
        }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps the manager and its list alive across scene loads.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        DontDestroyOnLoad(gameObject);
    }

	/// <summary>
	/// Adds or updates boats from the server asset list, skipping assets whose id comes out as 0.
	/// Existing records keep their player state and only get their asset fields refreshed. New
	/// records start unowned with no levels. The indexes are rebuilt afterwards.
	/// </summary>
	public void OnServerSettings(List<SerializableServerSettings.BoatAsset> boatAssets)
    {
        int assetsCount = boatAssets != null ? boatAssets.Count : 0;
        for (var i = 0; i < assetsCount; i++)
        {
            var boatAsset = boatAssets[i];
            var tempBoatSetupData = new BoatSetupData(boatAsset);
            if (tempBoatSetupData.BoatId == 0) {
                continue;
            }
            // IndexOf matches by BoatId through BoatSetupData.Equals, not by reference.
            var boatSetting = Boats.IndexOf(tempBoatSetupData);
            if (boatSetting > -1)
            {
                Boats[boatSetting].Set(boatAsset);
            }
            else
            {
                Boats.Add(tempBoatSetupData);
            }
        }

        _RefreshIndexes();
    }

    /// <summary>
    /// Reloads player state. Every record is first reset to unowned with no levels or upgrade, then
    /// each owned boat in the list is merged in and marked owned. Boats not yet known from server
    /// settings are appended without asset fields, so they stay invalid until settings supply them.
    /// The indexes are rebuilt at the end.
    /// </summary>
    public void OnPlayerDetails(List<GSData> ownedBoatsGSData)
    {
        int boatsCount = Boats != null ? Boats.Count : 0;
        for (var i = 0; i < boatsCount; i++)
        {
            var boatSetupData = Boats[i];
            if (boatSetupData == null) {
                continue;
            }
            boatSetupData.ResetToServerSettings();
        }

        int ownedCount = ownedBoatsGSData != null ? ownedBoatsGSData.Count : 0;
        for (var i = 0; i < ownedCount; i++)
        {
            GSData gsData = ownedBoatsGSData[i];
            var tempBoatSetupData = new BoatSetupData(gsData);
            if (tempBoatSetupData.BoatId == 0) {
                continue;
            }
            var boatSetting = Boats.IndexOf(tempBoatSetupData);
            if (boatSetting > -1)
            {
                // Merging into the stored record instead of replacing it keeps its asset fields.
                Boats[boatSetting].Set(gsData);
            }
            else
            {
                Boats.Add(tempBoatSetupData);
            }
        }

        _RefreshIndexes();
    }

    /// <summary>
    /// Merges a single boat into the list. If a record with the same id exists, it is updated
    /// through the record-merge Set and returned, without rebuilding the indexes. Otherwise the
    /// given instance itself is added and the indexes are rebuilt.
    /// </summary>
    public BoatSetupData OnNewBoat(BoatSetupData inBoat)
    {
        BoatSetupData currBoat = null;
        var index = Boats.IndexOf(inBoat);
        if(index > -1)
        {
            currBoat = Boats[index].Set(inBoat);
        }
        else
        {
            Boats.Add(inBoat);
            currBoat = inBoat;
            _RefreshIndexes();
        }

        return currBoat;
    }

    /// <summary>
    /// Only finds boats already indexed by tag, so it needs OnServerSettings to have supplied tags
    /// first. No index rebuild is needed, because the prefab name is not a key.
    /// </summary>
    public bool SetBoatPrefabName(string unityTag, string prefabName)
    {
        if(string.IsNullOrEmpty(unityTag))
        {
            Debug.LogError("Passed tag is empty", this);
            return false;
        }

        if(string.IsNullOrEmpty(prefabName))
        {
            Debug.LogError("Passed prefab name is empty", this);
            return false;
        }

        var index = -1;

        // The stored position is checked against the record's current tag, so an out-of-date index
        // returns false instead of touching another boat.
        if(m_indexesUnityTag.TryGetValue(unityTag, out index) == false)
        {
            return false;
        }

        var tempBoatSetup = Boats[index];
        if(tempBoatSetup == null || tempBoatSetup.UnityTag != unityTag)
        {
            return false;
        }

        tempBoatSetup.PrefabName = prefabName;
        return true;
    }

    /// <summary>
    /// An empty tag is logged as an error and gives null; an unknown tag gives null without
    /// logging.
    /// </summary>
    public string GetBoatPrefabName(string unityTag)
    {
        if(string.IsNullOrEmpty(unityTag))
        {
            Debug.LogError("Passed tag is empty", this);
            return null;
        }

        var index = -1;

        if(m_indexesUnityTag.TryGetValue(unityTag, out index) == false)
        {
            return null;
        }

        var tempBoatSetup = Boats[index];
        if(tempBoatSetup == null || tempBoatSetup.UnityTag != unityTag)
        {
            return null;
        }

        return tempBoatSetup.PrefabName;
    }

    /// <summary>
    /// Returns null for any id missing from the index, which includes ids of 0 or below because
    /// those are never indexed.
    /// </summary>
    public BoatSetupData GetBoatSetupData(int boatId)
    {
        int index = -1;
        if (m_indexesBoatId.TryGetValue(boatId, out index) == false)
        {
            return null;
        }

        var boatSetup = Boats[index];
        if (boatSetup == null || boatSetup.BoatId != boatId)
        {
            return null;
        }

        return boatSetup;
    }

    /// <summary>
    /// boatName must not be null, because Dictionary.TryGetValue throws on a null key.
    /// </summary>
    public BoatSetupData GetBoatSetupData(string boatName)
    {
        int index = -1;
        if (m_indexesBoatNames.TryGetValue(boatName, out index) == false)
        {
            return null;
        }

        var boatSetup = Boats[index];
        if (boatSetup == null || boatSetup.Name != boatName)
        {
            return null;
        }

        return boatSetup;
    }

    /// <summary>
    /// Returns a new array, so callers can keep or change it without affecting Boats; null entries
    /// are left out.
    /// </summary>
    public BoatSetupData[] GetBoatSetupDataList(bool isOwned)
    {
        List<BoatSetupData> list = new List<BoatSetupData>();
        int boatsCount = Boats.Count;

        for (int i = 0; i < boatsCount; i++)
        {
            var boatData = Boats[i];
            if (boatData != null && isOwned == boatData.IsOwned)
            {
                list.Add(boatData);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// False both for unknown ids and for boats that are not upgrading.
    /// </summary>
    public bool IsBoatUpgrading(int boatId)
    {
        var boatSetup = GetBoatSetupData(boatId);
        if(boatSetup == null)
        {
            return false;
        }

        return boatSetup.IsUpgrading;
    }

    /// <summary>
    /// -1 for an unknown id, the same value BoatSetupData.GetLevel uses for unsupported
    /// characteristics.
    /// </summary>
    public int GetLevel(int boatId, UpgradeLevelType levelType)
    {
        var boatSetup = GetBoatSetupData(boatId);
        if(boatSetup == null)
        {
            return -1;
        }

        return boatSetup.GetLevel(levelType);
    }

    /// <summary>
    /// Reads the price and duration for the step after currentLevel, where entry n of each server
    /// array belongs to level n. Example: currentLevel 2 reads PriceInGold[2] and
    /// DurationInSeconds[2]. Returns null for a negative level, missing settings, a level at or
    /// above the server maximum, or arrays too short for that index.
    /// </summary>
    public NextUpgradeData? GetNextUpgradeData(int currentLevel)
    {
        if(currentLevel < 0)
        {
            return null;
        }

        var gameManager = Singleton<GameManager>.Instance;
        var serverSettingsResponse = gameManager != null ? gameManager.ServerSettingsResponse : null;
        if(serverSettingsResponse == null)
        {
            return null;
        }

        var upgrades = serverSettingsResponse.serverSettings.Upgrades;
        if (currentLevel >= upgrades.MaxLevel)
        {
            return null;
        }

        var priceInGoldCount = upgrades.PriceInGold != null ? upgrades.PriceInGold.Length : 0;
        var durationInSecondsCount = upgrades.DurationInSeconds != null ? upgrades.DurationInSeconds.Length : 0;
        if (currentLevel >= priceInGoldCount || currentLevel >= durationInSecondsCount)
        {
            return null;
        }

        return new NextUpgradeData(upgrades.PriceInGold[currentLevel], upgrades.DurationInSeconds[currentLevel]);
    }

    /// <summary>
    /// Overwrites all four levels of a known boat. By default it also ends any upgrade by setting
    /// status ready and dropping BoatUpgrade; passing false keeps the current upgrade state.
    /// Returns false for an unknown id.
    /// </summary>
    public bool ApplyLevels(int boatId, int level, int downwindLevel, int upwindLevel, int manoeuvrabilityLevel, bool shouldSetStatusReady = true)
    {
        var boatSetup = GetBoatSetupData(boatId);
        if(boatSetup == null)
        {
            return false;
        }

        if(shouldSetStatusReady)
        {
            boatSetup.Status = BoatSetupData.StatusType.ready;
            boatSetup.BoatUpgrade = null;
		}

        boatSetup.Level = level;
        boatSetup.DownwindLevel = downwindLevel;
        boatSetup.UpwindLevel = upwindLevel;
        boatSetup.ManoeuvrabilityLevel = manoeuvrabilityLevel;
        return true;
    }

    /// <summary>
    /// Attaches an upgrade to a known boat and, by default, marks it upgrading. A null upgrade
    /// leaves IsUpgrading false whatever the status says.
    /// </summary>
    public bool SetUpgrade(int boatId, BoatSetupData.Upgrade upgrade, bool shouldSetStatusUpgrading = true)
    {
        var boatSetup = GetBoatSetupData(boatId);
        if(boatSetup == null)
        {
            return false;
        }

        if(shouldSetStatusUpgrading)
        {
            boatSetup.Status = BoatSetupData.StatusType.upgrading;
        }
        boatSetup.BoatUpgrade = upgrade;
        return true;
    }

    /// <summary>
    /// Rebuilds all three indexes from scratch in list order. Null records, ids of 0 or below, and
    /// empty names or tags are left out.
    /// </summary>
    private void _RefreshIndexes()
    {
        m_indexesBoatId.Clear();
        m_indexesUnityTag.Clear();
        m_indexesBoatNames.Clear();
        int boatsCount = Boats.Count;
        for(int i = 0; i < boatsCount; i++)
        {
            var boat = Boats[i];
            if(boat == null)
            {
                continue;
            }

            if(boat.BoatId > 0)
            {
                m_indexesBoatId[boat.BoatId] = i;
            }

            if(! string.IsNullOrEmpty(boat.Name))
            {
                m_indexesBoatNames[boat.Name] = i;
            }

            if(! string.IsNullOrEmpty(boat.UnityTag))
            {
                m_indexesUnityTag[boat.UnityTag] = i;
            }
        }
    }
}
