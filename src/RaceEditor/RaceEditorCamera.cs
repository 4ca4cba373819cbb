/*
 * Drives a top-down orthographic camera for the race editor, with wheel zoom toward the cursor,
 * mouse-drag panning with inertia, accelerating arrow-key panning and tap detection. Each
 * LateUpdate runs zoom, drag, keys and deceleration in that order, and all of them write into one
 * shared velocity that is applied to the position only when no drag is active. Panning and taps
 * defer to other editor elements: interacting with a handle, in/out point, add button, leg line,
 * basin outline or start point suppresses dragging. A short tap deselects everything only when
 * none of them is under the pointer.
 */
using UnityEngine;
using Events = UnityEngine.Events;

namespace RaceEditor
{
    [RequireComponent(typeof(Camera))]
    public class RaceEditorCamera : Singleton<RaceEditorCamera>
    {
        private Camera m_camera;
        private Transform m_transform;

        /// <summary>
        /// Orthographic size change per wheel step, chosen so that m_numScrollsWheelMaxToMin steps
        /// span the whole size range.
        /// </summary>
        private float m_cameraSizeStep;
        /// <summary>
        /// Size the zoom eases toward; the camera's actual size approaches it each frame.
        /// </summary>
        private float m_cameraSizeTarget;

        [Header("Setup")]
        [SerializeField]
        private float m_yPosition = 200f;
        [SerializeField]
        private Vector2 m_minMaxSize = new Vector2( 50f, 2000f );

        [Header( "Zoom" )]
        [SerializeField]
        private float m_numScrollsWheelMaxToMin = 30f;
        [SerializeField]
        private float m_zoomSpeed = 10f;
        [SerializeField, Range( 0f, 1f )]
        private float m_startZoom = 0.6f;

        public enum PressedKeyType
        {
            None,
            Left,
            Right,
            Down,
            Up
        }

        /// <summary>
        /// Which arrow is held on each axis; a change of key on an axis restarts that axis's press
        /// timer.
        /// </summary>
        private PressedKeyType m_pressedKeyUpDown;
        private PressedKeyType m_pressedKeyLeftRight;

        [Header( "Move" )]
        [SerializeField]
        private Vector2 m_minMoveSpeed = new Vector2( 3000f, 3000f );
        [SerializeField]
        private Vector2 m_maxMoveSpeed = new Vector2( 10000f, 10000f );
        /// <summary>
        /// Applied every frame to an axis with no key held. Starting from 3000, a speed takes 64
        /// frames at 0.85 to fall below the 0.1 snap-to-zero limit.
        /// </summary>
        [SerializeField]
        private float m_moveDecelFactor = 0.85f;

        /// <summary>
        /// Seconds of holding a key before the eased ramp reaches max speed.
        /// </summary>
        [SerializeField]
        private float m_timeSToMaxSpeed = 5f;

        [SerializeField]
        private Transitions.Type m_transitionToMaxSpeed = Transitions.Type.easeIn;

        /// <summary>
        /// Shared velocity in world units per second. Only x and z are ever set, because the drag
        /// deltas have y zeroed, so y stays zero.
        /// </summary>
        private Vector3 m_currentMoveSpeed = Vector3.zero;
        /// <summary>
        /// Scales key panning by zoom; it is recomputed whenever the orthographic size changes.
        /// </summary>
        private float m_moveSpeedRatio = 1f;

        /// <summary>
        /// Per-axis hold time: x for left/right and y for up/down.
        /// </summary>
        private Vector2 m_currentPressTimeS = Vector2.zero;

        /// <summary>
        /// Any leftover deceleration counts as movement until a component is snapped to zero below
        /// 0.1, and a zoom still easing toward its target also counts.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                if( m_currentMoveSpeed.x != 0 )
                {
                    return true;
                }
                if( m_currentMoveSpeed.z != 0 )
                {
                    return true;
                }
                if( m_cameraSizeTarget != m_camera.orthographicSize )
                {
                    return true;
                }

