using UnityEngine;

/// <summary>
/// Marks the camera that renders the minimap radar, so radar icons can find it and follow its
/// zoom.
/// </summary>
[RequireComponent(typeof(Camera))]
public class MiniMapRadarCamera : MonoBehaviour
{
}
