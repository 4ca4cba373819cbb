/*
 * Logs a warning each time the component is enabled; disabling does nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugSetSail : MonoBehaviour
{
    void OnEnable()
    {
        Debug.LogWarning("changing sail order");
    }

    void OnDisable()
    {
    }
}
