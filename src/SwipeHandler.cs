/*
 * Recognises a single-finger tap or swipe that starts on this object. OnPointerDown arms a
 * gesture. From then on, Update polls the touch input and samples the first touch's position each
 * frame. A second finger or the time limit cancels the gesture, and it finishes when no touch
 * remains. On finish the samples are deduplicated and tested as a click first; only if that fails
 * are they classified into a direction and dispatched to the general and per-direction events that
 * m_swipeMode allows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//================================
[Serializable] public class SwipeEvent : UnityEvent<SwipeHandler.SwipeDir> { }
[Serializable] public class SwipeLeftEvent : UnityEvent { }
[Serializable] public class SwipeRightEvent : UnityEvent { }
[Serializable] public class SwipeUpEvent : UnityEvent { }
[Serializable] public class SwipeDownEvent : UnityEvent { }

/// <summary>
/// The Image gives the object a graphic for UI raycasts, which is how OnPointerDown gets called.
/// </summary>
[RequireComponent(typeof(Image))]
public class SwipeHandler : MonoBehaviour, IPointerDownHandler
{
    public enum SwipeMode
    {
        horizontal,
        vertical,
        both,
    }

    public enum SwipeDir
    {
        none,
        right,
        left,
        up,
        down,
    }

    private enum CheckMode
    {
        idle,
        checking
    }

    //===========================================
    [SerializeField] private SwipeMode m_swipeMode;
    /// <summary>
    /// Gestures that reach this duration are discarded without any event.
    /// </summary>
    [SerializeField] private float m_timeLimitS = 0.5f;
    [SerializeField] private RectTransform m_allowedClickZone;
    /// <summary>
    /// When cleared, short still touches are never reported as clicks and go straight to the
    /// direction checks.
    /// </summary>
    [SerializeField] private bool m_shouldCheckClick = true;
    [SerializeField] private string m_preferedCameraTag = "UICamera";

    private List<Vector2> m_screenPositions = new List<Vector2>();
    private bool m_isDown;
    private float m_currentTimeS;
    private CheckMode m_checkMode;
    private Camera m_camera;

    [SerializeField] private SwipeEvent m_onSwipeListener = new SwipeEvent();
    [SerializeField] private SwipeLeftEvent m_onSwipeLeftListener = new SwipeLeftEvent();
    [SerializeField] private SwipeRightEvent m_onSwipeRightListener = new SwipeRightEvent();
    [SerializeField] private SwipeUpEvent m_onSwipeUpListener = new SwipeUpEvent();
    [SerializeField] private SwipeDownEvent m_onSwipeDownListener = new SwipeDownEvent();
    [SerializeField] private UnityEvent m_onClickListener = new UnityEvent();

    //===========================================
    private Camera _Camera { get { return (m_camera != null && m_camera.isActiveAndEnabled) ? m_camera : (m_camera = CameraUtils.GetCamera(m_preferedCameraTag)); } }

    //===========================================
    void OnDisable()
    {
        _Reset();
    }

    //===========================================
    void Update()
    {
        if (!m_isDown) return;

        // A second finger cancels the gesture outright, and no click or swipe fires.
        if (Input.touchCount > 1)
        {
            _Reset();
            return;
        }

        // No touches left means the finger lifted, which ends the gesture.
        if (Input.touchCount == 0)
        {
            _OnUp();
            return;
        }

        _OnMove(Time.deltaTime, Input.GetTouch(0).position);
    }

    //===========================================
    public void OnPointerDown(PointerEventData eventData)
    {
        // Multi-touch at press time cancels the gesture instead of arming it.
        if (Input.touchCount > 1)
        {
            _Reset();
            return;
        }

        m_isDown = true;
        m_checkMode = CheckMode.checking;
        m_currentTimeS = 0f;
    }

    //===========================================
    private void _OnUp()
    {
        m_isDown = false;
        // Idle here means the gesture was already cancelled, for example by the time limit, so
        // nothing is reported.
        if (m_checkMode == CheckMode.idle) return;

        m_checkMode = CheckMode.idle;
        m_currentTimeS = 0f;
        _RemoveDuplicatedPositions();

        // A click consumes the gesture; the direction is only checked when it is not a click.
        if (!_CheckIfClick())
        {
            var swipeDir = _CheckSwipeDir();

            switch (m_swipeMode)
            {
                case SwipeMode.both:
                    // A left or right result is handled as horizontal, and only otherwise is the
                    // vertical check tried. In horizontal mode up and down are ignored, and in
                    // vertical mode left and right are ignored.
                    if (!_OnSwipeHorizontal(swipeDir))
                    {
                        _OnSwipeVertical(swipeDir);
                    }

                    break;
                case SwipeMode.horizontal:
                    _OnSwipeHorizontal(swipeDir);
                    break;
                case SwipeMode.vertical:
                    _OnSwipeVertical(swipeDir);
                    break;
            }
        }

        m_screenPositions.Clear();
    }

    //===========================================
    private bool _OnSwipeHorizontal(SwipeDir swipeDir)
    {
        if (swipeDir == SwipeDir.left)
        {
            if (m_onSwipeLeftListener != null)
            {
                m_onSwipeLeftListener.Invoke();
            }

            if (m_onSwipeListener != null)
            {
                m_onSwipeListener.Invoke(swipeDir);
            }

            return true;
        }
        else if (swipeDir == SwipeDir.right)
        {
            if (m_onSwipeRightListener != null)
            {
                m_onSwipeRightListener.Invoke();
            }

            if (m_onSwipeListener != null)
            {
                m_onSwipeListener.Invoke(swipeDir);
            }

            return true;
        }

        return false;
    }

    private bool _OnSwipeVertical(SwipeDir swipeDir)
    {
        if (swipeDir == SwipeDir.up)
        {
            if (m_onSwipeUpListener != null)
            {
                m_onSwipeUpListener.Invoke();
            }

            if (m_onSwipeListener != null)
            {
                m_onSwipeListener.Invoke(swipeDir);
            }

            return true;
        }
        else if (swipeDir == SwipeDir.down)
        {
            if (m_onSwipeDownListener != null)
            {
                m_onSwipeDownListener.Invoke();
            }

            if (m_onSwipeListener != null)
            {
                m_onSwipeListener.Invoke(swipeDir);
            }

            return true;
        }

        return false;
    }

    //===========================================
    private void _OnMove(float deltaTimeS, Vector2 pointerPosition)
    {
        if (m_checkMode == CheckMode.idle) return;

        // Example: at 60 fps each frame adds about 0.017 s, so with the 0.5 s default roughly 30
        // samples are kept before the gesture is cancelled.
        if ((m_currentTimeS += deltaTimeS) >= m_timeLimitS)
        {
            _Reset();
            return;
        }

        m_screenPositions.Add(pointerPosition);
    }

    private void _Reset()
    {
        m_isDown = false;
        m_checkMode = CheckMode.idle;
        m_currentTimeS = 0f;
        m_screenPositions.Clear();
    }

    private void _RemoveDuplicatedPositions()
    {
        var presentCount = m_screenPositions.Count;
        if (presentCount == 0) return;

        // Only consecutive repeats are removed. Stepping i back re-checks the same slot after the
        // shift. Example: A, A, A, B becomes A, B.
        for (int i = 1; i < presentCount; ++i)
        {
            if (m_screenPositions[i] == m_screenPositions[i - 1])
            {
                m_screenPositions.RemoveAt(i);
                --i;
                --presentCount;
            }
        }
    }

    //===========================================
    private SwipeDir _CheckSwipeDir()
    {
        var presentCount = m_screenPositions.Count;
        var result = SwipeDir.none;

        // Splits the path into thirds and requires all three segments to give the same direction,
        // so a path that curves into another sector yields none. Example: 9 samples give indices 3
        // and 6, so the segments are 0 to 3, 3 to 6, and 6 to 8.
        if (presentCount > 2)
        {
            var oneThirdIndex = presentCount / 3;
            var twoThirdIndex = presentCount * 2 / 3;
            result = _GetSwipeDir(m_screenPositions[0], m_screenPositions[oneThirdIndex]);

            if (_GetSwipeDir(m_screenPositions[oneThirdIndex], m_screenPositions[twoThirdIndex]) != result)
            {
                result = SwipeDir.none;
            }
            else if (_GetSwipeDir(m_screenPositions[twoThirdIndex], m_screenPositions[presentCount - 1]) != result)
            {
                result = SwipeDir.none;
            }
        }
        else if (presentCount == 2)
        {
            // With two samples, the single segment decides. With zero or one sample, the result
            // stays none.
            result = _GetSwipeDir(m_screenPositions[0], m_screenPositions[1]);
        }

        return result;
    }

    private SwipeDir _GetSwipeDir(Vector2 startPosition, Vector2 endPosition)
    {
        var diff = endPosition - startPosition;
        // Touch positions are in screen pixels with y pointing up, so 90 degrees means up.
        var angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

        while (angle >= 180f)
        {
            angle -= 360f;
        }

        while (angle < -180f)
        {
            angle += 360f;
        }

        // Each direction covers 60 degrees centred on its axis, with 30-degree dead zones around
        // the diagonals. Example: a move of (10, 10) is 45 degrees, which gives none; (-10, 1) is
        // about 174 degrees, which gives left. An angle of exactly 30 is not above 30, so it
        // counts as right.
        if (angle > 150f)
        {
            return SwipeDir.left;
        }
        else if (angle > 120f)
        {
            return SwipeDir.none;
        }
        else if (angle > 60f)
        {
            return SwipeDir.up;
        }
        else if (angle > 30f)
        {
            return SwipeDir.none;
        }
        else if (angle > -30f)
        {
            return SwipeDir.right;
        }
        else if (angle > -60f)
        {
            return SwipeDir.none;
        }
        else if (angle > -120f)
        {
            return SwipeDir.down;
        }
        else if (angle > -150f)
        {
            return SwipeDir.none;
        }

        // Angles of -150 or less wrap round to left, joining the sector above 150.
        return SwipeDir.left;
    }

    //===========================================
    private bool _CheckIfClick()
    {
        if (!m_shouldCheckClick) return false;
        var presentCount = m_screenPositions.Count;
        if (presentCount == 0) return false;

        // Every sample must stay within 5% of the screen height of the first one. On a screen 1080
        // pixels high, that is 54 pixels.
        var allowedRange = Screen.height * 0.05f;

        var firstPosition = m_screenPositions[0];
        for (int i = 1; i < presentCount; ++i)
        {
            if (Vector2.Distance(firstPosition, m_screenPositions[i]) > allowedRange)
            {
                return false;
            }
        }

        // With a zone set, the first touch must land inside it as seen by the found camera.
        // Without a camera, the click is refused.
        if (m_allowedClickZone != null)
        {
            var camera = _Camera;
            if (camera == null)
            {
                Debug.LogError("Could not find the camera, click canceled");
                return false;
            }
            
            if (!RectTransformUtility.RectangleContainsScreenPoint(m_allowedClickZone, firstPosition, camera))
            {
                return false;
            }
        }

        if (m_onClickListener != null)
        {
            m_onClickListener.Invoke();
        }

        return true;
    }
}
