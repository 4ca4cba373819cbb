/*
 * Hides and restores all UI rendering on a key event by setting the UI camera's culling mask to
 * zero or back to the mask it had at Start. If no object tagged UICamera exists at Start, the key
 * still flips isVisible but nothing changes on screen.
 */
using UnityEngine;

/// <summary>
/// A simple tool to hide/Show the UI easily for spectators
/// </summary>
public class SpectatorMode : MonoBehaviour
{
    private Camera UICamera;

    [SerializeField] private KeyEvent toggleUI = new KeyEvent();

    bool isVisible = true;
    /// <summary>
    /// Captured once in Start; every restore writes this value back.
    /// </summary>
    int defaultCullingMask;

    private void Start()
    {
        if (GameObject.FindWithTag("UICamera") != null)
        {
            UICamera = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
            defaultCullingMask = UICamera.cullingMask;
        }
    }

    private void Update()
    {
        if (toggleUI.IsCurrentEvent())
        {
            ToggleUI();
        }
    }

    void ToggleUI()
    {
        isVisible = !isVisible;
        if (UICamera != null)
        {
            UICamera.cullingMask = isVisible ? defaultCullingMask : 0;
        }
    }
}
