using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Runtime handle that require be primary instanciate with Prefab.
/// </summary>
public class RuntimeHandle : MonoBehaviour
{
	[SerializeField]
	protected ButtonScaleOnMouse m_iconHandle = null;
	[SerializeField]
	protected ButtonScaleOnMouse m_XHandle = null;
	[SerializeField]
	protected ButtonScaleOnMouse m_ZHandle = null;
	[SerializeField]
	protected Camera m_camera = null;
	[SerializeField]
	protected Image m_selectionImage = null;
	[SerializeField]
	protected TMP_InputField m_positionXInputField = null;
	[SerializeField]
	protected TMP_InputField m_positionZInputfield = null;
	[SerializeField]
	protected Button m_validationButton = null;
	[SerializeField]
	protected Button m_deleteButton = null;
	protected SpriteSwapButton m_validationButtonSwap = null;
	protected SpriteSwapButton m_deleteButtonSwap = null;
	[SerializeField]
	protected GameObject m_labelsContainer = null;
	[SerializeField]
	protected GameObject[] m_toolsContainers = null;
	[SerializeField]
	private RectTransform m_inOutPointsContainer = null;
	[SerializeField]
	protected RectTransform m_labelsAnchor = null;
	[SerializeField]
	protected GameObject m_labelsArrow = null;
	[SerializeField]
	protected RectTransform[] m_alwaysOnTopRectTransforms = null;

	protected MoveState		m_currentMoveState			= MoveState.Idle;
	protected Vector2?		m_offsetNullable			= null;
	protected Vector2?		m_startDragPositionNullable	= null;
	protected RectTransform m_rectTransform				= null;
	protected RectTransform m_parentRectTransform		= null;
	protected Transform		m_cameraTransform			= null;
	protected bool			m_isSelected				= false;
	protected bool			m_isInit					= false;
	protected Vector3 		m_worldPosition				= Vector3.zero;

	private static RuntimeHandle[] Cache=null;



	public static void RemoveAll()
	{
		// The array is found once and reused until OnEnable or OnDisable rebuilds it; handles
		// destroyed since then remain as null entries, so every loop over it skips them.
		var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
		foreach (var handle in arr) 
		{
			if (handle == null)
				continue;

			handle.Delete();
		}
	}

	public static RuntimeHandle GetAtPosition(Vector2 worldPosition)
	{
		var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
		foreach (var handle in arr)
		{
			// Positions are matched by comparing their two-decimal text, so 1.004 and 1.001 both
			// read "1.00" and count as equal. The Vector2's y is compared against the handle's
			// world z.
			if	(	handle != null 
					&& (
						handle.WorldPosition.x.ToString("0.00") == worldPosition.x.ToString("0.00")
					&&	handle.WorldPosition.z.ToString("0.00") == worldPosition.y.ToString("0.00")
					)
				)

			{
				// When several handles round to the same position, the first one in the cached
				// array wins.
				return handle;
			}
		}

		return null;
	}

	public static bool IsInteractingWithOne
	{
		get
		{
			var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
			foreach (var handle in arr)
			{
				// A focused coordinate field counts as interaction, so typing into a field blocks
				// other editor input just as dragging does.
				if (handle != null && (handle.IsInteracting || handle.IsOnInput))
				{
					return true;
				}
			}

			return false;
		}
	}

	public static bool IsOverOne
	{
		get
		{
			var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
			foreach (var handle in arr)
			{
				if (handle != null && handle.IsOver)
					return true;
			}

			return false;
		}
	}

	public static void UpdateAll()
	{
		var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
		foreach (var handle in arr)
		{
			if (handle == null)
				continue;

			handle.UpdateAllScreen();
		}
	}

	public static void DeselectAllBut(RuntimeHandle selectedHandle)
	{
		var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
		foreach (var handle in arr)
		{
			if (handle != null && handle != selectedHandle)
			{
				handle.IsSelected = false;
			}
		}
	}

