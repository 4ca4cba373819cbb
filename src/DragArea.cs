/*
 * Turns a single free touch on screen into camera drag input, and turns a quick tap into a click
 * event. Each frame Update calls _CheckDragTouches. That method records the press position and the
 * latest held sample in m_pointerPositions, and feeds per-frame movement through _OnDrag into
 * m_currentDragDelta. When the tracked position goes from a value to null, Update treats it as a
 * release and decides whether it was a tap. The delta then decays by m_decelerationFactor each
 * frame and is passed to the camera, so a drag keeps coasting after the finger lifts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


/**
 * drag area for the 3d camera: turns single-touch drags into camera movement and short taps into a click event.
 */
public class DragArea : MonoBehaviour
{
    #region MEMBERS

    [SerializeField]
    private PlayerCameraController m_playerCamera = null;
    [SerializeField]
    private GameObject m_mainCanvasContainer = null;

    [SerializeField]
    private UnityEvent m_onClickEvent = null;

    /// <summary>
    /// Null while no drag is tracked. Update reads a change from a value to null between frames as
    /// a release, so every path that nulls it ends a gesture: no touch, UI under the pointer, or a
    /// second free finger.
    /// </summary>
    private Vector2? m_lastPointerPosition = null;

    /// <summary>
    /// Velocity handed to the camera each frame; both components at exactly zero means idle and
    /// skips the camera call.
    /// </summary>
    private Vector2 m_currentDragDelta = Vector2.zero;

    [SerializeField]
    private float m_decelerationFactor = 0.9f;
    [SerializeField]
    private float m_speedFactorMouse = 1.0f;
    /// <summary>
    /// Scales the pixel movement of a touch before it reaches _OnDrag; at 0.333333 a 30 px finger
    /// move becomes a delta of about 10.
    /// </summary>
    [SerializeField]
    private float m_speedFactorTouches = 0.333333f;

    #endregion
    #region MONOBEHAVIOUR

    /// <summary>
    /// Clearing both values stops coasting, and it keeps a re-enable from being read as the release
    /// of an old press.
    /// </summary>
    private void OnDisable()
    {
        m_currentDragDelta = Vector2.zero;
        m_lastPointerPosition = null;
    }

    internal struct TrackedPointerPosition
    {
        public Vector2 Position;
        public float TimestampSecs;
    }

    /// <summary>
    /// Holds at most two samples while a touch is down: index 0 is the press, and index 1 is
    /// overwritten with the latest held frame.
    /// </summary>
    private readonly List<TrackedPointerPosition> m_pointerPositions = new List<TrackedPointerPosition>();

    private void Update()
    {
        // While the main canvas is hidden or any of these popups is up, drag state is dropped, so
        // the camera neither moves nor coasts and no click can fire.
        if (!m_mainCanvasContainer.activeSelf || Singleton<DsqPopUpDialog>.Instance.Visible || Singleton<LeaveRegattaPopup>.Instance.Visible || Singleton<LoggedTwicePopupDialog>.Instance.Visible || Singleton<SimpleTextFieldPopupDialog>.Instance.Visible || Singleton<SimpleTextPopupDialog>.Instance.Visible)
        {
            m_lastPointerPosition = null;
            m_currentDragDelta = Vector2.zero;
            return;
        }

        bool hadLastPointerPosition = m_lastPointerPosition.HasValue;

        _CheckDragTouches();

        if (hadLastPointerPosition && !m_lastPointerPosition.HasValue)
        {
            int pointerPositionCount;
            if ((pointerPositionCount = m_pointerPositions.Count) > 1)
            {
                // Tap test: the press and the last held frame must be under 33 ms apart. At 60 fps
                // a touch held for two frames differs by about 17 ms and passes. A touch seen in
                // only one frame leaves a single sample and is never counted as a click.
                if (m_pointerPositions[pointerPositionCount - 1].TimestampSecs - m_pointerPositions[pointerPositionCount - 2].TimestampSecs < 0.033F)
                {
                    // The movement allowance is 2.5% of screen height, e.g. 27 px on a screen 1080
                    // px tall.
                    float maxClickDistance = Screen.height * 0.025F;
                    float dragDistance = Vector2.Distance(m_pointerPositions[pointerPositionCount - 2].Position,
                        m_pointerPositions[pointerPositionCount - 1].Position);
                    if (dragDistance < maxClickDistance)
                    {
                        if (m_onClickEvent != null)
                        {
                            m_onClickEvent.Invoke();
                        }

                        // The tap's own small movement already went through _OnDrag, so the
                        // velocity is zeroed to keep a click from nudging the camera.
                        m_currentDragDelta = Vector2.zero;
                        m_pointerPositions.Clear();
                        return;
                    }
                }
            }

            // fallback cleanup
            m_pointerPositions.Clear();
        }

        if (m_currentDragDelta.x == 0 && m_currentDragDelta.y == 0)
        {
            return;
        }

        // decelerate
        m_currentDragDelta *= m_decelerationFactor;
        // With the default factor 0.9, an x of 5 falls below 0.1 after 38 frames. The multiply
        // also runs in the same frame that _OnDrag sets a new delta, so the camera receives that
        // delta already scaled by the factor.
        if (m_currentDragDelta.x < 0.1F && m_currentDragDelta.x > -0.1F)
        {
            m_currentDragDelta = Vector2.zero;
            return;
        }
        else if (m_currentDragDelta.y < 0.1F && m_currentDragDelta.y > -0.1F)
        {
            // A small y is cleared on its own, so vertical motion can stop while horizontal
            // coasting continues.
            m_currentDragDelta.y = 0;
        }

        if (m_playerCamera.isActiveAndEnabled)
        {
            m_playerCamera.OnDrag(m_currentDragDelta);
        }
    }

