/*
 * Recolors one tile from the wind speed at its position, on a cycle of refreshInterval plus
 * refreshDuration seconds with a random starting phase. The config entries, read in ascending
 * windSpeed order, map speed bands to a water color and a local height.
 */
using System;
using UnityEngine;

using AlvaRen.Common;

public class WindForceHex : MonoBehaviour
{
    [Serializable]
    public class SpeedToColorConfig
    {
        public float windSpeed;
        public Color waterColor;
        public float localPosY = 0;
    }

    public MeshRenderer meshRenderer;

    public SpeedToColorConfig[] config;

    public float refreshInterval = 5;
    public float refreshDuration = 1.0f;
    private float currentTimer;
    private Transform currentTransform;

    private void Start()
    {
        // A random phase, so tiles created together do not all sample the wind in the same frame.
        currentTimer = UnityEngine.Random.Range(0.0f, refreshDuration);
        currentTransform = GetComponent<Transform>();
        RefreshNow();
    }

    private void Update()
    {
        currentTimer += Time.deltaTime;

        if (currentTimer > (refreshInterval + refreshDuration))
        {
            currentTimer -= (refreshInterval + refreshDuration);
            RefreshNow();
        }
    }

    public void RefreshNow()
    {
        var windManager = Singleton<WindManager>.Instance;

        var windData = windManager.Wind.Run(currentTransform.position, Mathf.Max(0, Time.timeSinceLevelLoad));

        if(meshRenderer)
        {
            int index = 0;
            // Keeps the last entry whose threshold the speed reaches, stopping at the first one it
            // misses. A speed below every threshold keeps entry 0, and an empty config fails the
            // range check below, so nothing changes.
            for(int i = 0; i < config.Length; i++)
            {
                if(windData.Speed >= config[i].windSpeed)
                {
                    index = i;
                }
                else { break; }
            }

            if(index >= 0 && index < config.Length)
            {
                var currentColor = config[index].waterColor;

                // Color and height are written only when the color differs, so an unchanged band
                // leaves the tile where it is.
                if (meshRenderer.material.color != currentColor)
                {
                    meshRenderer.material.color = currentColor;
                    currentTransform.localPosition = new Vector3(currentTransform.localPosition.x, config[index].localPosY, currentTransform.localPosition.z); // Tweak it so that every layer doesn't share the exact same altitude
                }
            }
        }
    }
}
