/*
 * Paints a low-resolution texture from the wind model and sets it as the sea material's main
 * texture. Start builds a mid-grey texture. A coroutine then waits one refreshRate and loops over
 * every cell. For each cell it samples the WindManager's current wind at the cell's world
 * position, writes a grey or debug color, and records the sample for OnWindRefreshed listeners.
 * The first pass uploads once at the end, while later passes upload every few rows and yield a
 * frame between them. IsContrastOn switches both the pixel coloring and the material tint.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;
using AlvaRen.Common;

public class WindGrid : MonoBehaviour
{
    #region Properties

    [Header("Visuals")]
    [SerializeField]
    private Texture2D windDir;

    [SerializeField]
    private Material seaMat;

    /// <summary>
    /// Half of m_gridSize, set in Awake; cells are placed from +half downward.
    /// </summary>
    private float m_halfGridSize;

    private Color[] windDirCols;
    #endregion

    #region privates

    private Wind wind;
    #endregion

    #region Unity methods

    [Header("Dimensions")]
    [SerializeField] private int m_gridSize = 2000; // in unity meter.
    [SerializeField] private int m_numCellsPerRowCol = 20;
    [SerializeField] private float refreshRate = 2.0f;
    [SerializeField] private int partialRefreshStep = 4;

    private bool isContrastOn = false;
    private Color originalSeaMatColor = Color.white;

    [Header("Debug")]

    [SerializeField]
    private Color negativeColor = Color.red;
    [SerializeField]
    private Color avgColor = Color.yellow;
    [SerializeField]
    private Color positiveColor = Color.green;
    private float timeMultiplier = 1.0f;
    private float forcedRoomTime = -1f;
    public float WindSpeedReference = 20f;

    /// <summary>
    /// Receives the same dictionary instance on every pass, keyed by cell world position, with
    /// entries updated in place.
    /// </summary>
    public Action<Dictionary<Vector3, WindData>> OnWindRefreshed;
    /// <summary>
    /// Only filled while a listener is attached.
    /// </summary>
    private Dictionary<Vector3, WindData> windGridData = new Dictionary<Vector3, WindData>();

    public float RefreshRate { get { return refreshRate; } }
    public float TimeMultiplier
    {
        get { return this.timeMultiplier; }
        set
        {
            // Values outside the open range 0 to 100 are ignored, and the previous multiplier
            // stays.
            if (value > 0 && value < 100)
            {
                this.timeMultiplier = value;
            }
        }
    }

    public float RoomTime
    {
        // A positive forced value is an offset added to the manager's room time; zero or less
        // turns it off. For example, setting 30 reads 30 s ahead.
        get { return forcedRoomTime <= 0 ? Singleton<WindManager>.Instance.RoomTime : Singleton<WindManager>.Instance.RoomTime + forcedRoomTime; }
        set { forcedRoomTime = value; }
    }

    public bool IsContrastOn
    {
        get { return isContrastOn; }
        set
        {
            isContrastOn = value;

            if (seaMat)
            {
                // White tint while contrast is on. Turning it off restores the color read in
                // Awake.
                seaMat.color = (isContrastOn ? Color.white : originalSeaMatColor);
            }
        }
    }

    [Serializable]
    public struct WindColor
    {
        public float Ratio;
        public Color Color;

        public WindColor(float ratio, Color color)
        {
            Ratio = ratio;
            Color = color;
        }

        public WindColor Copy()
        {
            return new WindColor(Ratio, Color);
        }

        public bool Equals(WindColor windColor)
        {
            // Exact comparison of ratio and color, with no tolerance.
            return windColor.Ratio.Equals(Ratio) && windColor.Color.Equals(Color);
        }

        public override bool Equals(System.Object obj)
        {
            return Equals((WindColor)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Ratio.GetHashCode() ^ Color.GetHashCode();
        }
    }

    /// <summary>
    /// Above the reference, moves from avgColor toward positiveColor over `delta` knots. Below it,
    /// moves from avgColor toward negativeColor as the gap grows; Lerp clamps the ratio to 1.
    /// </summary>
    public Color GetWindSpeedDebugColor(float windSpeed, float delta = 5)
    {
        // With reference 20 and delta 5, a speed of 22.5 blends halfway to positiveColor. A speed
        // of 10 gives a ratio of 2 and so plain negativeColor.
        bool moreWind = windSpeed > WindSpeedReference;
        if (moreWind)
        {
            return Color.Lerp(avgColor, positiveColor, (windSpeed - WindSpeedReference) / delta);
        }

        return Color.Lerp(avgColor, negativeColor, (WindSpeedReference - windSpeed) / delta);
    }

    private void Awake()
    {
        m_halfGridSize = m_gridSize * 0.5f;

        if(seaMat)
        {
            originalSeaMatColor = seaMat.color;
        }
    }

    #endregion

    private void Start()
    {
        allRefreshed = false;

        _InitGrid();
        StartCoroutine(_RefreshColors());
    }

    private Transform gridTransform;

    private void _InitGrid()
    {
        gridTransform = GetComponent<Transform>();
        // Replaces any serialized texture. It has one pixel per cell, no mip chain, bilinear
        // filtering so the sea blends between cells, and mirroring beyond the edges.
        windDir = new Texture2D(m_numCellsPerRowCol, m_numCellsPerRowCol, TextureFormat.RGBA32, false,false );
        windDir.anisoLevel = 0;
        windDir.wrapMode = TextureWrapMode.Mirror;
        windDir.filterMode = FilterMode.Bilinear;
        windDirCols = windDir.GetPixels();

        for (int i = 0; i < windDirCols.Length; i++)
        {
            Color c = new Color(0.5f, 0.5f, 0.5f);
            windDirCols[i] = c;
        }

        windDir.SetPixels(windDirCols);
        windDir.Apply();

        seaMat.SetTexture("_MainTex", windDir);
    }

    public WindData GetWindData(Vector3 unityPosition, float roomTimesS)
    {
        if (wind == null)
        {
            return new WindData();
        }

        return wind.Run(unityPosition, roomTimesS);
    }

    /// <summary>
    /// False until one full pass has been uploaded; only after that do passes yield partway
    /// through.
    /// </summary>
    bool allRefreshed = false;

    IEnumerator _RefreshColors()
    {
        yield return new WaitForSeconds(refreshRate);

        // Read once, so cell positions and dictionary keys stay fixed even if the object moves
        // later.
        var gridPos = gridTransform.position;

        while (true)
        {
            // The wind is looked up on each pass, since the manager may configure a new one at any
            // time (the race editor applies edited winds).
            {
                var windManager = Singleton<WindManager>.Instance;
                wind = windManager ? windManager.Wind : null;
            }

            // With 2000 units and 20 cells, the step is 100, and cells sit at 1000, 900 and so on
            // down to -900 on each axis from the grid position.
            float step = (float)m_gridSize / m_numCellsPerRowCol;
            float halfSize = m_halfGridSize;

            if (wind != null)
            {
                for (int x = 0; x < m_numCellsPerRowCol; x++)
                {
                    // Time is read once per column, so all cells in a column share it and later
                    // columns may see a later time.
                    float roomTimesS = RoomTime;
                    roomTimesS *= timeMultiplier;

                    for (int z = 0; z < m_numCellsPerRowCol; z++)
                    {

                        Vector3 refPosCell = Vector3.zero;

                        refPosCell.x = halfSize - x * step;
                        refPosCell.z = halfSize - z * step;

                        Vector3 unityPosition = refPosCell + gridPos;

                        WindData currentWindData = GetWindData(unityPosition, roomTimesS);

                        Color pixelColor;
                        if (isContrastOn)
                        {
                            pixelColor = GetWindSpeedDebugColor(currentWindData.Speed);
                        }
                        else
                        {
                            float windSpeed = currentWindData.Speed;
                            // Higher speed gives a darker pixel. A speed of 5 or less gives 1,
                            // scaled to 0.95, then pulled a quarter toward 0.5, so 0.8375. A speed
                            // of 40 or more ends at 0.125, and 22.5 ends at 0.48125.
                            float grey = Mathf.Clamp01(1.0f - (windSpeed - 5.0f) / (40.0f - 5.0f));
                            grey *= 0.95f;
                            grey = Mathf.Lerp(grey, 0.5f, 0.25f);
                            pixelColor = new Color(grey, grey, grey);
                        }

                        windDir.SetPixel(x, z, pixelColor);

                        if (OnWindRefreshed != null)
                        {
                            if (windGridData.ContainsKey(unityPosition))
                            {
                                windGridData[unityPosition] = currentWindData;
                            }
                            else
                            {
                                windGridData.Add(unityPosition, currentWindData);
                            }
                        }

                        // With step 4 this uploads at z 0, 4, 8, 12 and 16 of each 20-row column,
                        // so five frames per column. Each Apply uploads the whole texture.
                        if (partialRefreshStep > 0 && z % partialRefreshStep == 0 && allRefreshed)
                        {
                            windDir.Apply();
                            yield return null;
                        }
                    }
                }
            }

            // The first pass, or the mode without partial steps, uploads once here.
            if (!allRefreshed || partialRefreshStep == 0)
            {
                windDir.Apply();
            }

            allRefreshed = true;
            
            if (OnWindRefreshed != null)
            {
                OnWindRefreshed(windGridData);
            }

            // Only the non-partial mode waits refreshRate between passes; otherwise the next pass
            // starts after one frame.
            if (partialRefreshStep == 0)
            {
                yield return new WaitForSeconds(refreshRate);
            }
            yield return null;
        }
    }

    private void OnDestroy()
    {
        // Restores the material tint and clears its texture before the coroutine stops.
        IsContrastOn = false;
        seaMat.SetTexture("_MainTex", null);
        StopAllCoroutines();
    }
}