	public static void DeselectAll()
	{
		var arr = Cache != null ? Cache : Cache = GameObject.FindObjectsOfType<RuntimeHandle>();
		foreach (var handle in arr)
		{
			if (handle == null)
				continue;

			handle.IsSelected = false;
		}
	}



	public Vector3 WorldPosition
	{
		get
		{
			return m_worldPosition;
		}
		set
		{
			m_worldPosition = value;
			UpdateAllScreenFromWorldData();
		}
	}

	/// <summary>
	/// Tells if the mouse is over the Runtime Handle.
	/// </summary>
	public virtual bool IsOver
	{
		get
		{
			return m_iconHandle.IsOver;
		}
	}

	/// <summary>
	/// Tells if Runtime Handle is selected and mouse is interacting.
	/// </summary>
	public virtual bool IsInteracting
	{
		get
		{
			if (m_currentMoveState != MoveState.Idle)
				return true;

			if (m_validationButtonSwap != null && m_validationButtonSwap.IsDown)
				return true;

			if (m_deleteButtonSwap != null && m_deleteButtonSwap.IsDown)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Tells if one of the position input fields is focused.
	/// </summary>
	public virtual bool IsOnInput
	{
		get
		{
			if (m_positionZInputfield != null && m_positionZInputfield.isFocused)
				return true;

			if (m_positionXInputField != null && m_positionXInputField.isFocused)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Get or set if the Runtime Handle is selected.
	/// </summary>
	public virtual bool IsSelected
	{
		get
		{
			return m_isSelected;
		}
		set
		{
			// Init must run before the selection image, labels and rect transform are used,
			// because the setter can be reached from OnEnable before Start.
			_Init();

			m_isSelected = value;

			m_selectionImage.enabled = value;
			m_labelsContainer.SetActive(value);

			if (m_toolsContainers != null)
			{
				int toolsCount = m_toolsContainers.Length;
				GameObject toolsGO;
				for (int i = 0; i < toolsCount; i++)
				{
					if (null == (toolsGO = m_toolsContainers[i]))
						continue;

					toolsGO.SetActive(value);
				}
			}
			if (value)
			{
				// Only one handle stays selected; selecting this one clears the rest, and
				// SetAsLastSibling draws it above its siblings.
				DeselectAllBut(this);
				m_rectTransform.SetAsLastSibling();
			}

			if (m_alwaysOnTopRectTransforms != null)
			{
				var alwaysOnTopRectTransformsCount = m_alwaysOnTopRectTransforms.Length;
				RectTransform rectTransform;
				for (int i = 0; i < alwaysOnTopRectTransformsCount; i++)
				{
					var texts = m_alwaysOnTopRectTransforms[i];
					// Only elements sharing this handle's parent are reordered, because sibling
					// order has no effect across different parents.
					if (texts == null || texts.parent != m_rectTransform.parent)
						continue;

					rectTransform = texts;
					rectTransform.SetAsLastSibling();
				}
			}

			//We show the inout points only if the handle is not selected
			int currentChildCount = m_inOutPointsContainer.childCount;
			InOutPoint point ;

			for (var i = 0; i < currentChildCount; i++)
			{
				if (null == (point = m_inOutPointsContainer.GetChild(i).GetComponent<InOutPoint>()))
					continue;

				point.IsShown = !value;
			}
		}
	}

	/// <summary>
	/// Get the available in point to connect that node.
	/// </summary>
	public InOutPoint AvailableInPoint
	{
		get
		{
			int currentChildCount = m_inOutPointsContainer.childCount;
			InOutPoint point ;

			// Returns the first unconnected In point in child order, or null when every In point
			// is already linked.
			for (var i = 0; i < currentChildCount; i++)
			{
				if (null == (point = m_inOutPointsContainer.GetChild(i).GetComponent<InOutPoint>()))
					continue;
				
				if (point.Type != InOutPoint.DirType.In)
					continue;

				if (point.ConnectedPoint != null)
					continue;

				return point;
			}

			return null;
		}
	}

	/// <summary>
	/// Get the available out point to connect that node.
	/// </summary>
	public InOutPoint AvailableOutPoint
	{
		get
		{
			int currentChildCount = m_inOutPointsContainer.childCount;
			InOutPoint point ;

			for (var i = 0; i < currentChildCount; i++)
			{
				if (null == (point = m_inOutPointsContainer.GetChild(i).GetComponent<InOutPoint>()))
					continue;
				
				if (point.Type != InOutPoint.DirType.Out)
					continue;

				if (point.ConnectedPoint != null)
					continue;

				return point;
			}

			return null;
		}
	}

	/// <summary>
	/// Pointer rect position in the parent rect transform space.
	/// </summary>
	protected Vector2 _PointerRectPosition
	{
		get
		{
			var pos = (Vector2)Input.mousePosition;
			// The mouse position is converted into the parent's local space, so it matches
			// anchoredPosition values. The same vector serves as both input and output.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, pos, m_camera, out pos);
			return pos;
		}
	}




	private void Start()
	{
		_Init();

		m_iconHandle.AddClickListener(_OnClick);
	}

	private void OnDestroy()
	{
		Destroy(m_labelsContainer);
	}

	protected virtual void OnEnable()
	{
		// Re-applies the stored selection so images, labels, tools and in/out points agree with it
		// after being disabled.
		IsSelected = m_isSelected;

		_Init();

		SetNewScreenPosition(m_rectTransform.anchoredPosition);
		// The cache is rebuilt on every enable or disable because FindObjectsOfType only returns
		// active objects.
		Cache = FindObjectsOfType<RuntimeHandle>();
	}

	protected virtual void OnDisable()
	{
		IsSelected = false;
		m_startDragPositionNullable = null;
		m_offsetNullable = null;
		m_currentMoveState = MoveState.Idle;
		Cache = FindObjectsOfType<RuntimeHandle>();
	}

	protected virtual void Update()
	{
		// The screen position is resynced from the world position before drag input is applied, so
		// a drag result made this frame wins.
		UpdateAllScreen();

		_CheckInputs();

		//We update move state and check if we move the icon on this frame.
		Vector2? moveNullable;
		if (null != (moveNullable = _UpdateMoveState()))
		{
			//We set the new anchored position.
			SetNewScreenPosition(moveNullable.Value);
		}
	}

	/// <summary>
	/// Skips the query point itself and points of the same direction. A point already linked to the
	/// query's handle takes priority. Otherwise the last free point in child order is returned, or
	/// null.
	/// </summary>
	public InOutPoint GetPointForConnection(InOutPoint connectionInOutPoint)
	{
		int currentChildCount = m_inOutPointsContainer.childCount;
		InOutPoint point;
		InOutPoint freePoint = null;

		for (var i = 0; i < currentChildCount; i++)
		{
			if (null == (point = m_inOutPointsContainer.GetChild(i).GetComponent<InOutPoint>()))
				continue;

			if (point == connectionInOutPoint || point.Type == connectionInOutPoint.Type)
				continue;

			if (point.ConnectedPoint == null)
			{
				freePoint = point;
				continue;
			}

			if (point.ConnectedPoint.RootHandle == connectionInOutPoint.RootHandle)
				return point;
		}

		return freePoint;
	}

	/// <summary>
	/// Toggling the selectio of the runtime handle.
	/// </summary>
	public void ToggleSelection()
	{
		IsSelected = !m_isSelected;
	}

	/// <summary>
	/// Update the Anchored Position from the world position.
	/// </summary>
	public virtual void UpdateAllScreen()
	{
		UpdateScreenPosition();
	}

	/// <summary>
	/// Update the Anchored Position from the world position.
	/// </summary>
	public void UpdateScreenPosition()
	{
		_Init();

		// World to screen to parent-local space; this keeps the handle over its world point as the
		// camera moves.
		Vector2 pos = RectTransformUtility.WorldToScreenPoint(m_camera, m_worldPosition);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, pos, m_camera, out pos);

		(transform).localPosition = (Vector3)pos;
	}

	/// <summary>
	/// Update sreen position from world data.
	/// </summary>
	public virtual void UpdateAllScreenFromWorldData()
	{
		// The world y is pinned to the canvas height, so only x and z come from the data.
		var y = GetComponentInParent<Canvas>().transform.position.y;
		m_worldPosition.y=y;
		transform.position = m_worldPosition;

		m_positionXInputField.text = m_worldPosition.x.ToString("0.00");
		m_positionZInputfield.text = m_worldPosition.z.ToString("0.00");
	}

	/// <summary>
	/// Set new anchored position on screen.
	/// </summary>
	public virtual void SetNewScreenPosition(Vector2 screenPos)
	{
		//Changing directly the anchored position of Runtime Handle, so it will be placed on the screen.
		m_rectTransform.anchoredPosition = screenPos;

		//We get world position from RectTransfom position.
		m_worldPosition = m_parentRectTransform.TransformPoint(screenPos);

		if (m_positionXInputField != null)
		{
			m_positionXInputField.text = m_worldPosition.x.ToString("0.00");
		}

		if (m_positionZInputfield != null)
		{
			m_positionZInputfield.text = m_worldPosition.z.ToString("0.00");
		}

		//We modified the world position of that Runtime Handle.

		if (Singleton<RaceEditorCourseLengthDisplay>.Instance != null)
		{
			// Every screen move changes the course, so the displayed length is refreshed each
			// time.
			Singleton<RaceEditorCourseLengthDisplay>.Instance.Refresh();
		}
	}

	/// <summary>
	/// Destroying the runtime handle and all related connections.
	/// </summary>
	public void Delete()
	{
		// Removing the start line tells the add buttons first, before the object is destroyed.
		if (tag == "RaceEditorStartLine")
		{
			var addButons = Singleton<RaceEditor.AddButtons>.Instance;
			if (addButons != null)
				addButons.OnStartLineRemoval();
		}
		// The handle is destroyed immediately, not at frame end, so searches done straight
		// afterwards no longer find it; the cache still holds a null entry.
		DestroyImmediate(gameObject);
	}

	/// <summary>
	/// Init this the first time this Runtime Handle is called, making right connetion to objects, etc...
	/// </summary>
	protected void _Init()
	{
		if (m_isInit)
			return;

		_DoInit();

		m_isInit = true;
	}

	/// <summary>
	/// Do the real init.
	/// </summary>
	protected virtual void _DoInit()
	{
		m_rectTransform = GetComponent<RectTransform>();
		// Requires a parent with a RectTransform; every screen/world conversion is done in that
		// parent's space.
		m_parentRectTransform = transform.parent.GetComponent<RectTransform>();

		if (m_camera == null)
			m_camera = Camera.main;

		m_cameraTransform = m_camera.transform;

		if (m_validationButton != null)
		{
			m_validationButton.onClick.AddListener(_ValidateData);

			m_validationButtonSwap = m_validationButton.GetComponent<SpriteSwapButton>();
		}

		if (m_deleteButton != null)
		{
			m_deleteButton.onClick.AddListener(Delete);

			m_deleteButtonSwap = m_deleteButton.GetComponent<SpriteSwapButton>();
		}

		if (m_labelsAnchor != null)
		{
			var labelsRectTransform = m_labelsContainer.GetComponent<RectTransform>();
			// Labels are moved under the anchor, which is why OnDestroy destroys them separately.
			labelsRectTransform.SetParent(m_labelsAnchor, false);
			var anchor = Vector2.zero;
			// The labels are lifted by their own height plus 24 for the arrow; for example, labels
			// 40 high sit at y = 64.
			anchor.y = labelsRectTransform.rect.height + 24;		//Labels height , + labels arrow height
			labelsRectTransform.anchoredPosition = anchor;

			if (m_labelsArrow != null)
			{
				m_labelsArrow.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Get or set the new screen position depending on the move state or move handle.
	/// </summary>
	protected Vector2? _UpdateMoveState()
	{
		if (m_isSelected)
		{
			var pointerPosition = _PointerRectPosition;

			if (m_iconHandle.IsDown)
			{
				m_currentMoveState = MoveState.FreeHandle;

				// The grab offset is taken only on the first frame of a drag, so the icon keeps
				// its distance from the pointer and does not jump to it.
				if (m_offsetNullable == null)
				{
					m_offsetNullable = pointerPosition - m_rectTransform.anchoredPosition;
					m_startDragPositionNullable = pointerPosition;
				}

				// For example, grabbed at pointer (110, 50) with the handle at (100, 50) gives an
				// offset of (10, 0); with the pointer at (130, 60) the handle moves to (120, 60).
				return pointerPosition - m_offsetNullable.Value;
			}
			else if (m_XHandle.IsDown)
			{
				m_currentMoveState = MoveState.XHandle;

				if (m_offsetNullable == null)
				{
					m_offsetNullable = pointerPosition - m_rectTransform.anchoredPosition;
					m_startDragPositionNullable = pointerPosition;
				}

				// The X handle keeps the current y, so only horizontal motion applies.
				return new Vector2(pointerPosition.x - m_offsetNullable.Value.x, m_rectTransform.anchoredPosition.y);
			}
			else if (m_ZHandle.IsDown)
			{
				m_currentMoveState = MoveState.ZHandle;

				if (m_offsetNullable == null)
				{
					m_offsetNullable = pointerPosition - m_rectTransform.anchoredPosition;
					m_startDragPositionNullable = pointerPosition;
				}

				// The Z handle keeps the current x; screen y stands for world z in the top-down
				// view.
				return new Vector2(m_rectTransform.anchoredPosition.x, pointerPosition.y - m_offsetNullable.Value.y);
			}
		}

		// Any frame without a pressed handle, or while deselected, clears the drag state so the
		// next press takes a new offset.
		m_startDragPositionNullable = null;
		m_offsetNullable = null;
		m_currentMoveState = MoveState.Idle;

		return null;
	}

	/// <summary>
	/// OnClick.
	/// </summary>
	protected void _OnClick()
	{
		// A release within 3 units of where the drag started counts as a click; a longer drag does
		// not toggle selection.
		if (	m_startDragPositionNullable == null
			||	Vector2.Distance(m_startDragPositionNullable.Value, _PointerRectPosition) < 3
			)
		{
			ToggleSelection();
		}
	}

	/// <summary>
	/// Check if editing input has been validated.
	/// </summary>
	protected void _CheckInputs()
	{
		if (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter))
			return;

		_ValidateData();
	}

	/// <summary>
	/// Validate eidted node data , and create attach new data to node.
	/// </summary>
	protected virtual void _ValidateData()
	{
		float newposx, newposz;
		newposx = m_worldPosition.x;
		newposz = m_worldPosition.z;

		if (m_positionXInputField != null)
		{
			// An unparsable field aborts the whole validation, leaving both coordinates unchanged.
			if (!float.TryParse(m_positionXInputField.text, out newposx))
				return;
		}

		if (m_positionZInputfield != null)
		{
			if (!float.TryParse(m_positionZInputfield.text, out newposz))
				return;
		}

		// Moves only when the typed text differs from the current two-decimal value, so pressing
		// Enter without an edit does nothing.
		if (m_worldPosition.x.ToString("0.00") != m_positionXInputField.text
		||	m_worldPosition.z.ToString("0.00") != m_positionZInputfield.text
		)
		{
			m_worldPosition.x = newposx;
			m_worldPosition.z = newposz;

			UpdateScreenPosition();
		}
	}



	/// <summary>
	/// Runtime handle move state.
	/// </summary>
	public enum MoveState
	{
		Idle,
		XHandle,
		ZHandle,
		FreeHandle
	}
}
