/*
 * Loads the player's owned and locked boat prefabs from asset bundles when the scene starts. It
 * hands both sorted lists to MarinaManager, then fades the scene out unless the next scene is the
 * lobby. Owned boats finish loading before locked ones begin, and within each pass one prefab is
 * requested at a time. The owned array then serves as a local record. ApplyLevels and SetUpgrade
 * change it only after MarinaManager and BoatsListManager have both accepted the same change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MarinaBoatListManager : Singleton<MarinaBoatListManager>
{
	// Members
	Data[] m_ownedBoatsData, m_lockedBoatsData;

    #region Properties

    SceneController _SceneController { get { return Singleton<GameManager>.Instance == null ? null : Singleton<GameManager>.Instance.SceneController; } }

    #endregion

    void Start()
    {
        StopAllCoroutines();

        StartCoroutine(_LoadBoats());
    }

    #region Public Methods

    /// <summary>
    /// Matches the first owned entry with boatId, then passes the levels to MarinaManager and
    /// BoatsListManager in that order. Returns false when the list is not loaded yet (null gives
    /// zero iterations), when no boat matches, or when either manager is missing or refuses. The
    /// local entry is updated only after both succeed. With shouldSetStatusReady the status becomes
    /// ready and any pending upgrade is cleared.
    /// </summary>
    public bool ApplyLevels(int boatId, int level, int downwindLevel, int upwindLevel, int manoeuvrabilityLevel, bool shouldSetStatusReady = true)
    {
        int totalNumBoats = m_ownedBoatsData != null ? m_ownedBoatsData.Length : 0;
        BoatSetupData data;
        for (int i = 0; i < totalNumBoats; i++)
        {
            Data boatData = m_ownedBoatsData[i], next = boatData;
            data = next.BoatSetup;
            if (data == null || data.BoatId != boatId)
            {
                continue;
            }

            MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
            if(marinaManager == null || !marinaManager.ApplyLevels(boatId, level, downwindLevel, upwindLevel, manoeuvrabilityLevel, shouldSetStatusReady))
            {
                return false;
            }

            BoatsListManager manager = Singleton<BoatsListManager>.Instance;
            if (manager == null || !manager.ApplyLevels(boatId, level, downwindLevel, upwindLevel, manoeuvrabilityLevel, shouldSetStatusReady))
            {
                return false;
            }

            if (shouldSetStatusReady)
            {
                data.Status = BoatSetupData.StatusType.ready;
                data.BoatUpgrade = null;
            }
            data.Level = level;
            data.DownwindLevel = downwindLevel;
            data.UpwindLevel = upwindLevel;
            data.ManoeuvrabilityLevel = manoeuvrabilityLevel;
            // Data is a struct, so boatData is a copy of the array element and must be written
            // back for the change to show in the array.
            boatData.BoatSetup = data;
            m_ownedBoatsData[i] = boatData;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same lookup and manager order as ApplyLevels; the upgrade is stored on the setup whether or
    /// not the status switches to upgrading.
    /// </summary>
    public bool SetUpgrade(int boatId, BoatSetupData.Upgrade upgrade, bool shouldSetStatusUpgrading = true)
    {
        int totalNumBoats = m_ownedBoatsData != null ? m_ownedBoatsData.Length : 0;
        BoatSetupData data;
        for (int i = 0; i < totalNumBoats; i++)
        {
            Data boatData = m_ownedBoatsData[i], next = boatData;
            data = next.BoatSetup;
            if (data == null || data.BoatId != boatId)
            {
                continue;
            }

            MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
            if (marinaManager == null || !marinaManager.SetUpgrade(boatId, upgrade, shouldSetStatusUpgrading))
            {
                return false;
            }

            BoatsListManager manager = Singleton<BoatsListManager>.Instance;
            if (manager == null || !manager.SetUpgrade(boatId, upgrade, shouldSetStatusUpgrading))
            {
                return false;
            }

            if (shouldSetStatusUpgrading)
            {
                data.Status = BoatSetupData.StatusType.upgrading;
            }
            data.BoatUpgrade = upgrade;
            boatData.BoatSetup = data;
            m_ownedBoatsData[i] = boatData;
            return true;
        }

        return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs once loading ends, including when MarinaManager is missing. It stops without fading
    /// when no scene controller exists, in which case the check loads the Loading scene, or when
    /// the next scene is Lobby.
    /// </summary>
    void _OnDone()
    {
        SceneController sceneController;

        if ((sceneController = _CheckSceneController()) == null)
        {
            return;
        }

        if (sceneController.NextScene == "Lobby")
        {
            return;
        }

        sceneController.FadeOut();
    }

    #region Coroutines

    /// <summary>
    /// The chained yields ensure both arrays are built before SetupBoats receives them; a pass that
    /// exits early leaves its array null.
    /// </summary>
    IEnumerator _LoadBoats()
    {
        // Owned first
        yield return StartCoroutine(_LoadBoatsPrefabs(true));

        // Locked
        yield return StartCoroutine(_LoadBoatsPrefabs(false));
        
        MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
        if(marinaManager == null)
        {
            _OnDone();
            yield break;
        }

        yield return StartCoroutine(marinaManager.SetupBoats(m_ownedBoatsData, m_lockedBoatsData));

        _OnDone();
    }

    IEnumerator _LoadBoatsPrefabs(bool isOwned)
    {
        BundleManager bundleManager = Singleton<BundleManager>.Instance;
        if (bundleManager == null)
        {
            yield break;
        }
        BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
        if (boatsListManager == null)
        {
            yield break;
        }
        BoatSetupData[] inCollection = boatsListManager.GetBoatSetupDataList(isOwned);
        List<Data> outCollectionList = new List<Data>();
        
        int len = inCollection.Length;
        BoatSetupData setupData;

        bool isLoadingBoatPrefab = false;
        for (int i = 0; i < len; i++)
        {
            setupData = inCollection[i];

            if (!setupData.IsValid)
            {
                continue;
            }

            string unityTag = setupData.UnityTag;

            isLoadingBoatPrefab = true;
            // The bundle name is vrships- followed by the setup's UnityTag, and BoatsListManager
            // supplies the asset name for that tag. A null prefab only clears the flag, so that
            // boat is left out of the list.
            bundleManager.LoadGameObject("vrships-" + unityTag, boatsListManager.GetBoatPrefabName(unityTag), (boatPrefab) =>
            {
                if (boatPrefab == null)
                {
                    isLoadingBoatPrefab = false;
                    return;
                }

                outCollectionList.Add(new Data(boatPrefab, setupData));

                isLoadingBoatPrefab = false;
            }, true);
            // Waiting for the callback before the next iteration keeps the captured setupData
            // pointing at this entry when the callback adds it.
            yield return new WaitUntil(() => { return !isLoadingBoatPrefab; });
        }

        outCollectionList.Sort();

        if (isOwned)
        {
            m_ownedBoatsData = outCollectionList.ToArray();
        }
        else
        {
            m_lockedBoatsData = outCollectionList.ToArray();
        }
    }

    #endregion

    SceneController _CheckSceneController()
    {
        SceneController sceneController = _SceneController;

        if (sceneController == null)
        {
            Debug.LogError("[_OnDone] No proper SceneController found", this);
            SceneManager.LoadScene("Loading");
            return null;
        }

        return sceneController;
    }

    #endregion

    #region Inner Stuff

    public struct Data : IComparable<Data>
    {
        public GameObject Prefab;
        public BoatSetupData BoatSetup;

        public Data(GameObject prefab, BoatSetupData boatSetup)
        {
            Prefab = prefab;
            BoatSetup = boatSetup;
        }

        /// <summary>
        /// Returns the other id minus this id, so higher ids sort first: this 3 against other 5
        /// gives 2, placing 3 after 5. An entry with a null setup is ordered before this one.
        /// </summary>
        public int CompareTo(Data compareData)
        {
            if(compareData.BoatSetup == null)
            {
                return 1;
            }
            return compareData.BoatSetup.BoatId - BoatSetup.BoatId;
        }
    }

    #endregion
}
