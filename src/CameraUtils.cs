/*
 * Finds a camera to use by trying, in order, a camera on the object with the given tag, then
 * Camera.main, then each camera found in the scene. It returns the first one that is active and
 * enabled, or null when none qualifies.
 */
using UnityEngine;

public class CameraUtils
{
    public static Camera GetCamera(string preferedCameraTag = null)
    {
        // PREFERED TAG
        Camera camera = _GetCameraByTag(preferedCameraTag);
        // The tag lookup never checks whether the camera is enabled, so a disabled tagged camera
        // falls through to Camera.main.
        if (camera != null && camera.isActiveAndEnabled)
        {
            return camera;
        }

        // MAIN
        camera = Camera.main;
        if (camera != null && camera.isActiveAndEnabled)
        {
            return camera;
        }

        // FIRST ON SCENE
        Camera[] sceneCameras = Object.FindObjectsOfType<Camera>();
        int numSceneCameras = (sceneCameras == null) ? 0 : sceneCameras.Length;
        for (int i = 0; i < numSceneCameras; ++i)
        {
            camera = sceneCameras[i];
            if (camera != null && camera.isActiveAndEnabled)
            {
                return camera;
            }
        }

        return null;
    }

    private static Camera _GetCameraByTag(string cameraTag)
    {
        // A null or empty tag skips the search and yields null.
        if (!string.IsNullOrEmpty(cameraTag))
        {
            GameObject cameraObj = GameObject.FindGameObjectWithTag(cameraTag);
            if (cameraObj != null)
            {
                Camera camera = cameraObj.GetComponent<Camera>();
                if (camera != null)
                {
                    return camera;
                }
            }
        }

        return null;
    }
}
