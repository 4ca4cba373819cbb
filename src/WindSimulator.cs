/*
 * Connects a wind configuration to a WindGrid. SetupWind registers the config with WindManager,
 * seeds the grid and subscribes to its refresh event. From then on, Update pushes the
 * inspector-editable time multiplier, contrast flag and room time to the grid, each only when it
 * has changed. On each grid refresh, OnWindRefreshed places optional debug arrows at every grid
 * point and records a speed and direction sample at each probe.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common;
using static AlvaRen.Common.Wind;

public class WindSimulator : MonoBehaviour
{
    [SerializeField]
    private WindGrid windGrid = null;

    /**current observable attribute for network synch*/
    public bool isContrastOn;
    /// <summary>
    /// Starts false, so contrast is pushed only after isContrastOn first differs from it.
    /// </summary>
    private bool previousIsContrastOn;

    public GSWindConfig CurrentWindConfig { get; private set; }

    [SerializeField]
    private WindProbe[] windProbes = null;
    [SerializeField]
    private GameObject windDirectionDebug = null;
    private Transform[] windDirectionInstances;
    private Transform simTransform;

    private bool IsInit = false;
    
    [SerializeField]
    private float userWindSpeedDelta;

    [SerializeField]
    [Range(0, 50)]
    public float timeMultiplier = 1f;
    /// <summary>
    /// Differs from the default multiplier of 1, so the first Update after SetupWind pushes the
    /// multiplier again.
    /// </summary>
    private float previousTimeMultiplier = -1f;
    
    [SerializeField]
    public float roomTime = -1f;
    /// <summary>
    /// Equals the default roomTime, so RoomTime is pushed only after roomTime is changed from -1.
    /// </summary>
    private float previousRoomTime = -1f;

    [Serializable]
    public struct WindProbe
    {
        public Transform probeTransform;
        public AnimationCurve probeSpeedTimeline;
        public AnimationCurve probeDirectionTimeline;

        /// <summary>
        /// Samples with zero or negative speed are skipped. A direction above 180 is reduced by
        /// 360, so 270 is stored as -90. Values at or below -180 are left as they are.
        /// AnimationCurve is a reference type, so keys added through a copied struct still reach
        /// the serialized curves.
        /// </summary>
        public void AddData(WindData windData, float roomTime)
        {
            if (windData.Speed <= 0)
                return;

            float direction = windData.Direction;
            while (direction > 180f)
                direction -= 360f;

            probeSpeedTimeline.AddKey(roomTime, windData.Speed);
            probeDirectionTimeline.AddKey(roomTime, direction);
        }
    }

    public void SetupWind(GSWindConfig windConfig)
    {
        CurrentWindConfig = windConfig;
        WindManager.Instance.ConfigureWind(GSWindConfig.FromGSResponse(windConfig));
        windGrid.TimeMultiplier = timeMultiplier;
        windGrid.WindSpeedReference = windConfig.WindSpeedMean;

        IsInit = true;

        // Cached as the parent for the debug arrow instances.
        simTransform = GetComponent<Transform>();
        // Removing the handler before adding it means repeated SetupWind calls leave exactly one
        // subscription.
        windGrid.OnWindRefreshed -= OnWindRefreshed;
        windGrid.OnWindRefreshed += OnWindRefreshed;
    }
    
    private void Update()
    {
        if (IsInit)
        {
            if (timeMultiplier != previousTimeMultiplier) {
                windGrid.TimeMultiplier = timeMultiplier;
                previousTimeMultiplier = timeMultiplier;
            }

            if (isContrastOn != previousIsContrastOn)
            {
                windGrid.IsContrastOn = isContrastOn;
                previousIsContrastOn = isContrastOn;
            }
            
            if (roomTime != previousRoomTime)
            {
                windGrid.RoomTime = roomTime;
                previousRoomTime = roomTime;
            }
        }
    }

    private void OnWindRefreshed(Dictionary<Vector3, WindData> windGridData)
    {
        if (CurrentWindConfig == null)
            return;

        Vector3 worldPos;
        WindData windData;
        bool needToInstantiateDebug = false;
        // The arrows are created on the first refresh, one per grid entry, and reused by
        // enumeration index afterwards. Later refreshes must carry no more entries than the first.
        if (windDirectionInstances == null && windDirectionDebug != null)
        {
            windDirectionInstances = new Transform[windGridData.Count];
            needToInstantiateDebug = true;
        }

        int index = 0;
        foreach (KeyValuePair<Vector3, WindData> kpv in windGridData)
        {
            worldPos = kpv.Key;
            windData = kpv.Value;

            // Rotates +Z about the up axis by Direction degrees, so 0 points along +Z and 90 along
            // +X.
            Vector3 forward = Quaternion.AngleAxis(windData.Direction, Vector3.up) * new Vector3(0, 0, 1f);

            if (windDirectionDebug != null)
            {
                if (needToInstantiateDebug)
                {
                    GameObject instance = Instantiate(windDirectionDebug);
                    instance.transform.SetParent(simTransform);
                    windDirectionInstances[index] = instance.transform;
                }

                windDirectionInstances[index].position = worldPos;
                windDirectionInstances[index].forward = forward;
            }

            index++;
        }

        if (windProbes != null)
        {
            WindData tmp;
            foreach (WindProbe probe in windProbes)
            {
                if (probe.probeTransform != null)
                {
                    // The grid is sampled at WindManager's current room time, and the same time is
                    // the curve key.
                    tmp = windGrid.GetWindData(probe.probeTransform.position, Singleton<WindManager>.Instance.RoomTime);
                    probe.AddData(tmp, WindManager.Instance.RoomTime);
                }
            }
        }
    }

    private void DebugUser()
    {
        if (UsersManager.Instance != null && UsersManager.Instance.MainUser != null && UsersManager.Instance.MainUser.BoatData != null)
        {
            // The user's boat data is checked for null, but its BoatObject is not.
            Vector3 userPosition = UsersManager.Instance.MainUser.BoatData.BoatObject.transform.position;
            WindData tmp = windGrid.GetWindData(userPosition, Singleton<WindManager>.Instance.RoomTime);
            // A positive value means the boat displays more true wind speed than the grid gives at
            // its position.
            userWindSpeedDelta = (UsersManager.Instance.MainUser.BoatData.DisplayedState.Wind.TwsKnots - tmp.Speed);
        }
    }
}