    #endregion

    #region INPUT_CHECKING

    /// <summary>
    /// Requires exactly one touch that OnScreenInput does not hold; zero or several such touches
    /// end the gesture.
    /// </summary>
    private void _CheckDragTouches()
    {
        if (Input.touchCount == 0)
        {
            m_lastPointerPosition = null;
            return;
        }

        if (InteractableUI.IsPointerDownOrOver)
        {
            m_lastPointerPosition = null;
            return;
        }

        // Touches listed by OnScreenInput belong to on-screen controls and are subtracted from the
        // count.
        var downTouchIds = OnScreenInput.Instance != null ? OnScreenInput.Instance.CurrentDownTouchIds : null;
        var downTouchCount = downTouchIds == null ? 0 : downTouchIds.Count;

        var totalTouchCount = Input.touchCount;

        if (totalTouchCount - downTouchCount <= 0)
        {
            m_lastPointerPosition = null;
            return;
        }

        if (totalTouchCount - downTouchCount > 1) //needs to be exactly 1.
        {
            m_lastPointerPosition = null;
            return;
        }

        Touch touch = Input.GetTouch(0);

        // Picks the first touch whose fingerId is not held by OnScreenInput; with no on-screen
        // control held, touch 0 is used as is.
        if (downTouchCount > 0)
        {
            for (int i = 0; i < totalTouchCount; i++)
            {
                touch = Input.GetTouch(i);
                if (!downTouchIds.Contains(touch.fingerId))
                {
                    break;
                }
            }
        }

        // The first frame of a press resets the sample list and only records the start; movement
        // is applied from the next frame on.
        if (!m_lastPointerPosition.HasValue)
        {
            m_lastPointerPosition = touch.position;
            m_pointerPositions.Clear();
            m_pointerPositions.Add(new TrackedPointerPosition()
            {
                Position = touch.position,
                TimestampSecs = Time.realtimeSinceStartup
            });
        }
        else
        {
            _OnDrag((touch.position - m_lastPointerPosition.Value) * m_speedFactorTouches);
            m_lastPointerPosition = touch.position;
            // Index 1 is replaced rather than appended, so the list stays at two entries and
            // Update compares the press against the last held frame.
            if (m_pointerPositions.Count > 1)
            {
                m_pointerPositions[1] = new TrackedPointerPosition()
                {
                    Position = touch.position,
                    TimestampSecs = Time.realtimeSinceStartup
                };
            }
            else
            {
                m_pointerPositions.Add(new TrackedPointerPosition()
                {
                    Position = touch.position,
                    TimestampSecs = Time.realtimeSinceStartup
                });
            }
        }
    }

    // not used atm
    private void _CheckDragMouse()
    {
        if (!Input.GetMouseButton(0))
        {
            m_lastPointerPosition = null;
            return;
        }

        if (OnScreenInput.Instance != null && OnScreenInput.Instance.IsDown)
        {
            m_lastPointerPosition = null;
            return;
        }

        if (InteractableUI.IsPointerDownOrOver)
        {
            m_lastPointerPosition = null;
            return;
        }

        Vector2 mousePosition = Input.mousePosition;

        if (!m_lastPointerPosition.HasValue)
        {
            m_lastPointerPosition = mousePosition;
            m_pointerPositions.Clear();
            m_pointerPositions.Add(new TrackedPointerPosition()
            {
                Position = mousePosition,
                TimestampSecs = Time.realtimeSinceStartup
            });
        }
        else
        {
            _OnDrag((mousePosition - m_lastPointerPosition.Value) * m_speedFactorMouse);
            m_lastPointerPosition = mousePosition;
            if (m_pointerPositions.Count > 1)
            {
                m_pointerPositions[1] = new TrackedPointerPosition()
                {
                    Position = mousePosition,
                    TimestampSecs = Time.realtimeSinceStartup
                };
            }
            else
            {
                m_pointerPositions.Add(new TrackedPointerPosition()
                {
                    Position = mousePosition,
                    TimestampSecs = Time.realtimeSinceStartup
                });
            }
        }
    }

    /// <summary>
    /// Merges one frame's movement into the velocity. The new x is averaged with the current x,
    /// e.g. 10 and 20 give 15, unless the sign flips, in which case the new x wins (10 then -5
    /// gives -5). The y value is always taken from the new delta. Zero movement returns early, so
    /// holding a finger still does not stop coasting.
    /// </summary>
    private void _OnDrag(Vector2 delta)
    {
        if (delta.x == 0 && delta.y == 0)
        {
            return;
        }

        // A current x of exactly zero, as after a reset, adopts the whole delta.
        if (m_currentDragDelta.x == 0)
        {
            m_currentDragDelta = delta; // gets still decelerated later after the drag input has been released
        }
        else
        {
            // if direction (sign) got swapped: override current velocity instead of asymptotically walking towards the new velocity
            if ((m_currentDragDelta.x < 0 && delta.x > 0) || (m_currentDragDelta.x > 0 && delta.x < 0))
            {
                m_currentDragDelta.x = delta.x;
            }
            else
            {
                m_currentDragDelta.x = (m_currentDragDelta.x + delta.x) * 0.5F;
            }

            m_currentDragDelta.y = delta.y;
        }
    }

    #endregion
}
