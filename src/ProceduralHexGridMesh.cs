/*
 * Builds a flat vertex grid with odd columns shifted half a cell, triangulates it into one mesh,
 * and recolors its vertices from a wind model. Start generates the mesh. Once SetWind supplies a
 * Wind, Update starts RefreshLocal whenever no refresh is running. Each refresh samples the wind
 * at every vertex for a moment refreshDuration ahead of room time, spreading the work across fixed
 * steps. It then waits until that moment arrives before pushing the colors and, optionally, moving
 * the grid to where the camera looks. The position, distance and color buffers are all sized to
 * the vertex count in GenerateGrid and are indexed together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using AlvaRen.Common;

[RequireComponent(typeof(MeshFilter))]
public class ProceduralHexGridMesh : MonoBehaviour
{
    [SerializeField] private Color32 weakColor;
    [SerializeField] private Color32 puffColor;
    [SerializeField] private bool isRelativeToCam = false;

    private MeshFilter meshFilter;

    /// <summary>
    /// Indexed by y * width + x. RefreshLocal reads positions and distances and writes colors at
    /// the same index.
    /// </summary>
    private Color32[] vertexColorsBuffer = null;
    private Vector3[] vertexPosBuffer = null;
    private Vector2[] vertexUVBuffer = null;
    /// <summary>
    /// Each vertex's distance from the mesh origin times 100, floored to an int. Divided by
    /// magnitudeMax it gives a 0 to 1 radial ratio.
    /// </summary>
    private int[] vertexDistanceBuffer = null;

    [SerializeField] private int gridSizeX = 23;
    [SerializeField] private int gridSizeZ = 27;
    [SerializeField] private float gridHexDiameter = 50.0f;

    private Wind wind = null;

    /// <summary>
    /// True once SetWind has given a non-null Wind; until then Update starts no refresh.
    /// </summary>
    public bool isWindConfigured() { return (wind != null); }

    public void SetWind(Wind w) { wind = w; }

    [SerializeField] private float refreshDuration = 1.0f; // In Sec
    [SerializeField] private float speedRatioThreshold = 0.05f;
    [SerializeField] private float referenceSpeedKnots = 20.0f;
    [SerializeField] private float hexRoundPrecision = 10.0f;
    [SerializeField, Range(0.1f, 1.0f)] private float circularRadius = 0.7f;

    private void Start()
    {
        GenerateGrid(gridSizeX, gridSizeZ, gridHexDiameter);

        // Cached after generation, because camera-relative offsets in RefreshLocal are measured
        // from this starting position.
        gridTransform = transform;
        originalGridPosition = gridTransform.position;
    }

    private Transform gridTransform;
    private Vector3 originalGridPosition;

    /// <summary>
    /// Stays true for the whole run of RefreshLocal, so Update never starts a second run alongside
    /// it.
    /// </summary>
    private bool isRefreshingColors = false;

    private IEnumerator RefreshLocal()
    {
        isRefreshingColors = true;

        Vector3 posOffset = Vector3.zero;
        Vector3 newPosition = gridTransform.position;

        // Casts the camera's forward ray onto a horizontal plane at the grid's height. On a hit,
        // the grid will move there and the wind is sampled shifted by that point's distance from
        // the starting position. With no hit (ray parallel or pointing away), the offset stays
        // zero and the position is unchanged.
        if(isRelativeToCam)
        {
            var mainCamera = Camera.main;
            var mainCamTransform = mainCamera.transform;
            
            var ray = new Ray(mainCamTransform.position, mainCamTransform.forward);
            var plane = new Plane(Vector3.up, gridTransform.position);

            if(plane.Raycast(ray, out float enter))
            {
                var point = ray.GetPoint(enter);
                newPosition = point;

                posOffset = newPosition - originalGridPosition;
            }
        }

        float averageWindSpeed = wind.Inputs.WindSpeedMean;
        // For example, an average of 20 with a threshold of 0.05 gives a band of 19 to 21, which
        // the lerp ratio below maps onto.
        float minSpeed = averageWindSpeed * (1.0f - speedRatioThreshold);
        float maxSpeed = averageWindSpeed * (1.0f + speedRatioThreshold);

        // Vertices handled between fixed-step yields, so a pass spans about refreshDuration. For
        // example, 23 × 27 = 621 vertices with 1 s and a 0.02 s fixed step gives 621 / 50 = 12.42,
        // rounded up to 13.
        var processedPerFixedUpdate = Mathf.CeilToInt(vertexColorsBuffer.Length / (refreshDuration / Time.fixedDeltaTime));

        // Samples the wind refreshDuration in the future, since the colors are only shown once
        // room time catches up with this moment.
        float calculatedTime = BoatStatesManager.Instance.RoomTimeSeconds + refreshDuration;

        Color fadedColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

        for (int vertexIndex = 0; vertexIndex < vertexPosBuffer.Length; vertexIndex++)
        {
            // Also true at index 0, so a pass waits one fixed step before its first vertex.
            if(vertexIndex % processedPerFixedUpdate == 0)
            yield return new WaitForFixedUpdate();

            WindData windData = wind.Run(vertexPosBuffer[vertexIndex] + posOffset, calculatedTime); // Time.timeSinceLevelLoad is not used because this allows the user to pause the game without interfering

            int magnitude = vertexDistanceBuffer[vertexIndex];
            float distanceFromCenter = (float)magnitude / this.magnitudeMax;

            Color finalColor;

            // Vertices beyond circularRadius of the farthest vertex's distance are painted opaque
            // black. For example, 0.7 fades the outer 30% of the radius.
            if(distanceFromCenter < circularRadius)
            {
                // The speed's place in the band, scaled by the strength of the average against
                // referenceSpeedKnots. With band 19 to 21, speed 20.6, average 20 and reference
                // 20, the ratio is 0.8 × 1 = 0.8, and precision 10 rounds it to 8 / 10 = 0.8.
                // Color.Lerp clamps anything outside 0 to 1.
                var lerpRatio = ((windData.Speed - minSpeed) / (maxSpeed - minSpeed)) * (averageWindSpeed / referenceSpeedKnots);
                if (hexRoundPrecision != 1.0f) { lerpRatio = Mathf.RoundToInt(lerpRatio * hexRoundPrecision) / hexRoundPrecision; }
                finalColor = Color.Lerp(weakColor, puffColor, lerpRatio);
            }
            else
            {
                finalColor = fadedColor;
            }

            vertexColorsBuffer[vertexIndex] = finalColor;
        }

        // Holds the computed colors until room time is within half a fixed step of the sampled
        // moment, so colors and position change together.
        yield return new WaitUntil(() => BoatStatesManager.Instance.RoomTimeSeconds >= calculatedTime - Time.fixedDeltaTime / 2);

        SetVertexColors();
        gridTransform.position = newPosition;

        isRefreshingColors = false;
    }

    private void SetVertexColors()
    {
        // meshFilter is only assigned in GenerateGrid. Without it, or without its mesh, the colors
        // stay in the buffer.
        if(meshFilter && meshFilter.sharedMesh)
        {
            meshFilter.sharedMesh.colors32 = vertexColorsBuffer;
        }
    }

    private void Update()
    {
        if(!isRefreshingColors && (wind != null))
        {
            StartCoroutine(RefreshLocal());
        }
    }

    /// <summary>
    /// Largest stored distance value. GenerateGrid only raises it, so repeated calls keep the
    /// largest value seen so far.
    /// </summary>
    public int magnitudeMax = 0;

    /// <summary>
    /// Generate a hexagonal grid, given its width and height (number of hexagons), and the hexagon diameter (horizontal).
    /// </summary>
    public void GenerateGrid(int gridWidth, int gridHeight, float hexDiameter)
    {
        vertexPosBuffer = new Vector3[gridWidth * gridHeight];
        vertexUVBuffer = new Vector2[gridWidth * gridHeight];
        vertexDistanceBuffer = new int[gridWidth * gridHeight];

        // Hex center points offset (position them so that 0,0 point would be center of the grid)
        Vector3 offset = new Vector3(-gridWidth * hexDiameter * 0.5f, 0, -gridHeight * hexDiameter * 0.5f);
        for (int x = 0; x < gridWidth; x++)
        {
            for (int y = 0; y < gridHeight; y++)
            {
                // Row-major index: vertex (x, y) sits at y * gridWidth + x, which the triangle
                // indices below rely on.
                int index = y * gridWidth + x;

                // Even x cordinates
                float z;

                // Odd columns are pushed half a diameter along z, giving the staggered layout.
                // With diameter 50, column 1 sits at z 25, 75 and so on.
                if (x % 2 == 1) // Alternate rows
                {
                    z = hexDiameter * y + hexDiameter * 0.5f;
                }
                else
                {
                    z = y * hexDiameter;
                }

                float totalGridWidth = gridWidth * hexDiameter;
                float totalGridheight = gridHeight * hexDiameter;

                // Cache positions
                vertexPosBuffer[index] = new Vector3(hexDiameter * x, 0, z) + offset;

                // Set UV based on pos.x & z
                vertexUVBuffer[index] = new Vector2((hexDiameter * x) / (totalGridWidth - 1), z / (totalGridheight - 1));

                // Integer scaled distance. For example, a vertex 123.456 units from the origin
                // stores 12345.
                int magnitude = Mathf.FloorToInt(vertexPosBuffer[index].magnitude * 100.0f);
                vertexDistanceBuffer[index] = magnitude;

                if (magnitude > magnitudeMax)
                {
                    magnitudeMax = magnitude;
                }
            }
        }

        // Starts white; RefreshLocal overwrites every entry.
        vertexColorsBuffer = new Color32[vertexPosBuffer.Length];
        Vector3[] normals = new Vector3[vertexPosBuffer.Length];

        for (int i = 0; i < vertexColorsBuffer.Length; i++)
        {
            vertexColorsBuffer[i] = Color.white;
            normals[i] = Vector3.up;
        }

        // Two triangles per cell. Each (x, y) above the last row adds one in the first block. The
        // branches below add a second, using row y - 1 for even columns and row y + 1 for odd
        // ones, so id ends at exactly triCount.
        int triCount = ((gridWidth - 1) * 2) * (gridHeight - 1);
        int[] ret = new int[triCount * 3];

        int id = 0;
        for (int y = 0; y < gridHeight; y++)
        {
            for (int x = 0; x < gridWidth - 1; x++)
            {
                if (y < gridHeight - 1)
                {
                    // Even and odd columns split their cells along different diagonals to follow
                    // the half-cell shift of odd columns.
                    if (x % 2 == 0)
                    {
                        ret[id * 3] = x + (y * gridWidth);
                        ret[id * 3 + 2] = (x) + ((y) * gridWidth) + 1;
                        ret[id * 3 + 1] = (x) + ((y + 1) * gridWidth);
                        id++;
                    }
                    else
                    {
                        ret[id * 3] = (x) + ((y) * gridWidth);
                        ret[id * 3 + 1] = (x) + ((y + 1) * gridWidth);
                        ret[id * 3 + 2] = (x) + ((y + 1) * gridWidth) + 1;
                        id++;
                    }
                }
                if (y > 0 && x % 2 == 0)
                {
                    ret[id * 3] = x + (y * gridWidth);
                    ret[id * 3 + 2] = x + ((y - 1) * gridWidth) + 1;
                    ret[id * 3 + 1] = x + (y * gridWidth) + 1;
                    id++;
                }
                else if (x % 2 == 1 && y < gridHeight - 1)
                {
                    ret[id * 3] = x + (y * gridWidth);
                    ret[id * 3 + 1] = x + ((y + 1) * gridWidth) + 1;
                    ret[id * 3 + 2] = x + (y * gridWidth) + 1;
                    id++;
                }
            }
        }

        if (meshFilter == null) { meshFilter = GetComponent<MeshFilter>(); }

        if(meshFilter)
        {
            // Each call assigns a fresh Mesh as the shared mesh. Vertices are set before triangles
            // so the triangle indices refer to existing vertices.
            meshFilter.sharedMesh = new Mesh();
            meshFilter.sharedMesh.vertices = vertexPosBuffer;
            meshFilter.sharedMesh.triangles = ret;
            meshFilter.sharedMesh.colors32 = vertexColorsBuffer;
            meshFilter.sharedMesh.uv = vertexUVBuffer;
        }
    }
}
