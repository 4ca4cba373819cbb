/*
 * Draws and manages link lines between race-editor points, where each point is an In or Out end
 * with its own drag handle. Holding the handle clears any existing link and draws a line to the
 * pointer. Releasing it links to an unlinked point of the opposite type under the pointer. The
 * side that calls Connect owns and draws the line, while the partner, reached through OnConnected,
 * only rotates its handle toward it. When siblings are allowed, linking clones a spare handle and
 * unlinking destroys one spare. A static array of every point in the scene is shared for hover and
 * interaction checks, and each frame Update settles drag state before drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using RaceEditor;

public class InOutPoint : MonoBehaviour
{
    public enum DirType
    {
        In,
        Out
    }

    public enum DragState
    {
        Idle,
        Handle
    }

    public DirType Type;

    /// <summary>
    /// Shared by every instance and refreshed whenever any point is enabled or disabled, so it can
    /// hold destroyed objects; the null checks below skip those.
    /// </summary>
    private static InOutPoint[] Cache = null;

    /// <summary>
    /// The other end of this link, set on both sides: Connect sets it here and OnConnected sets it
    /// on the partner.
    /// </summary>
    private InOutPoint m_connectedPoint;

    [SerializeField]
    private RuntimeHandle m_rootHandle;
    [SerializeField]
    private Camera m_camera;
    [SerializeField]
    private RectTransform m_rootRectTransform;
    [SerializeField]
    private RectTransform m_targetRectTransform;
    [SerializeField]
    private ButtonScaleOnMouse m_selfHandle;
    [SerializeField]
    private Image m_selfHandleIcon;
    [SerializeField]
    private RectTransform m_rotationContainerRectTransform;
    /// <summary>
    /// Local z rotation of the rotation container restored by _ResetRotation when the point is
    /// unlinked.
    /// </summary>
    [SerializeField]
    private float m_startRotation;

    [SerializeField]
    private RectTransform m_linesContainerTransform;
    [SerializeField]
    private GameObject m_linePrefab;
    /// <summary>
    /// Only the side that started the connection keeps a line object; the receiving side has
    /// m_canDrawLine false, so _CreateLine never builds one there.
    /// </summary>
    private GameObject m_lineGameObject;
    private RectTransform m_lineRectTranform;

    private DragState m_currentDragState;
    /// <summary>
    /// Pointer position in the lines container's local space while the handle is held, null
    /// otherwise; a null value on press marks the first frame of a drag.
    /// </summary>
    private Vector2? m_currentDragPointerPosition;

    private bool m_canDrawLine = true;
    [SerializeField]
    private bool m_canAddSiblings = true;
    /// <summary>
    /// Cached heading for Angle; NaN means it must be recomputed, which Disconnect forces.
    /// </summary>
    private float m_angle = Single.NaN;

    /// <summary>
    /// Returns the first unlinked cached point of the opposite type under the pointer, or null; with several
    /// overlapping, scene order decides.
    /// </summary>
    public static InOutPoint GetPotentialConnection(InOutPoint self)
    {

        // Fills the cache lazily if no point has been enabled yet.
        if (Cache == null)
        {
            InOutPoint[] points = FindObjectsOfType<InOutPoint>();
            Cache = points;
        }

        foreach (var point in Cache)
        {
            // Skipping the same type also skips self; hovered points already linked are never
            // offered again.
            if (point == null || point.Type == self.Type || !point.IsOver || point.ConnectedPoint != null)
            {
                continue;
            }
            return point;
        }
        return null;
    }

    public static bool IsInteractingWithOne
    {
        get
        {
            if (Cache == null)
            {
                // Same lazy fill as in GetPotentialConnection.
                InOutPoint[] points = FindObjectsOfType<InOutPoint>();
                Cache = points;
            }

            foreach (var point in Cache)
            {
                if (point == null || !point.IsInteracting)
                {
                    continue;
                }
                return true;
            }
            return false;
        }
    }

    public static bool IsOverOne
    {
        get
        {
            // Unlike the other two checks, this one searches the scene on every call instead of
            // reading the cache.
            InOutPoint[] points = FindObjectsOfType<InOutPoint>();
            foreach (var point in points)
            {
                if (point == null || !point.IsOver)
                {
                    continue;
                }
                return true;
            }
            return false;
        }
    }


    public float Angle
    {
        get
        {
            if (m_connectedPoint == null)
            {
                return float.NaN;
            }

            if (float.IsNaN(m_angle))
            {
                // Heading in the world XZ plane from the partner to this point, in degrees; In
                // subtracts 180 so both ends report the same value, e.g. Out at (10,0,0) and In at
                // the origin give 0 for the Out side and 180-180=0 for the In side.
                m_angle = (float)Mathf.Atan2(m_rootHandle.WorldPosition.z - m_connectedPoint.WorldPosition.z, m_rootHandle.WorldPosition.x - m_connectedPoint.WorldPosition.x) * Mathf.Rad2Deg;
                if (this.Type == DirType.In)
                {
                    m_angle -= 180f;
                }
            }
            return m_angle;
        }

        private set
        {
            m_angle = value;
        }
    }

    public bool IsInteracting
    {
        get
        {
            return m_currentDragState != DragState.Idle;
        }
    }

    public bool IsOver
    {
        get
        {
            // Hovering counts on either this point's own handle or the shared root handle.
            return (m_selfHandle.IsOver || m_rootHandle.IsOver);
        }
    }

    public RectTransform TargetRectTransform
    {
        get
        {
            return m_targetRectTransform;
        }
    }

    public RectTransform RootRectTransform
    {
        get
        {
            return m_rootRectTransform;
        }
    }

    public InOutPoint ConnectedPoint
    {
        get
        {
            return m_connectedPoint;
        }
    }

    public bool IsShown
    {
        set
        {
            // Write-only: it toggles only the handle button, not the line or the link.
            this.m_selfHandle.IsEnabled = value;
        }
    }

    public float RotationZ
    {
        get
        {
            // Read from localEulerAngles, so values come back in Unity's 0 to 360 range, which
            // _AdjustRotationFromSiblings relies on when it compares angles.
            return m_rotationContainerRectTransform.localEulerAngles.z;
        }
        set
        {
            Vector3 localEulerAngles = m_rotationContainerRectTransform.localEulerAngles;
            localEulerAngles.z = value;
            m_rotationContainerRectTransform.localEulerAngles = localEulerAngles;
        }
    }

    public bool IsFromStartLine
    {
        get
        {
            // Start-line points are recognised by the root handle's tag; _UpdateRotation uses this
            // to shrink their aiming offset.
            return m_rootHandle != null && m_rootHandle.tag == "RaceEditorStartLine";
        }
    }

    public Vector3 WorldPosition
    {
        get
        {
            return m_rootHandle.WorldPosition;
        }
    }

    public RuntimeHandle RootHandle
    {
        get
        {
            return m_rootHandle;
        }
    }

    private Vector2 _PointerLineRectPosition
    {
        get
        {
            Vector2 position = Input.mousePosition;
            // Mouse position in the lines container's local space; this is where the dragged line
            // ends.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_linesContainerTransform, position, m_camera, out position);
            return position;
        }
    }

    private Vector2 _PointerRootRectPosition
    {
        get
        {
            Vector2 position = Input.mousePosition;
            // Mouse position in the root rect's local space; this is what the handle aims at while
            // dragging.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_rootRectTransform, position, m_camera, out position);
            return position;
        }
    }

    private Vector2 _TargetRectPosition
    {
        get
        {
            Vector2 position;
            // This point's target rect projected to the screen and back into lines-container
            // space; every line starts here.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_linesContainerTransform, m_camera.WorldToScreenPoint(m_targetRectTransform.position), m_camera, out position);
            return position;
        }
    }

    private void Awake()
    {
        // Falls back to the nearest RuntimeHandle up the hierarchy when none is assigned.
        if (m_rootHandle == null)
        {
            m_rootHandle = GetComponentInParent<RuntimeHandle>();
        }

        m_angle = float.NaN;
        // Starts unlinked and idle, with no line and the start rotation.
        this.Reset();
    }

    private void OnEnable()
    {
        // Refreshing here lets clones made by AddSibling show up in hover checks straight away.
        Cache = FindObjectsOfType<InOutPoint>();
    }

    private void OnDisable()
    {
        // Disconnects first so the partner is not left pointing at a disabled point, then rebuilds
        // the cache without it.
        Clear();
        Cache = FindObjectsOfType<InOutPoint>();
    }

    private void Update()
    {
        // Drag state goes first so that a release frame connects before the line is drawn for that
        // frame.
        _UpdateDragState();
        _DrawLine();
    }

    public void Reset()
    {
        _UpdateAlpha();
        _ClearLine();
        m_connectedPoint = null;
        m_currentDragState = DragState.Idle;
        m_canDrawLine = true;
        _ResetRotation();
    }

    public void AddSibling()
    {
        if(m_canAddSiblings == false)
        {
            return;
        }

        // Clones the whole point under the same parent with local layout kept, then resets the
        // clone so it carries no link, line or drag state.
        GameObject newInput = Instantiate(this.gameObject);
        RectTransform newInputTransform = newInput.GetComponent<RectTransform>();

        newInputTransform.transform.SetParent(transform.parent, false);

        InOutPoint newInOutPoint = newInput.GetComponent<InOutPoint>();
        newInOutPoint.Reset();
    }

    public void RemoveSibling()
    {
        if (m_canAddSiblings == false)
        {
            return;
        }

        Transform parent = this.transform.parent;
        
        // Destroys at most one sibling: the first, in child order, of the same type that is not
        // this point and has no link.
        int nbChildren = parent == null ? 0 : parent.childCount;
              
        if (nbChildren == 0)
        {
            return;
        }

        for (int i = 0; i < nbChildren; i++)
        {
            InOutPoint child = parent.GetChild(i).GetComponent<InOutPoint>();
            if (child == null || child == this || child.Type != this.Type || child.ConnectedPoint != null)
            {
                continue;
            }
            GameObject.Destroy(child.gameObject);
            return;
        }
    }

    public bool Connect(InOutPoint point)
    {

        // Rejects null, same-type points, and links that _CheckSiblingConnection refuses, leaving
        // state untouched.
        if (point == null || point.Type == this.Type || !_CheckSiblingConnection(point))
        {
            return false;
        }

        // Makes sure this side may create the line that _DrawLine builds below.
        m_canDrawLine = true;

        m_connectedPoint = point;

        // The partner is marked first, so its m_canDrawLine turns false and it never builds a
        // second line for the same link.
        m_connectedPoint.OnConnected(this);

        // Drawing now, rather than in the next Update, creates m_lineGameObject so the leg line
        // can be fetched below.
        _DrawLine();
        AddSibling();
        _UpdateAlpha();


        RaceEditorLegLine legLine = m_lineGameObject.GetComponent<RaceEditorLegLine>();
        // Arguments always go in Out, In order, whichever side started the link.
        legLine.OnAdded(Type == DirType.In ? m_connectedPoint : this, Type == DirType.In ? this : m_connectedPoint);
        return true;
    }

    public bool OnConnected(InOutPoint point)
    {
        if (point == null || point.Type == this.Type)
        {
            return false;
        }

        // The receiving side never draws; it only turns its handle toward the partner's root.
        m_canDrawLine = false;
        m_connectedPoint = point;


        // Uses the partner's root rect world position, which UpdateRotation projects into this
        // point's root space.
        UpdateRotation(point.RootRectTransform.position);
        AddSibling();

        _UpdateAlpha();
        if (RaceEditorCourseLengthDisplay.Instance != null)
        {
            RaceEditorCourseLengthDisplay.Instance.Refresh();
        }
        return true;
    }

    public bool Disconnect(InOutPoint point = null)
    {
        // The angle cache is dropped even when the call ends up returning false.
        m_angle = Single.NaN;
        if (point == null)
        {
            point = m_connectedPoint;
        }

        // Only the current partner can be disconnected; with no argument and no link both sides
        // are null, so the call still clears the line and returns true.
        if (m_connectedPoint != point)
        {
            return false;
        }

        m_canDrawLine = true;
        _ClearLine();

        if (m_connectedPoint != null)
        {
            // A spare sibling is removed before the link is dropped, which keeps one free handle
            // per side.
            RemoveSibling();
            // OnDisconnected does not call back into Disconnect, so the two sides do not recurse.
            m_connectedPoint.OnDisconnected();
            m_connectedPoint = null;
            if (RaceEditorCourseLengthDisplay.Instance != null)
            {
                RaceEditorCourseLengthDisplay.Instance.Refresh();
            }
        }
        _UpdateAlpha();
        return true;
    }

    public void OnDisconnected()
    {
        _ClearLine();
        m_canDrawLine = true;
        if (m_connectedPoint != null)
        {
            RemoveSibling();
            m_connectedPoint = null;
        }
        _UpdateAlpha();
    }


    public void AddLegNumber(int number)
    {
        // Leg numbers start at 1, and only the side that owns the line can show one.
        if (number < 1)
        {
            return;
        }
        if (m_lineGameObject == null)
        {
            return;
        }

        RaceEditorLegLine legLine = m_lineGameObject.GetComponent<RaceEditorLegLine>();
        if (legLine == null)
        {
            return;
        }

        legLine.AddNumber(number);
    }

    public void UpdateRotation(Vector3 targetWorldPosition)
    {
        Vector2 targetRectPosition;
        // Projects the world point into the root rect's local space before aiming.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_rootRectTransform, m_camera.WorldToScreenPoint(targetWorldPosition), m_camera, out targetRectPosition);
        _UpdateRotation(targetRectPosition);
    }

    public void Clear(bool shouldResetRotation = false)
    {
        Disconnect();
        if (shouldResetRotation)
        {
            _ResetRotation();
        }

    }

    private void _UpdateDragState()
    {
        // While the handle is held, the first frame of a drag clears any existing link; every
        // frame then stores the pointer position for _DrawLine.
        if (m_selfHandle.IsDown)
        {
            if(!m_currentDragPointerPosition.HasValue)
            {
                Clear();
            }
            m_currentDragPointerPosition = _PointerLineRectPosition;
            m_currentDragState = DragState.Handle;
        }
        else
        {
            if (m_currentDragState == DragState.Handle)
            {
                // On release after a drag, tries the hovered point; Connect returns false for
                // null, so a drop on empty space leaves the point unlinked.
                Connect(GetPotentialConnection(this));
            }
            m_currentDragPointerPosition = null;
            m_currentDragState = DragState.Idle;

            // This runs on every idle frame while unlinked, which keeps the handle at its start
            // rotation.
            if (m_connectedPoint == null)
            {
                Clear(true);
            }

        }
    }

    private void _DrawLine()
    {
        if (m_currentDragState == DragState.Handle)
        {
            _UpdateRotation(_PointerRootRectPosition);

            // Set this same frame by _UpdateDragState, which runs first in Update.
            Vector2 to = m_currentDragPointerPosition.Value;
            Vector2 from = _TargetRectPosition;

            m_canDrawLine = true;
            _CreateLine();

            // The line sits at the midpoint with its width set to the distance; its z becomes 360
            // plus the direction angle, so from (0,0) to (0,100) gives 360+90, which is 90
            // degrees, and In subtracts a half turn.
            m_lineRectTranform.anchoredPosition = Vector2.Lerp(from, to, 0.5f);
            Vector3 eulerAngle = m_lineRectTranform.localEulerAngles;
            eulerAngle.z = 360f - (float)Mathf.Atan2(from.y - to.y, to.x - from.x) * Mathf.Rad2Deg;
            if (Type == DirType.In)
            {
                eulerAngle.z -= 180f;
            }
            m_lineRectTranform.localEulerAngles = eulerAngle;

            {
                Vector2 size = m_lineRectTranform.sizeDelta;
                size.x = Vector2.Distance(from, to);
                m_lineRectTranform.sizeDelta = size;
            }
        }
        else
        {

            if (m_connectedPoint != null)
            {
                Vector2 targetRectPosition;
                // Partner position in root-rect space, used to aim this handle.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_rootRectTransform, m_camera.WorldToScreenPoint(m_connectedPoint.transform.position), m_camera, out targetRectPosition);

                // No line and no permission to build one means this is the receiving side, so it
                // only aims its handle.
                if (!_CreateLine())
                {
                    if (m_connectedPoint != null)
                    {
                        _UpdateRotation(targetRectPosition);
                    }
                    return;
                }

                _UpdateRotation(targetRectPosition);

                // The variable is reused: it now holds the partner's target rect in
                // lines-container space, which is the end of the line.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_linesContainerTransform, m_camera.WorldToScreenPoint(m_connectedPoint.TargetRectTransform.position), m_camera, out targetRectPosition);

                Vector2 to = targetRectPosition;
                Vector2 from = _TargetRectPosition;

                m_lineRectTranform.anchoredPosition = Vector2.Lerp(from, to, 0.5f);
                Vector3 eulerAngle = m_lineRectTranform.localEulerAngles;
                eulerAngle.z = 360f - (float)Mathf.Atan2(from.y - to.y, to.x - from.x) * Mathf.Rad2Deg;
                if (Type == DirType.In)
                {
                    eulerAngle.z -= 180f;
                }
                m_lineRectTranform.localEulerAngles = eulerAngle;

                {
                    Vector2 size = m_lineRectTranform.sizeDelta;
                    size.x = Vector2.Distance(from, to);
                    m_lineRectTranform.sizeDelta = size;
                }


                // The line owner refreshes the Angle cache every frame so it follows moving
                // handles; the formula matches the Angle getter.
                m_angle = (float)Mathf.Atan2(m_rootHandle.WorldPosition.z - m_connectedPoint.WorldPosition.z, m_rootHandle.WorldPosition.x - m_connectedPoint.WorldPosition.x) * Mathf.Rad2Deg;
                if (this.Type == DirType.In)
                {
                    m_angle -= 180f;
                }
            }

        }
    }

    private bool _CreateLine()
    {
        // An existing line is reused; a new one is built only while drawing is allowed.
        if (m_lineGameObject == null)
        {
            if(!m_canDrawLine)
            {
                return false;
            }

            m_lineGameObject = Instantiate(m_linePrefab);
            m_lineGameObject.SetActive(true);
            // The line is parented under the shared lines container with its local layout kept, so
            // every line shares one coordinate space.
            m_lineGameObject.transform.SetParent(m_linesContainerTransform, false);
        }

        if (m_lineRectTranform==null)
        {
            m_lineRectTranform = m_lineGameObject.GetComponent<RectTransform>();
        }

        return true;
    }

    private void _ClearLine()
    {
        if(m_lineGameObject != null)
        {
            Destroy(m_lineGameObject);
        }
        // Clears both references even if the object was already gone, so _CreateLine builds a
        // fresh line next time.
        m_lineGameObject = null;
        m_lineRectTranform = null;
    }

    private void _ResetRotation()
    {
        Vector3 eulerRotation = m_rotationContainerRectTransform.localEulerAngles;
        eulerRotation.z = m_startRotation;
        m_rotationContainerRectTransform.localEulerAngles = eulerRotation;
        // Forced so it runs even while dragging, though it still returns early when the point is
        // unlinked.
        _AdjustRotationFromSiblings(true);
    }

    /// <summary>
    /// Aims the handle at the target, pushed 33 degrees one way (In negative), or 3.3 for start
    /// lines; once linked it then turns 66 the other way, so a target at (0,100) gives an Out
    /// handle 123 while unlinked and 90+33-66=57 while linked.
    /// </summary>
    private void _UpdateRotation(Vector2 targetRectPosition, float targetOffsetAngle = 33f, float defaultOffsetAngle = 66f)
    {
        if(IsFromStartLine)
        {
            targetOffsetAngle /= 10f;
        }
        Vector3 rotationEulerAngle = m_rotationContainerRectTransform.localEulerAngles;
        rotationEulerAngle.z = (float)Mathf.Atan2(targetRectPosition.y, targetRectPosition.x) * Mathf.Rad2Deg + (Type == DirType.In ? -targetOffsetAngle : targetOffsetAngle);

        m_rotationContainerRectTransform.localEulerAngles = rotationEulerAngle;

        if (m_connectedPoint == null)
        {
            _AdjustRotationFromSiblings();
            return;
        }

        if (Type == DirType.In)
        {
            rotationEulerAngle.z += defaultOffsetAngle;
        }
        else
        {
            rotationEulerAngle.z -= defaultOffsetAngle;
        }

        m_rotationContainerRectTransform.localEulerAngles = rotationEulerAngle;
        _AdjustRotationFromSiblings();
    }

    private void _AdjustRotationFromSiblings(bool shouldForce = false, float offsetAngle = 20f)
    {
        // Leaves handles alone while being dragged unless forced, and never nudges unlinked
        // handles.
        if ((!shouldForce && m_currentDragState != DragState.Idle) || m_connectedPoint == null)
        {
            return;
        }

        float zAngle = this.RotationZ;

        // A quarter turn from the handle, wrapped into (-180,180], picks the nudge direction; z=10
        // gives 100, so the nudge is +22 (20 times 1.1), while z=200 gives -70, so it is -22.
        float oppositeAngle = zAngle + 90f;
        while (oppositeAngle > 180f)
        {
            oppositeAngle = oppositeAngle - 360;
        }
        while (oppositeAngle <= -180f)
        {
            oppositeAngle = oppositeAngle + 360f;
        }
        float addOffsetAngle = (oppositeAngle < 0f ? -offsetAngle : offsetAngle) * 1.1f;
        List<float> siblingZAngles = new List<float>();

        Transform parent = this.transform.parent;


        if (parent == null)
        {
            return;
        }

        int nbChildren = parent.childCount;
        
        for (int i = 0; i < nbChildren; i++)
        {
            GameObject child;
            InOutPoint point;
            // Collects the rotations of every sibling point, of either type and whether linked or
            // not.
            if ((child = parent.GetChild(i).gameObject) == null || (point = child.GetComponent<InOutPoint>()) == null || point == this)
            {
                continue;
            }

            siblingZAngles.Add(point.RotationZ);
        }

        int limitAttempCount = 0;
        // With the default 20 degrees this allows 18 nudges, which bounds the loop when siblings
        // crowd every angle.
        int maxAttempCount = Mathf.FloorToInt(360f / Mathf.Abs(offsetAngle));

        float closeZAngle;
        while (limitAttempCount < maxAttempCount && !float.IsNaN(closeZAngle = _FindCloseAngleZValue(siblingZAngles, zAngle, offsetAngle)))
        {
            // Jumps just past the clashing sibling, e.g. z=10 beside a sibling at 15 moves to 37,
            // and the loop checks again.
            zAngle = closeZAngle + addOffsetAngle;
            limitAttempCount++;
        }

        this.RotationZ = zAngle;
    }

    private float _FindCloseAngleZValue(List<float> zValues, float zValue, float offsetAngle)
    {
        int nbValues = zValues.Count;
        float controlValue;
        for (int i = 0; i < nbValues; i++)
        {
            // Angles are compared as raw differences, and the first sibling in list order closer
            // than offsetAngle is returned.
            if (Mathf.Abs((controlValue = zValues[i]) - zValue) < offsetAngle)
            {
                return controlValue;
            }
        }

        return float.NaN;
    }

    private bool _CheckSiblingConnection(InOutPoint toPoint)
    {

        // Refuses a link when there is no parent or when both ends share one root.
        Transform parent = this.transform.parent;
        if (parent == null)
        {
            return false;
        }

        if (this.RootRectTransform == toPoint.RootRectTransform)
        {
            return false;
        }

        int nbChildren = parent.childCount;
        
        for (int i = 0; i < nbChildren; i++)
        {
            InOutPoint child = parent.GetChild(i).GetComponent<InOutPoint>();
            if (child == null || child == this || child.Type != this.Type || child.ConnectedPoint == null)
            {
                continue;
            }
            // Also refuses when another same-type sibling is already linked to the same target
            // root, so two objects can be joined by only one link in each direction.
            if (child.ConnectedPoint.RootRectTransform == toPoint.RootRectTransform)
            {
                return false;
            }
        }

        return true;
    }

    private void _UpdateAlpha()
    {
        Color handleColor = m_selfHandleIcon.color;
        // The icon is drawn at half opacity while linked and fully opaque while free.
        handleColor.a = m_connectedPoint == null ? 1f : 0.5f;
        m_selfHandleIcon.color = handleColor;
    }


}
