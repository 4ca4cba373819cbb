namespace AlvaRen
{
    using UnityEngine;

    /// <summary>
    /// Marker component used only to group objects.
    /// </summary>
    public class DebugPanel : MonoBehaviour
    {
        // Do not delete!
        // This script was left intentionally blank, it is a marker to help us group our components.
    }
}
