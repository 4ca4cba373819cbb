/*
 * Lets the user drag and rotate the boat start marker on a UI map. Its world position and rotation
 * live in statics shared by all instances, and OverrideBoatStart turns them into a start heading
 * and a 2D position. Each frame, Update projects the stored world position onto the UI, applies
 * any handle drag and writes it back to world space, clamps it inside the basin, and then handles
 * rotation. LateUpdate afterwards redraws the distance line to the start line object. Everything
 * that touches the transforms relies on _Init, which _UpdateScreenPosition calls first.
 */
using UnityEngine;
using TMPro;

public class RaceEditorStartPoint : Singleton<RaceEditorStartPoint> {
	public static StateTutoLoading.OverrideBoatStart OverrideBoatStart {
		get {
			var start = new StateTutoLoading.OverrideBoatStart ();
			// The heading is the negated rotation wrapped into [0, 360); for example, a rotation
			// of 30 gives -30, which wraps to 330.
			var heading = -_RotationY;
			for (; heading >= 360f; heading -= 360f) {
			}
			for (; heading < 0f; heading += 360f) {
			}
			start.Heading = heading;
			start.Position.x = _WorldPosition.x;
			// The ground plane's z becomes the 2D y.
			start.Position.y = _WorldPosition.z;
			return start;
		}
	}

	[SerializeField] ButtonScaleOnMouse m_iconHandle;
	[SerializeField] ButtonScaleOnMouse m_XHandle;
	[SerializeField] ButtonScaleOnMouse m_ZHandle;
	[SerializeField] ButtonScaleOnMouse m_rotationHandle;
	[SerializeField] RectTransform m_rotationContainer;
	[SerializeField] Camera m_camera;

	[SerializeField] RectTransform m_distanceLineTransform;
	[SerializeField] TextMeshProUGUI m_distanceLabel;

	MoveState m_currentMoveState = MoveState.Idle;
	RotateState m_currentRotateState = RotateState.Idle;

	/// <summary>
	/// The pointer-to-icon offset is captured on the first frame of a drag, so the icon moves with
	/// the pointer instead of snapping its pivot under it.
	/// </summary>
	Vector2? m_offsetNullable;
	protected float? m_offsetRotationZNullable;

	RectTransform m_rectTransform;
	RectTransform m_parentRectTransform;
	bool m_isInit = false;

	/// <summary>
	/// Static so the placement survives this object being disabled or recreated. _InitRotation
	/// reapplies the stored rotation to the visuals.
	/// </summary>
	static Vector3 _WorldPosition = Vector3.zero;
	static float _RotationY = 0f;

