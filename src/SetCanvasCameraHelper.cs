/*
 * Keeps this Canvas pointed at the camera found by a tag, in play mode and in the editor. It looks
 * up the camera on Awake and again after each scene load. While the canvas has no camera or its
 * camera is inactive, it retries every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Canvas))]
public class SetCanvasCameraHelper : MonoBehaviour
{
    [SerializeField] private string cameraTag;
    private Canvas canvas;

    public Camera CurrentCamera
    {
        get
        {
            if (canvas == null)
                return null;

            return canvas.worldCamera;
        }
    }

    // Use this for initialization
    void Awake()
    {
        canvas = GetComponent<Canvas>();
        SetCamera();
        // The scene-load subscription is made only if GameManager exists at Awake, and it is
        // removed in OnDestroy.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SceneController.OnSceneLoaded += SetCamera;
        }
    }

    private void Update()
    {
        if (canvas.worldCamera == null || canvas.worldCamera.isActiveAndEnabled == false)
        {
            SetCamera();
        }
    }

    private void SetCamera()
    {
        var camera = CameraUtils.GetCamera(cameraTag);
        // If the lookup finds nothing, the previous camera is kept, so Update keeps retrying while
        // that camera is missing or inactive.
        if (camera != null)
        {
            canvas.worldCamera = camera;
        }
    }

    private void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.SceneController.OnSceneLoaded -= SetCamera;
        }
    }
}
