/*
 * Each LateUpdate gives the object the same rotation as a camera. When the current camera is
 * missing, inactive or disabled, _SetCamera picks another and its transform is cached.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FaceCamera : MonoBehaviour
{
    [SerializeField] Camera m_targetCamera;
    [SerializeField] List<string> m_excludeCameraTags = new List<string>();
    [SerializeField] string m_preferredTagCamera = null;

    Transform m_selfTransform;
    Transform m_targetCameraTransform;

    void Awake()
    {
        m_selfTransform = transform;

        // && binds tighter than ||, so the search runs only when no active, enabled camera was
        // assigned. If the search fails, LateUpdate retries.
        if (m_targetCamera != null && m_targetCamera.isActiveAndEnabled || _SetCamera())
        {
            m_targetCameraTransform = m_targetCamera.transform;
        }
    }

    void LateUpdate()
    {
        if (m_targetCamera == null || !m_targetCamera.isActiveAndEnabled)
        {
            if (!_SetCamera())
            {
                return;
            }
            m_targetCameraTransform = m_targetCamera.transform;
        }

        // This looks at a point one unit along the camera's forward, using the camera's up. The
        // object gets exactly the camera's rotation rather than turning toward the camera's
        // position.
        m_selfTransform.LookAt(m_selfTransform.position + m_targetCameraTransform.rotation * Vector3.forward,
                m_targetCameraTransform.rotation * Vector3.up);
    }

    /// <summary>
    /// The tagged camera from CameraUtils.GetCamera is tried first, then Camera.main, then the
    /// first active, enabled camera whose tag is not in m_excludeCameraTags. The exclusion list
    /// applies only to that last scan.
    /// </summary>
    bool _SetCamera()
    {
        if ((m_targetCamera = CameraUtils.GetCamera(m_preferredTagCamera)) != null)
        {
            return true;
        }

        if ((m_targetCamera = Camera.main) != null)
        {
            return true;
        }

        if (m_targetCamera == null)
        {
            var cameras = FindObjectsOfType<Camera>();
            var camCount = cameras != null ? cameras.Length : 0;

            for (int i = 0; i < camCount; ++i)
            {
                var cam = cameras[i];
                if (cam == null || !cam.isActiveAndEnabled || m_excludeCameraTags.Contains(cam.tag))
                {
                    continue;
                }

                m_targetCamera = cam;
                return true;
            }
        }

        return false;
    }
}
