/*
 * Spawns a staggered grid of hex prefabs under this object and gives each one a material and
 * height from the wind speed band at its position. Every tile is refreshed once in Start. After
 * that, each cycle waits refreshInterval seconds and then sweeps the tiles in index order over
 * refreshDuration, so a full cycle lasts both.
 */
using System;
using UnityEngine;

using AlvaRen.Common;

public class WindForceLayer : MonoBehaviour
{
    [Serializable]
    public class SpeedToColorConfig
    {
        public float windSpeed;
        public Material material;
        public float localPosY = 0;
    }

    public GameObject hexPrefab;

    public int gridSizeX = 100;
    public int gridSizeZ = 100;
    public float gridStepX = 15f;
    public float gridStepZ = 17.5f;

    public SpeedToColorConfig[] config;
    
    /// <summary>
    /// Indexed [x, z]. Slots stay null when no prefab is set or the instance has no MeshRenderer,
    /// and RefreshSingleHex skips those.
    /// </summary>
    private MeshRenderer[,] meshRenderersOfHexes;

    public float refreshInterval = 10.0f;
    public float refreshDuration = 2.0f;
    private float refreshTimer;
    /// <summary>
    /// How many tiles of the current sweep are done, so each frame continues where the last one
    /// stopped.
    /// </summary>
    private int refreshedHexesNum;

    private void Start()
    {
        Vector3 hexPos = Vector3.zero;

        meshRenderersOfHexes = new MeshRenderer[gridSizeX, gridSizeZ];

        for (int x = 0; x < gridSizeX; x++)
        {
            for (int z = 0; z < gridSizeZ; z++)
            {
                // x and z are centered on the world origin, while only y follows this object. With
                // 100 tiles of 15, x runs from -742.5 to 742.5, and odd z rows are shifted by 7.5.
                hexPos.x = (-(gridSizeX * gridStepX) * 0.5f) + gridStepX * (0.5f + x);
                hexPos.y = transform.position.y;
                hexPos.z = (-(gridSizeZ * gridStepZ) * 0.5f) + gridStepZ * (0.5f + z);

                if (z % 2 == 1) // Alternate rows
                {
                    hexPos.x += gridStepX * 0.5f;
                }

                if (hexPrefab)
                {
                    var hexObject = Instantiate(hexPrefab);

                    if(hexObject)
                    {
                        hexObject.transform.SetParent(transform);
                        hexObject.transform.position = hexPos;
                        meshRenderersOfHexes[x, z] = hexObject.GetComponent<MeshRenderer>();
                    }
                }

                RefreshSingleHex(x, z);
            }
        }
    }

    void Update()
    {
        refreshTimer += Time.deltaTime;

        if (refreshTimer > refreshInterval)
        {
            // Fraction of the sweep window elapsed. At 0.5 s into a 2 s window the ratio is 0.25,
            // so tiles up to floor(10000 × 0.25) = 2500 should be done. The clamp makes an
            // overshooting frame finish all remaining tiles before the reset below.
            float ratio = Mathf.Clamp((refreshTimer - refreshInterval) / refreshDuration, 0, 1);

            int hexesToRefresh = Mathf.FloorToInt(gridSizeX * gridSizeZ * ratio);
            for (int h = refreshedHexesNum; h < hexesToRefresh; h++)
            {
                // Turns the flat counter back into grid coordinates in column-major order. With
                // 100 rows, h = 250 is (2, 50).
                int x = h / gridSizeZ;
                int z = h % gridSizeZ;
                RefreshSingleHex(x, z);
            }
            refreshedHexesNum = hexesToRefresh;

            if (refreshTimer > (refreshInterval + refreshDuration))
            {
                refreshTimer -= (refreshInterval + refreshDuration);
                refreshedHexesNum = 0;
            }
        }
    }

    private void RefreshSingleHex(int indexX, int indexZ)
    {
        var meshRenderer = meshRenderersOfHexes[indexX, indexZ];

        if(!meshRenderer)
        {
            return;
        }

        var windData = Singleton<WindManager>.Instance.Wind.Run(meshRenderer.transform.position, Mathf.Max(0, Time.timeSinceLevelLoad));

        int index = 0;
        for (int i = 0; i < config.Length; i++)
        {
            if(windData.Speed >= config[i].windSpeed)
            {
                index = i;
            }
            else { break; }
        }

        if(index >= 0 && index < config.Length)
        {
            var currentMaterial = config[index].material;

            // Materials are compared by color, so a config material with the same color as the
            // current one is not swapped in and the height stays.
            if (meshRenderer.material.color != currentMaterial.color)
            {
                meshRenderer.material = currentMaterial;
                meshRenderer.transform.localPosition = new Vector3(meshRenderer.transform.localPosition.x, config[index].localPosY, meshRenderer.transform.localPosition.z); // Tweak it so that every layer doesn't share the exact same altitude
            }
        }
    }
}