                return false;
            }
        }

        [Header("Drag")]
        [SerializeField]
        private RectTransform m_touchAreaTransform;

        /// <summary>
        /// One pointer sample. Slot 0 of m_dragPositions holds the press and slot 1 the latest
        /// sample during a drag.
        /// </summary>
        internal class DragPosition
        {
            public Vector2 Position;
            public long TS;
        }

        private DragPosition[] m_dragPositions = new DragPosition[ 2 ];
        private bool m_isDragging;

        /// <summary>
        /// Screen position from the previous drag frame, or null when no drag is active, so the
        /// first drag frame has a zero delta.
        /// </summary>
        private Vector2? m_lastPointerPositionNullable;

        [Header("Click")]
        [SerializeField]
        private Events.UnityEvent m_onClickEvent = new Events.UnityEvent();

        private Transform _Transform
        {
            get
            {
                if( m_transform == null )
                {
                    m_transform = transform;
                }

                return m_transform;
            }
        }

        private void Start()
        {
            m_camera = GetComponent<Camera>();
            m_camera.orthographic = true;

            // A 90 degree pitch looks straight down, so screen x and y map onto world x and z.
            m_camera.transform.eulerAngles = new Vector3( 90f, 0f, 0f );

            m_cameraSizeTarget = m_camera.orthographicSize = Mathf.Lerp( m_minMaxSize.x, m_minMaxSize.y, m_startZoom );
            m_camera.farClipPlane = m_minMaxSize.y;
            // With the defaults, (2000 - 50) / 30 = 65 size units per step.
            m_cameraSizeStep = ( m_minMaxSize.y - m_minMaxSize.x ) / m_numScrollsWheelMaxToMin;

            m_moveSpeedRatio = 1f;

            m_dragPositions[ 0 ] = new DragPosition();
            m_dragPositions[ 1 ] = new DragPosition();

            Recenter();
        }

        private void LateUpdate()
        {
            // Captured before _UpdateDrag can clear m_isDragging, so the frame on which the button
            // is released can be detected as the end of a drag.
            bool wasDragging = m_isDragging;

            float deltaTimeS = Time.deltaTime;

            _UpdateZoom( deltaTimeS );
            _UpdateDrag( deltaTimeS );
            _UpdatePressedKey( deltaTimeS );
            _UpdateDeceleration();

            if( !m_isDragging )
            {
                // While dragging, the position is moved directly by the drag delta; after release
                // this line applies the inertia left in the velocity.
                _Transform.position += m_currentMoveSpeed * deltaTimeS;

                if( wasDragging )
                {
                    // checking click

                    float clickDistThreshold = Screen.height * 0.002f;

                    DragPosition dragPosBegin = m_dragPositions[ 0 ];
                    DragPosition dragPosEnd = m_dragPositions[ 1 ];

                    // Compares press and latest timestamps, both taken from
                    // TimeUtils.UnixTimeStampNow, against 150 in that function's units.
                    bool isWithinTimeThreshold = ( dragPosEnd.TS - dragPosBegin.TS ) < 150;
                    bool isWithinDistThreshold = Vector2.Distance( dragPosBegin.Position, dragPosEnd.Position ) < clickDistThreshold;

                    if( isWithinTimeThreshold && isWithinDistThreshold && !InteractableUI.IsPointerDownOrOver )
                    {
                        RaceEditorStartPoint startPoint = Singleton<RaceEditorStartPoint>.Instance;

                        if( startPoint == null || !startPoint.IsOver )
                        {
                            // Deselect runs only when nothing editable is hovered and the basin
                            // outline is idle.
                            if( !RuntimeHandle.IsOverOne
                                && !InOutPoint.IsOverOne
                                && !Singleton<AddButtons>.Instance.IsOverOne
                                && !RaceEditorLegLine.IsOverOne )
                            {
                                if( Singleton<RaceEditorBasinOutline>.Instance == null || !Singleton<RaceEditorBasinOutline>.Instance.IsInteracting )
                                {
                                    DeselectAll();
                                }
                            }
                        }
                        // Fires for every short tap that is not over UI, whether or not
                        // DeselectAll ran.
                        m_onClickEvent?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Places the camera over the basin centre, at half of SizeMeter on both x and z (a 1000 m
        /// basin gives (500, m_yPosition, 500)), or at x = z = 0 when no outline exists. It also
        /// cancels all key and inertial motion.
        /// </summary>
        public void Recenter()
        {
            var basinOutline = Singleton<RaceEditorBasinOutline>.Instance;
            float halfSizeMeter = basinOutline != null ? basinOutline.SizeMeter * 0.5f : 0f;

            _Transform.position = new Vector3( halfSizeMeter, m_yPosition, halfSizeMeter );

            m_pressedKeyUpDown = PressedKeyType.None;
            m_pressedKeyLeftRight = PressedKeyType.None;

            m_currentPressTimeS = Vector2.zero;
            m_currentMoveSpeed = Vector3.zero;
        }

        public void DeselectAll()
        {
            RuntimeHandle.DeselectAll();
            GameObjectActiveToggle.DeactiveAll();
        }

        private void _UpdateZoom( float deltaTimeS )
        {
            // The wheel is ignored while the pointer is over UI, so scrolling a panel does not
            // zoom.
            float mouseWheel = InteractableUI.IsPointerDownOrOver ? 0f : Input.GetAxis( "Mouse ScrollWheel" );
            if( mouseWheel != 0 )
            {
                // Each wheel unit moves the target by 10 steps, clamped to the size range: a wheel
                // value of 0.1 with a step of 65 lowers the target by 65.
                m_cameraSizeTarget = Mathf.Min( Mathf.Max( m_cameraSizeTarget - mouseWheel * 10f * m_cameraSizeStep, m_minMaxSize.x ), m_minMaxSize.y );
            }

            float previousOrthoSize = m_camera.orthographicSize;
            // Each frame covers deltaTime times zoomSpeed of the remaining gap, which is about a
            // sixth at 60 fps with a speed of 10.
            float updatedOrthoSize = Mathf.Lerp( m_camera.orthographicSize, m_cameraSizeTarget, deltaTimeS * m_zoomSpeed );
            // Snapping within 0.1 lets the size actually reach the target, so IsMoving can become
            // false.
            if( Mathf.Abs( updatedOrthoSize - m_cameraSizeTarget ) < 0.1f )
            {
                updatedOrthoSize = m_cameraSizeTarget;
            }

            if( previousOrthoSize != updatedOrthoSize )
            {
                m_camera.orthographicSize = updatedOrthoSize;

                // t is previous / updated - 1. Zooming in from 100 to 80 gives 0.25, moving the
                // camera a quarter of the way toward the cursor. Zooming out gives a negative t,
                // and LerpUnclamped then moves it away.
                float t = previousOrthoSize < updatedOrthoSize ? ( previousOrthoSize / updatedOrthoSize - 1f ) : ( previousOrthoSize / updatedOrthoSize - 1f );

                Vector3 mouseWorldPosition = m_camera.ScreenToWorldPoint( Input.mousePosition );
                Vector3 currentPosition = _Transform.position;
                // Both points are set to the camera height, so the lerp moves the camera only
                // horizontally.
                mouseWorldPosition.y = currentPosition.y = m_yPosition;

                _Transform.position = Vector3.LerpUnclamped( currentPosition, mouseWorldPosition, t );

                // Keys pan slower when zoomed in: the ratio is proportional to the size, from
                // min/max at minimum size to 1 at maximum.
                m_moveSpeedRatio = updatedOrthoSize / m_minMaxSize.y;
            }
        }

        /// <summary>
        /// Pans while the left button is held and no other editor element is being interacted with.
        /// A drag can only begin on the frame the button goes down away from UI. Once begun, it
        /// continues while the button stays down, even over UI.
        /// </summary>
        private void _UpdateDrag( float deltaTimeS )
        {
            RaceEditorStartPoint startPoint = Singleton<RaceEditorStartPoint>.Instance;

            if( Input.GetMouseButton( 0 ) && ( startPoint == null || !startPoint.IsInteracting ) && !RuntimeHandle.IsInteractingWithOne && !InOutPoint.IsInteractingWithOne
                && !Singleton<AddButtons>.Instance.IsInteractingWithOne && !RaceEditorLegLine.IsInteractingWithOne &&
                ( Singleton<RaceEditorBasinOutline>.Instance == null || !Singleton<RaceEditorBasinOutline>.Instance.IsInteracting ) )
            {
                bool isDraggingOnceAtLeast = m_isDragging;
                if( !isDraggingOnceAtLeast && ( !Input.GetMouseButtonDown( 0 ) || InteractableUI.IsPointerDownOrOver ) )
                {
                    m_isDragging = false;
                    m_lastPointerPositionNullable = null;
                }
                else
                {
                    m_isDragging = true;

                    Vector2 currentScreenPosition = Input.mousePosition;

                    if( !m_lastPointerPositionNullable.HasValue )
                    {
                        // On the first drag frame the last position equals the current one, so the
                        // delta is zero.
                        m_lastPointerPositionNullable = currentScreenPosition;
                    }
                    Vector2 lastPointerPosition = m_lastPointerPositionNullable.Value;

                    // The first frame puts both samples at the press point with the same
                    // timestamp; later frames only update the end sample, so the tap test measures
                    // press against latest sample.
                    if( !isDraggingOnceAtLeast )
                    {
                        m_dragPositions[ 0 ].Position = currentScreenPosition;
                        m_dragPositions[ 0 ].TS = TimeUtils.UnixTimeStampNow;
                        m_dragPositions[ 1 ].Position = currentScreenPosition;
                        m_dragPositions[ 1 ].TS = m_dragPositions[ 0 ].TS;
                    }
                    else
                    {
                        m_dragPositions[ 1 ].Position = currentScreenPosition;
                        m_dragPositions[ 1 ].TS = TimeUtils.UnixTimeStampNow;
                    }

                    Vector3 currentMousePositionWorld = m_camera.ScreenToWorldPoint( currentScreenPosition );
                    currentMousePositionWorld.y = 0f;

                    Vector3 lastMousePositionWorld = m_camera.ScreenToWorldPoint( lastPointerPosition );
                    lastMousePositionWorld.y = 0f;

                    // Last minus current moves the camera opposite to the pointer, so the ground
                    // appears to follow the pointer.
                    Vector3 dragDeltaWorld = lastMousePositionWorld - currentMousePositionWorld;

                    // If either axis changes sign, the velocity is replaced by this frame's
                    // velocity. Otherwise the two are averaged, for example 100 and 300 give 200,
                    // which smooths the fling kept for after release.
                    if( Mathf.Sign( m_currentMoveSpeed.x ) != Mathf.Sign( dragDeltaWorld.x ) || Mathf.Sign( m_currentMoveSpeed.z ) != Mathf.Sign( dragDeltaWorld.z ) )
                    {
                        m_currentMoveSpeed = dragDeltaWorld / deltaTimeS;
                    }
                    else
                    {
                        m_currentMoveSpeed = ( m_currentMoveSpeed + dragDeltaWorld / deltaTimeS ) * 0.5f;
                    }

                    _Transform.position += dragDeltaWorld;

                    m_lastPointerPositionNullable = currentScreenPosition;
                }
            }
            else
            {
                m_isDragging = false;
                m_lastPointerPositionNullable = null;
            }
        }

        /// <summary>
        /// Each arrow axis ramps from min to max speed over m_timeSToMaxSpeed along the chosen
        /// easing curve, scaled by the zoom ratio. Opposite keys held together count as none. Space
        /// recenters and skips the arrow keys for that frame.
        /// </summary>
        private void _UpdatePressedKey( float deltaTimeS )
        {
            if( m_isDragging )
            {
                // Drag cancels key state, so keys used after a drag start again from min speed.
                m_currentPressTimeS = Vector2.zero;
                m_pressedKeyUpDown = m_pressedKeyLeftRight = PressedKeyType.None;
                return;
            }

            if( Input.GetKey( KeyCode.Space ) )
            {
                Recenter();
                return;
            }

            if( Input.GetKey( KeyCode.UpArrow ) && !Input.GetKey( KeyCode.DownArrow ) )
            {
                if( m_pressedKeyUpDown != PressedKeyType.Up )
                {
                    // A newly pressed key restarts the ramp at zero, which gives min speed.
                    m_currentPressTimeS.y = 0f;
                }
                else
                {
                    m_currentPressTimeS.y += deltaTimeS;
                }
                m_pressedKeyUpDown = PressedKeyType.Up;

                // With a 5 s ramp and 2.5 s held the curve input is 0.5; Min caps the eased value
                // at 1 once the hold outlasts the ramp.
                float movementAmount = Mathf.Min( Transitions.getTransition( m_transitionToMaxSpeed, m_currentPressTimeS.y / m_timeSToMaxSpeed ), 1f );

                // At the start of a press the speed is 3000 times the ratio, so 1500 at a ratio of
                // 0.5.
                m_currentMoveSpeed.z = Mathf.Lerp( m_minMoveSpeed.y, m_maxMoveSpeed.y, movementAmount ) * m_moveSpeedRatio;
            }
            else if( Input.GetKey( KeyCode.DownArrow ) && !Input.GetKey( KeyCode.UpArrow ) )
            {
                if( m_pressedKeyUpDown != PressedKeyType.Down )
                {
                    m_currentPressTimeS.y = 0f;
                }
                else
                {
                    m_currentPressTimeS.y += deltaTimeS;
                }
                m_pressedKeyUpDown = PressedKeyType.Down;

                float movementAmount = Mathf.Min( Transitions.getTransition( m_transitionToMaxSpeed, m_currentPressTimeS.y / m_timeSToMaxSpeed ), 1f );
                m_currentMoveSpeed.z = -Mathf.Lerp( m_minMoveSpeed.y, m_maxMoveSpeed.y, movementAmount ) * m_moveSpeedRatio;
            }
            else
            {
                // Releasing the key does not zero the speed; _UpdateDeceleration decays it.
                m_pressedKeyUpDown = PressedKeyType.None;
                m_currentPressTimeS.y = 0f;
            }

            if( Input.GetKey( KeyCode.RightArrow ) && !Input.GetKey( KeyCode.LeftArrow ) )
            {
                if( m_pressedKeyLeftRight != PressedKeyType.Right )
                {
                    m_currentPressTimeS.x = 0f;
                }
                else
                {
                    m_currentPressTimeS.x += deltaTimeS;
                }
                m_pressedKeyLeftRight = PressedKeyType.Right;

                float movementAmount = Mathf.Min( Transitions.getTransition( m_transitionToMaxSpeed, m_currentPressTimeS.x / m_timeSToMaxSpeed ), 1f );

                m_currentMoveSpeed.x = Mathf.Lerp( m_minMoveSpeed.x, m_maxMoveSpeed.x, movementAmount ) * m_moveSpeedRatio;
            }
            else if( Input.GetKey( KeyCode.LeftArrow ) && !Input.GetKey( KeyCode.RightArrow ) )
            {
                if( m_pressedKeyLeftRight != PressedKeyType.Left )
                {
                    m_currentPressTimeS.x = 0f;
                }
                else
                {
                    m_currentPressTimeS.x += deltaTimeS;
                }
                m_pressedKeyLeftRight = PressedKeyType.Left;

                float movementAmount = Mathf.Min( Transitions.getTransition( m_transitionToMaxSpeed, m_currentPressTimeS.x / m_timeSToMaxSpeed ), 1f );
                m_currentMoveSpeed.x = -Mathf.Lerp( m_minMoveSpeed.x, m_maxMoveSpeed.x, movementAmount ) * m_moveSpeedRatio;
            }
            else
            {
                m_pressedKeyLeftRight = PressedKeyType.None;
                m_currentPressTimeS.x = 0f;
            }
        }

        /// <summary>
        /// Axes with no key held decay by m_moveDecelFactor. When keys are held on both axes, the
        /// velocity keeps its direction but takes the average of the two component magnitudes as
        /// its length.
        /// </summary>
        private void _UpdateDeceleration()
        {
            if( m_isDragging )
            {
                return;
            }

            bool shouldDecelLeftRight = m_pressedKeyLeftRight == PressedKeyType.None;
            bool shouldDecelUpDown = m_pressedKeyUpDown == PressedKeyType.None;
            bool shouldAverage = true;

            if( shouldDecelLeftRight )
            {
                if( m_currentMoveSpeed.x != 0f )
                {
                    m_currentMoveSpeed.x *= m_moveDecelFactor;

                    if( Mathf.Abs( m_currentMoveSpeed.x ) < 0.1f )
                    {
                        m_currentMoveSpeed.x = 0f;
                    }
                }

                // Any decaying axis skips the averaging below.
                shouldAverage = false;
            }

            if( shouldDecelUpDown )
            {
                if( m_currentMoveSpeed.z != 0f )
                {
                    m_currentMoveSpeed.z *= m_moveDecelFactor;

                    if( Mathf.Abs( m_currentMoveSpeed.z ) < 0.1f )
                    {
                        m_currentMoveSpeed.z = 0f;
                    }
                }

                shouldAverage = false;
            }

            if( !shouldAverage )
            {
                return;
            }

            // With x 3000 and z 1000 the average is 2000, and normalizing then scaling gives about
            // (1897, 0, 632).
            float averageComponents = ( Mathf.Abs(m_currentMoveSpeed.x) + Mathf.Abs(m_currentMoveSpeed.z) ) * 0.5f;
            m_currentMoveSpeed = m_currentMoveSpeed.normalized * averageComponents;
        }
    }
}
