/*
 * Gives subclasses a Camera property that fetches the required Camera component on first use and
 * caches it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraHelper : MonoBehaviour
{

    private Camera myCamera;
    protected Camera Camera
    {
        get
        {
            if (myCamera == null)
            {
                myCamera = GetComponent<Camera>();
            }
            return myCamera;
        }
    }
}