	public bool IsOver { get {

			return m_iconHandle.IsOver || m_XHandle.IsOver || m_ZHandle.IsOver || m_rotationHandle.IsOver;
		} }
	public bool IsInteracting { get {

			return m_currentMoveState != MoveState.Idle || m_currentRotateState != RotateState.Idle;
		} }
    private Vector2 _PointerRectPosition { get
        {
            var mousePos = (Vector2)Input.mousePosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, mousePos, m_camera, out mousePos);
            return mousePos;
        } }

    public enum MoveState
	{
		Idle,
		XHandle,
		ZHandle,
		FreeHandle
	}
	public enum RotateState
	{
		Idle,
		Handle
	}

	private void OnEnable()
	{
		// Running Update first also runs _Init, which _UpdateDistanceLine needs before it reads
		// the transforms.
		Update();
        _UpdateDistanceLine();
    }

    void Update ()
	{
		_UpdateScreenPosition ();
		var screenPos = _UpdateMoveState();
		if (screenPos != null)
		{
				SetNewScreenPosition(screenPos.Value);
		}
		// After a clamp, the icon is projected again so it shows the corrected position in this
		// same frame.
		if (_CheckBounds ()) {
			_UpdateScreenPosition ();
		}
		_UpdateRotateState ();
    }

    private void LateUpdate()
    {
        _UpdateDistanceLine();
    }

    private bool _CheckBounds()
    {
        RaceEditorBasinOutline basin = Singleton<RaceEditorBasinOutline>.Instance;
        if (basin == null)
        { return false; }

        // A coordinate within 1 m of an edge, or past it, snaps to 2 m inside; for example, with
        // size 50, x = 49.5 becomes 48 and x = 0.5 becomes 2.
        float size = basin.SizeMeter, pad = 1f;

        bool wasOut = false;
        if (_WorldPosition.x > size - pad)
        {
            _WorldPosition.x = size - 2f;
            wasOut = true;
        }
        else if (_WorldPosition.x < pad)
        {
            _WorldPosition.x = 2f;
            wasOut = true;
        }
        if (_WorldPosition.z > size - pad)
        {
            _WorldPosition.z = size - 2f;
            wasOut = true;
        }
        else if (_WorldPosition.z < pad)
        {
            _WorldPosition.z = 2f;
            wasOut = true;
        }

        if (wasOut)
        {
            // Clearing the offset makes a drag that continues recapture it from the snapped
            // position on the next frame.
            m_offsetNullable = null;
            return true;
        }

        return false;
    }

    private void _UpdateDistanceLine()
    {
        var otherGo = RaceEditor.AddButtons.StartLineGameObject;
        if (otherGo == null)
        {
            m_distanceLineTransform.gameObject.SetActive(false);
            return;
        }
        m_distanceLineTransform.gameObject.SetActive(true);

        var pos1 = m_rectTransform.position;
        var pos2 = otherGo.transform.position;
        var dist = Vector3.Distance(pos1, pos2);
        // The label shows the world distance, while the line length uses the screen-space distance
        // so it spans both markers on screen.
        m_distanceLabel.text = string.Format("{0}m", dist.ToString("0.00"));

        var screen1 = RectTransformUtility.WorldToScreenPoint(m_camera, pos1);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, screen1, m_camera, out screen1);

        var screen2 = RectTransformUtility.WorldToScreenPoint(m_camera, pos2);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, screen2, m_camera, out screen2);

        var size = m_distanceLineTransform.sizeDelta;
        size.y = Vector2.Distance(screen1, screen2);
        m_distanceLineTransform.sizeDelta = size;

        var euler = m_distanceLineTransform.localEulerAngles;
        // The angle comes from the x/z offset in world space, plus 90 degrees because the line's
        // length runs along its local y.
        euler.z = Mathf.Atan2(pos1.z - pos2.z, pos1.x - pos2.x) * Mathf.Rad2Deg + 90f;
        m_distanceLineTransform.localEulerAngles = euler;
    }

    private void _UpdateScreenPosition()
    {
	    _Init ();
        var screenPos = RectTransformUtility.WorldToScreenPoint(m_camera, _WorldPosition);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, screenPos, m_camera, out screenPos);
        m_rectTransform.localPosition = screenPos;
    }

    public void SetNewScreenPosition(Vector2 screenPos)
    {
        m_rectTransform.anchoredPosition = screenPos;
        _WorldPosition = m_parentRectTransform.TransformPoint(screenPos);
    }

	private void _Init()
	{
	    // Runs only once, from whichever of OnEnable or Update reaches it first.
	    if (m_isInit) return;

	    m_rectTransform = GetComponent<RectTransform>();
	    m_parentRectTransform = transform.parent.GetComponent<RectTransform>();
	    if (m_camera == null)
	    { m_camera = Camera.main; }

	    _InitRotation();
	    m_isInit = true;
	}

	private void _InitRotation()
	{
	    var euler = m_rotationContainer.localEulerAngles;
	    euler.z = _RotationY;
	    m_rotationContainer.localEulerAngles = euler;
	    // The rotation handle gets the opposite angle so it stays upright inside the rotated
	    // container.
	    euler.z = -euler.z;
	    m_rotationHandle.transform.localEulerAngles = euler;
	}

    private Vector2? _UpdateMoveState()
	{
	    var mousePos = _PointerRectPosition;

	    // Handles are checked in priority order (free move, then X, then Z), and only the first
	    // one held applies.
	    if (m_iconHandle.IsDown)
	    {
	        m_currentMoveState = MoveState.FreeHandle;
	        if (!m_offsetNullable.HasValue)
	        { m_offsetNullable = mousePos - m_rectTransform.anchoredPosition; }
	        return mousePos - m_offsetNullable.Value;
	    }
	    if (m_XHandle.IsDown)
	    {
	        m_currentMoveState = MoveState.XHandle;
	        if (!m_offsetNullable.HasValue)
	        { m_offsetNullable = mousePos - m_rectTransform.anchoredPosition; }
	        // The X handle keeps the current y and the Z handle below keeps the current x, so each
	        // handle moves along one axis.
	        return new Vector2(mousePos.x - m_offsetNullable.Value.x, m_rectTransform.anchoredPosition.y);
	    }
	    if (m_ZHandle.IsDown)
	    {
	        m_currentMoveState = MoveState.ZHandle;
	        if (!m_offsetNullable.HasValue)
	        { m_offsetNullable = mousePos - m_rectTransform.anchoredPosition; }
	        return new Vector2(m_rectTransform.anchoredPosition.x, mousePos.y - m_offsetNullable.Value.y);
	    }

	    // With no handle held, the offset is dropped so the next drag captures a new one.
	    m_offsetNullable = null;
	    m_currentMoveState = MoveState.Idle;
	    return null;
	}

	protected void _UpdateRotateState()
	{
	    if (m_rotationHandle.IsDown)
	    {
	        m_currentRotateState = RotateState.Handle;

	        var euler = m_rotationContainer.localEulerAngles;
	        // This is the pointer angle around the marker. On the first frame of a drag, its
	        // difference from the current rotation is stored, wrapped to (-180, 180], and the
	        // rotation is left unchanged.
	        var direction = _PointerRectPosition - m_rectTransform.anchoredPosition - Vector2.right;
	        var z = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
	        if (!m_offsetRotationZNullable.HasValue)
	        {
	            z -= euler.z;
	            if (z > 180f) z -= 360f;
	            else if (z <= -180f) z += 360f;
	            m_offsetRotationZNullable = z;
	            z = euler.z;
	        }
	        else
	        {
	            // Later frames subtract the stored difference; for example, rotation 30 with the
	            // pointer at 100 stores 70, so moving the pointer to 130 sets 60.
	            z -= m_offsetRotationZNullable.Value;
	            if (z > 180f) z -= 360f;
	            else if (z <= -180f) z += 360f;
	            euler.z = z;
	        }

	        m_rotationContainer.localEulerAngles = euler;
	        // Written back to the static so that OverrideBoatStart and later instances see it.
	        _RotationY = euler.z;
	        euler.z = -euler.z;
	        m_rotationHandle.transform.localEulerAngles = euler;

	    }
	    else
	    {
	        m_currentRotateState = RotateState.Idle;
	        m_offsetRotationZNullable = null;
	    }
	}
}
