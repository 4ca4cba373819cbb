/*
 * Draws the wind at this object's position each frame as a flat arrow outline of debug lines,
 * turned to the wind direction and coloured by speed.
 */
using AlvaRen.Common;

using UnityEngine;

public class DebugWindArrow : MonoBehaviour
{
    public Color m_SlowWindColor = Color.black;
    public Color m_FastWindColor = Color.white;
    public float m_MaxWindSpeed = 50f;
    public float m_ArrowSize = 1f;
    public float m_ArrowPosY = 0.01f;

    private void Update()
    {
        DrawArrow();
    }

    private void DrawArrow()
    {
        if (Singleton<WindManager>.Instance.Wind == null)
        {
            return;
        }

        // Wind is sampled at this object's position and the time since the level loaded.
        WindData windData = Singleton<WindManager>.Instance.Wind.Run(transform.position, Time.timeSinceLevelLoad);

        float finalWindDg = OBRARENSimulationProjection.ToUnityWindDirectionDegrees(windData.Direction);
        // Color.Lerp clamps its factor to 0..1, so speeds at or above m_MaxWindSpeed all get
        // m_FastWindColor.
        float relativeSpeed = windData.Speed / m_MaxWindSpeed;
        Color vectorColor = Color.Lerp(m_SlowWindColor, m_FastWindColor, relativeSpeed);

        // Seven outline points in the local XZ plane at height m_ArrowPosY: a shaft from x -2.5 to
        // 0 and a head whose tip is at (2.5, 0), so the unrotated arrow points along +X.
        Vector3[] enclosedPolygon = {
            new Vector3(-2.5f, m_ArrowPosY, 0.5f),
            new Vector3(0f, m_ArrowPosY, 0.5f),
            new Vector3(0f, m_ArrowPosY, 1f),

            new Vector3(2.5f, m_ArrowPosY, 0f),

            new Vector3(0f, m_ArrowPosY, -1f),
            new Vector3(0f, m_ArrowPosY, -0.5f),
            new Vector3(-2.5f, m_ArrowPosY, -0.5f)
        };

        Quaternion rotation = Quaternion.Euler(0f, finalWindDg, 0f);
        for (int i = 0; i < enclosedPolygon.Length; i++)
        {
            // Each point is rotated around Y, scaled by m_ArrowSize and offset to this object's
            // position.
            Vector3 first = transform.position + rotation * enclosedPolygon[i] * m_ArrowSize;
            // The modulo joins the last point back to the first, closing the outline.
            Vector3 second = transform.position + rotation * enclosedPolygon[(i + 1) % enclosedPolygon.Length] * m_ArrowSize;
            Debug.DrawLine(first, second, vectorColor);
        }
    }
}
