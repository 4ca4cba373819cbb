/*
 * Makes a sail ripple by setting each vertex's x to a sine of scaled time, with every third vertex
 * moving opposite to the rest.
 */
using UnityEngine;

public class SailWave : MonoBehaviour {
    [SerializeField]
    private MeshFilter m_meshFilter;
    private float m_currTime;
    public float WaveSpeed = 10f;
    [SerializeField]
    private float m_maxOffset = 0.05f;

    void Update ()
    {
        m_currTime += Time.deltaTime * WaveSpeed;
        Mesh mesh = m_meshFilter.mesh;
        Vector3[] vertices = mesh.vertices;
        int verticesCount = vertices.Length;
        for (int i = 0; i < verticesCount; ++i)
        {
            // The x value is replaced, not offset, so the mesh's original x positions are not
            // kept.
            vertices[i].x = (i % 3 == 0 ? -1 : 1) * Mathf.Sin(m_currTime) * m_maxOffset;
        }
        m_meshFilter.mesh.vertices = vertices;
    }
}
