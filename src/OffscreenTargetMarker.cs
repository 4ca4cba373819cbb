/*
 * Places an edge-of-screen indicator for a target the camera cannot see, turning an arrow toward
 * it and printing its distance. Update first reparents the marker under the named UI root. It then
 * hides the marker while a GameplayManager reports a race state before Racing, or when a 5-unit
 * box around the target touches the view frustum. Otherwise the target's viewport position is
 * mapped into canvas space, and a 2D raycast from the origin toward it picks the marker position.
 * The visual root is shown at frame end unless the tracked transform has stayed still past
 * inactiveTimeout.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Position and direction of screen center offscreen indicator
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class OffscreenTargetMarker : MonoBehaviour
{
    [SerializeField]
    private string uiRootObjectName = "OffscreenTargetsRoot";
    [SerializeField]
    private GameObject visualRoot;
    [SerializeField]
    private RectTransform arrowRoot;
    [SerializeField]
    private TextMeshProUGUI distanceText;    
    [SerializeField]
    private LayerMask uiLayerMask;

    [SerializeField]
    private float inactiveTimeout = 1f;

    private RectTransform rootObjectForMarkers;
    private RectTransform rectTransform;
    private Canvas parentCanvas;
    private float inactiveTime;
    private Transform prevTragetTransform;

    [HideInInspector]
    public OffscreenTarget target;
    [SerializeField]
    private bool m_shouldColorizeTexts;
    [SerializeField]
    private Image[] colorizableParts;
    [SerializeField]
    private TextMeshProUGUI[] colorizableTexts;

    private Bounds targetBounds;
    private Camera m_camera;
    private Camera _Camera
    {
        get
        {
            if (m_camera == null || !m_camera.isActiveAndEnabled)
                m_camera = CameraUtils.GetCamera();

            return m_camera;
        }
    }
    private void Start()
    {
        if (visualRoot)
            visualRoot.SetActive(false);
        // Extents are 2.5 each way, so the marker counts as on screen as soon as any part of this
        // cube around the target enters the frustum, not only its pivot.
        targetBounds = new Bounds(Vector3.zero, 5f * Vector3.one);
    }

    /// <summary>
    /// With false, any pending end-of-frame activation is stopped and the visuals hide at once;
    /// with true, showing is deferred to _ActivateRootNextFrame.
    /// </summary>
    private void Hide(bool shouldActivateNextFrame = false)
    {
        if (visualRoot != null)
        {
            if (shouldActivateNextFrame == false)
            {
                StopAllCoroutines();
                visualRoot.SetActive(false);
            }
            else
                StartCoroutine(_ActivateRootNextFrame());
        }
    }

    private void Update()
    {
        // Searched by name each frame until found; if the root is still missing when rectTransform
        // is first cached, this method never reparents the marker.
        if (!rootObjectForMarkers)
        {
            GameObject root = GameObject.Find(uiRootObjectName);
            if (root)
                rootObjectForMarkers = root.GetComponent<RectTransform>();
        }
        if (rectTransform != null)
            rectTransform.localScale = Vector3.one;

        else
        {
            rectTransform = GetComponent<RectTransform>();
            if (rectTransform && rootObjectForMarkers)
                rectTransform.SetParent(rootObjectForMarkers);
        }

        rectTransform.localPosition = Vector3.zero;

        GameplayManager gameplayManager = GameplayManager.Instance;
        // Relies on enum ordering: every RaceStateIDs value declared before Racing hides the
        // marker.
        if (gameplayManager != null && gameplayManager.RaceState < AlvaRen.Common.Protocol.RaceStateIDs.Racing)
        {
            Hide();
            return;
        }

        if (parentCanvas == null && (parentCanvas = GetComponentInParent<Canvas>()) == null)
            return;

        Camera currentCamera = _Camera;
        if (currentCamera == null ||
            !target ||
            !visualRoot)
            return;

        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(currentCamera);

        Vector3 point = target.transform.position;

        targetBounds.center = point;

        // Cull if object is on screen.
        if (GeometryUtility.TestPlanesAABB(planes, targetBounds))
        {
            Hide();
            return;
        }

        Vector3 screenPoint = currentCamera.WorldToViewportPoint(point);


        RectTransform canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        float canvasWidth = canvasRectTransform.sizeDelta.x;
        float canvasHeight = canvasRectTransform.sizeDelta.y;

        float halfCanvasWidth = canvasWidth * 0.5f;
        float halfCanvasHeight = canvasHeight * 0.5f;

        // Half-diagonal of the canvas, used as the ray length so the ray can reach any corner from
        // the centre; 1920x1080 gives sqrt(960²+540²) ≈ 1101.5.
        float diagonalOfRectOfCurrentCanvas = Mathf.Sqrt(halfCanvasWidth * halfCanvasWidth + halfCanvasHeight * halfCanvasHeight);

        // Behind the camera the projection is mirrored, so x is flipped around 0.5 and y negated,
        // pushing the point below the viewport on the side where the target lies.
        if (screenPoint.z < 0)
        {
            screenPoint.x = 1f - screenPoint.x;
            screenPoint.y = -screenPoint.y; // render behind us
        }

        // Maps viewport [0,1] into canvas units centred on zero; viewport (0.75, 0.5) on a
        // 1920x1080 canvas gives (480, 0).
        Vector2 currentPositionOnScreen = new Vector2(screenPoint.x * canvasWidth - halfCanvasWidth,
                                                      screenPoint.y * canvasHeight - halfCanvasHeight);

        // Send raycast from screen center to point.
        RaycastHit2D hit = Physics2D.Raycast(Vector2.zero, currentPositionOnScreen, diagonalOfRectOfCurrentCanvas, uiLayerMask);
        // A ray that hits nothing reports a zero point, so this hides the marker when no collider
        // on uiLayerMask lies along the ray; a hit exactly on either axis is treated the same way.
        if (hit.point.x == 0f || hit.point.y == 0f)
        {
            Hide();
            return;
        }

        rectTransform.position = hit.point;


        rectTransform.localEulerAngles = Vector3.zero;
        Vector3 localPosition = rectTransform.localPosition;
        localPosition.z = 0f;
        rectTransform.localPosition = localPosition;
        if (arrowRoot != null)
            arrowRoot.localEulerAngles = new Vector3(0f, 0f, (Mathf.Atan2(rectTransform.anchoredPosition.normalized.y, rectTransform.anchoredPosition.normalized.x) - Mathf.Atan2(1f, 0f)) * Mathf.Rad2Deg);

        bool isActive = true;
        // The stored value is a Transform reference, so this compares live positions and
        // rotations, not a snapshot from an earlier frame.
        if (prevTragetTransform != null &&
            prevTragetTransform.position == target.transform.position &&
            prevTragetTransform.rotation == target.transform.rotation)
        {
            inactiveTime += Time.deltaTime;
            if (inactiveTime > inactiveTimeout)
                isActive = false;
        }
        else
        {
            prevTragetTransform = transform;
            inactiveTime = 0f;
        }
        Hide(isActive);

        UpdateColor();

        if (distanceText != null)
            distanceText.text = string.Format("{0}m", Mathf.FloorToInt(Vector3.Distance(point, currentCamera.transform.position)));
    }

    /// <summary>
    /// Images always take the target colour; texts take it only when m_shouldColorizeTexts is set
    /// and are white otherwise. target is read without a null check, so one must be assigned.
    /// </summary>
    public void UpdateColor()
    {
        Color color = target.Color;

        foreach (Image colorizablePart in colorizableParts)
        {
            colorizablePart.color = color;
        }

        if (m_shouldColorizeTexts == false)
            color = Color.white;

        foreach (TextMeshProUGUI colorizableText in colorizableTexts)
        {
            colorizableText.color = color;
        }
    }

    System.Collections.IEnumerator _ActivateRootNextFrame()
    {
        yield return new WaitForEndOfFrame();

        if (visualRoot != null)
            visualRoot.SetActive(true);
    }

    bool _LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        if (Mathf.Abs(planarFactor) < 0.0001f
                && crossVec1and2.sqrMagnitude > 0.0001f)        
        {
            float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }
        else
        {
            intersection = Vector3.zero;
            return false;
        }
    }
}
