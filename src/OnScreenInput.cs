using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The on-screen steering zones and boat picking. Touches or a mouse press inside the left or
/// right zone steer through InputManager's UI inputs; their finger ids are listed so camera drags
/// and pinches leave them alone. A pointer near a boat on screen hovers its user, and releasing
/// the pointer clicks the hovered user, or clears the click over open water. Reachable through
/// Instance while enabled.
/// </summary>
public class OnScreenInput : MonoBehaviour
{
	public static OnScreenInput Instance { get; private set; }

	[SerializeField] private GameObject m_inputsRoot;
	[SerializeField] private RectTransform m_leftZone;
	[SerializeField] private RectTransform m_rightZone;
	[Tooltip("Camera of the zones' canvas; none for a screen-space overlay canvas")]
	[SerializeField] private Camera m_uiCamera;
	[SerializeField] private bool m_inputsActive = true;
	[Tooltip("A boat is hovered when its screen position is this close to the pointer, in pixels")]
	[SerializeField] private float m_hoverRadiusPx = 60f;

	private readonly List<int> m_currentDownTouchIds = new List<int>();
	private bool m_isLeftDown;
	private bool m_isRightDown;

	/// <summary>
	/// Finger ids of the touches held on the steering zones this frame.
	/// </summary>
	public List<int> CurrentDownTouchIds
	{
		get { return m_currentDownTouchIds; }
	}

	public bool IsLeftDown
	{
		get { return m_isLeftDown; }
	}

	public bool IsRightDown
	{
		get { return m_isRightDown; }
	}

	public bool IsDown
	{
		get { return m_isLeftDown || m_isRightDown; }
	}

	/// <summary>
	/// Shows or hides the steering zones; hidden zones release any held direction.
	/// </summary>
	public bool InputsActive
	{
		get { return m_inputsActive; }
		set
		{
			m_inputsActive = value;
			if (m_inputsRoot != null)
			{
				m_inputsRoot.SetActive(value);
			}
			if (!value)
			{
				_SetDirections(false, false);
				m_currentDownTouchIds.Clear();
			}
		}
	}

	public User UserHovered { get; private set; }

	public User UserClicked { get; private set; }

	void OnEnable()
	{
		Instance = this;
		InputsActive = m_inputsActive;
	}

	void OnDisable()
	{
		_SetDirections(false, false);
		m_currentDownTouchIds.Clear();
		UserHovered = null;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		bool isLeftDown = false;
		bool isRightDown = false;
		m_currentDownTouchIds.Clear();

		bool hasPointer = false;
		bool isPointerReleased = false;
		Vector2 pointerPosition = Vector2.zero;

		int touchCount = Input.touchCount;
		for (int i = 0; i < touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			bool isHeld = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
			int zone = m_inputsActive ? _GetZone(touch.position) : 0;
			if (zone != 0)
			{
				if (isHeld)
				{
					isLeftDown |= zone < 0;
					isRightDown |= zone > 0;
					m_currentDownTouchIds.Add(touch.fingerId);
				}
			}
			else if (!hasPointer)
			{
				// The first touch off the zones is the one that hovers and picks boats.
				hasPointer = true;
				pointerPosition = touch.position;
				isPointerReleased = !isHeld;
			}
		}

		if (touchCount == 0)
		{
			pointerPosition = Input.mousePosition;
			int zone = m_inputsActive ? _GetZone(pointerPosition) : 0;
			if (zone != 0)
			{
				if (Input.GetMouseButton(0))
				{
					isLeftDown = zone < 0;
					isRightDown = zone > 0;
				}
			}
			else
			{
				hasPointer = true;
				isPointerReleased = Input.GetMouseButtonUp(0);
			}
		}

		_SetDirections(isLeftDown, isRightDown);

		UserHovered = hasPointer ? _FindUserAt(pointerPosition) : null;
		if (isPointerReleased)
		{
			UserClicked = UserHovered;
		}
	}

	/// <summary>
	/// Passes a change of held direction on to InputManager.
	/// </summary>
	private void _SetDirections(bool isLeftDown, bool isRightDown)
	{
		InputManager inputManager = Singleton<InputManager>.Instance;
		if (isLeftDown != m_isLeftDown)
		{
			m_isLeftDown = isLeftDown;
			if (inputManager != null)
			{
				inputManager.SetUiLeft(isLeftDown);
			}
		}
		if (isRightDown != m_isRightDown)
		{
			m_isRightDown = isRightDown;
			if (inputManager != null)
			{
				inputManager.SetUiRight(isRightDown);
			}
		}
	}

	/// <summary>
	/// -1 on the left zone, 1 on the right zone, 0 elsewhere. Only zones shown on screen count.
	/// </summary>
	private int _GetZone(Vector2 screenPosition)
	{
		if (m_leftZone != null && m_leftZone.gameObject.activeInHierarchy && _Contains(m_leftZone, screenPosition))
		{
			return -1;
		}
		if (m_rightZone != null && m_rightZone.gameObject.activeInHierarchy && _Contains(m_rightZone, screenPosition))
		{
			return 1;
		}
		return 0;
	}

	private bool _Contains(RectTransform zone, Vector2 screenPosition)
	{
		Rect rect = ComponentExtensions.GetScreenRect(zone, m_uiCamera);
		return screenPosition.x >= rect.xMin && screenPosition.x <= rect.xMax && screenPosition.y >= rect.yMin && screenPosition.y <= rect.yMax;
	}

	/// <summary>
	/// The user whose boat shows nearest to the screen position, within the hover radius.
	/// </summary>
	private User _FindUserAt(Vector2 screenPosition)
	{
		Camera camera = Camera.main;
		UsersManager usersManager = Singleton<UsersManager>.Instance;
		if (camera == null || usersManager == null || usersManager.Users == null)
		{
			return null;
		}

		User nearestUser = null;
		float nearestDistance = m_hoverRadiusPx;
		foreach (User user in usersManager.Users)
		{
			Boat boat = user != null && user.BoatData != null ? user.BoatData.BoatObject : null;
			if (boat == null || !boat.isActiveAndEnabled)
			{
				continue;
			}

			Vector3 boatScreenPosition = camera.WorldToScreenPoint(boat.BoatTransform.position);
			if (boatScreenPosition.z <= 0f)
			{
				continue;
			}

			float distance = Vector2.Distance(screenPosition, boatScreenPosition);
			if (distance <= nearestDistance)
			{
				nearestDistance = distance;
				nearestUser = user;
			}
		}
		return nearestUser;
	}
}
