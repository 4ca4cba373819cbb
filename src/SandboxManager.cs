/*
 * Deactivates its own GameObject as soon as it first wakes.
 */
using UnityEngine;

public class SandboxManager : MonoBehaviour
{
    
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
