/*
 * Stress-tests rendering by spawning copies of test meshes at random points around the origin
 * until the frame rate drops below a threshold. Switching on records the vertex and index totals
 * of every mesh already in the scene and resets the records. Update then adds a batch every
 * spawnInterval seconds, pushes the totals to the graphs and events, and tracks the highest vertex
 * count still reached at 30 and 60 fps. Switching off destroys every spawned copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugTestVertices : DebugOption
{
    [SerializeField]
    private MeshFilter[] meshesForTest = new MeshFilter[0];
    [SerializeField, Range(0.0f, 100.0f)]
    private float spawnInterval = 1.0f;
    [SerializeField]
    private float spawnRadius = 200.0f;
    [SerializeField, Range(1, 1000000)]
    private int verticesToSpawn = 10000;
    [SerializeField]
    private float fpsToStop = 30.0f;
    [SerializeField]
    private TimeGraph fpsGraph;
    [SerializeField]
    private TimeGraph verticesGraph;
    [SerializeField]
    private TimeGraph trianglesGraph;
    [SerializeField]
    private UnityEventInt verticesChanged = new UnityEventInt();
    [SerializeField]
    private UnityEventInt trianglesChanged = new UnityEventInt();
    [SerializeField]
    private UnityEventInt verticesOver60Changed = new UnityEventInt();
    [SerializeField]
    private UnityEventInt verticesOver30Changed = new UnityEventInt();
    /// <summary>
    /// Peak vertex totals seen while fps stayed at or above 60 and 30; they only grow until the
    /// option is switched on again.
    /// </summary>
    private int maxVertsOver60Fps = 0;
    private int maxVertsOver30Fps = 0;
    private float time = 0;
    private int vertices = 0;
    private int triangles = 0;
    private List<MeshFilter> meshFilters = new List<MeshFilter>();
    /// <summary>
    /// The graphs follow the switch state, and the timer restarts, whichever way the option is
    /// switched.
    /// </summary>
    protected override void OnSwitch(bool on)
    {
        base.OnSwitch(on);
        if (fpsGraph)
        {
            fpsGraph.IsEnabled = IsOn;
        }
        if (verticesGraph)
        {
            verticesGraph.IsEnabled = IsOn;
        }
        if (trianglesGraph)
        {
            trianglesGraph.IsEnabled = IsOn;
        }
        time = 0.0f;
        if (IsOn)
        {
            maxVertsOver60Fps = 0;
            maxVertsOver30Fps = 0;
            vertices = 0;
            triangles = 0;
            // Scene-wide baseline, so the graphs show the total load and not only the spawned
            // copies; triangles.Length is the index count, three per triangle.
            var foundMeshFilters = GameObject.FindObjectsOfType(typeof(MeshFilter));
            foreach (MeshFilter mesh in foundMeshFilters)
            {
                vertices += mesh.mesh.vertexCount;
                triangles += mesh.mesh.triangles.Length;
            }
        }
        else
        {
            // Only copies recorded in meshFilters are destroyed; meshes that were in the scene
            // before are left alone.
            foreach (MeshFilter meshFilter in meshFilters)
            {
                GameObject.Destroy(meshFilter.gameObject);
            }
            meshFilters.Clear();
        }
    }
    private void Update()
    {
        if (IsOn)
        {
            time += Time.deltaTime;
            if (time > spawnInterval)
            {
                float fps = Singleton<QualityManager>.Instance.Fps;
                // Below fpsToStop the timer is not reduced, so nothing spawns and nothing is
                // pushed until the frame rate recovers, after which spawning resumes at once.
                if (fps >= fpsToStop)
                {
                    // Subtracting instead of zeroing keeps the overshoot, so the average spawn
                    // rate stays one batch per interval.
                    time -= spawnInterval;
                    int n = UnityEngine.Random.Range(0, meshesForTest.Length);
                    // The index is drawn before the length check, which skips spawning for an
                    // empty array or a missing entry while the graphs still update.
                    if (meshesForTest.Length > 0 && meshesForTest[n] != null)
                    {
                        int vert = 0;
                        int tris = 0;
                        // The batch overshoots to whole meshes: with verticesToSpawn 10000 and a
                        // 2400-vertex mesh, four copies give 9600, so a fifth is added for 12000.
                        while (vert < verticesToSpawn)
                        {
                            // A random unit-circle point scaled by a random length keeps every
                            // copy within spawnRadius of the origin on the y = 0 plane.
                            Vector2 circlePos = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0.0f, spawnRadius);
                            Vector3 pos = new Vector3(circlePos.x, 0.0f, circlePos.y);
                            Quaternion rot = Quaternion.identity;
                            rot.eulerAngles = new Vector3(0.0f, UnityEngine.Random.Range(0.0f, Mathf.PI), 0.0f);
                            MeshFilter meshFilter = GameObject.Instantiate(meshesForTest[n]);
                            meshFilter.transform.position = pos;
                            meshFilter.transform.rotation = rot;
                            meshFilters.Add(meshFilter);
                            vert += meshFilter.mesh.vertexCount;
                            tris += meshFilter.mesh.triangles.Length;
                            if (meshFilter.mesh.vertexCount == 0)
                            {
                                // a mesh without vertices would never reach the target, so stop here to avoid an infinite loop.
                                break;
                            }
                        }
                        // Batch totals are added to the running totals only after the loop, so the
                        // graphs see one step per interval.
                        triangles += tris;
                        vertices += vert;
                    }

                    if (fpsGraph)
                    {
                        fpsGraph.PushData(fps);
                    }
                    if (verticesGraph)
                    {
                        verticesGraph.PushData(vertices);
                    }
                    if (trianglesGraph)
                    {
                        trianglesGraph.PushData(triangles);
                    }

                    this.verticesChanged.Invoke(this.vertices);
                    this.trianglesChanged.Invoke(this.triangles);

                    // These fixed 30 and 60 thresholds are separate from fpsToStop; the 60 record
                    // is nested because any frame rate of 60 or more also passes 30.
                    if (fps >= 30)
                    {
                        this.maxVertsOver30Fps = Mathf.Max(this.vertices, this.maxVertsOver30Fps);
                        this.verticesOver30Changed.Invoke(this.maxVertsOver30Fps);
                        if (fps >= 60)
                        {
                            this.maxVertsOver60Fps = Mathf.Max(this.vertices, this.maxVertsOver60Fps);
                            this.verticesOver60Changed.Invoke(this.maxVertsOver60Fps);
                        }
                    }
                }
            }
        }
    }
}
