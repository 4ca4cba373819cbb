/*
 * When enabled in spectator mode, scales the radar transform uniformly to radarTransformScale,
 * e.g. 0.8 on every axis; otherwise it changes nothing.
 */
using UnityEngine;

public class RadarSizeInSpectator : MonoBehaviour
{
    [SerializeField]
    private Transform radarTransform;
    [SerializeField]
    float radarTransformScale = 0.8f;

    void OnEnable()
    {
        if (NetworkManager.IsSpectatorMode
            && radarTransform != null)
        {
            radarTransform.localScale = Vector3.one * radarTransformScale;
        }
    }

}
