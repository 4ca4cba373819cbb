/*
 * Spawns race-course objects into a UI container when one of four sprite-swap buttons is clicked.
 * It also reports whether the pointer is pressing or hovering any of these buttons, so camera
 * input can ignore those gestures. Start routes every button's click to one dispatcher, which
 * compares the sender against each button and either calls the matching add method or toggles the
 * start point. Each add method instantiates a prefab, parents it to the container, places its
 * handle at screen position zero and optionally selects it. A single start line is tracked: adding
 * one stores it and disables its button, and OnStartLineRemoval clears it and re-enables the
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RaceEditor
{
    public class AddButtons : Singleton<AddButtons>
    {
        public const string TagStartLine = "RaceEditorStartLine";

        /// <summary>
        /// Returns null rather than throwing when no AddButtons instance exists. Otherwise it
        /// returns that instance's current start line, which is itself null before any start line
        /// is added and after removal.
        /// </summary>
        public static GameObject StartLineGameObject
        {
            get
            {
                AddButtons addButtons = Singleton<AddButtons>.Instance;
                if( addButtons == null )
                {
                    return null;
                }

                return addButtons.StartLineGo;
            }
        }

        [SerializeField]
        private SpriteSwapButton m_btnAddSimpleBuoy;
        [SerializeField]
        private SpriteSwapButton m_btnAddBuoysGate;
        [SerializeField]
        private SpriteSwapButton m_btnAddStartLine;
        [SerializeField]
        private SpriteSwapButton m_btnAddStartPoint;
        [SerializeField]
        private GameObject m_buoySimplePrefab;
        [SerializeField]
        private GameObject m_buoyGatePrefab;
        [SerializeField]
        private GameObject m_startLinePrefab;
        [SerializeField]
        private GameObject m_startPointGameObject;
        [SerializeField]
        private RectTransform m_objectsContainerRectTransform;

        /// <summary>
        /// Assigned only by AddStartLine and cleared only by OnStartLineRemoval.
        /// </summary>
        public GameObject StartLineGo { get; private set; }

        /// <summary>
        /// True while any of the four buttons is held down; the camera checks this before starting
        /// a pan drag.
        /// </summary>
        public bool IsInteractingWithOne => m_btnAddBuoysGate.IsDown || m_btnAddSimpleBuoy.IsDown || m_btnAddStartLine.IsDown || m_btnAddStartPoint.IsDown;
        /// <summary>
        /// True while the pointer hovers any of the four buttons; the camera checks this before
        /// treating a short tap as a deselecting click.
        /// </summary>
        public bool IsOverOne => m_btnAddBuoysGate.IsOver || m_btnAddSimpleBuoy.IsOver || m_btnAddStartLine.IsOver || m_btnAddStartPoint.IsOver;

        private void Start()
        {
            // All four buttons share one handler, which tells them apart by the button instance
            // passed in.
            m_btnAddSimpleBuoy.ClickListener += _OnAdd;
            m_btnAddBuoysGate.ClickListener += _OnAdd;
            m_btnAddStartLine.ClickListener += _OnAdd;
            m_btnAddStartPoint.ClickListener += _OnAdd;
        }

        /// <summary>
        /// Whoever removes the start line must call this. Without it the add button stays disabled
        /// and StartLineGo keeps its old reference.
        /// </summary>
        public void OnStartLineRemoval()
        {
            StartLineGo = null;
            m_btnAddStartLine.IsEnabled = true;
        }

        public RuntimeHandle AddSingleBuoy( bool shouldSelect = true )
        {
            GameObject go = Instantiate( m_buoySimplePrefab );
            go.name = m_buoySimplePrefab.name;
            // With worldPositionStays false, the prefab's local position, rotation and scale are
            // kept relative to the container instead of its world placement being preserved.
            go.transform.SetParent( m_objectsContainerRectTransform, worldPositionStays: false );
            // Activation happens after parenting, so a prefab stored inactive comes alive already
            // inside the container.
            go.SetActive( true );

            // The prefab must carry a RuntimeHandle; otherwise GetComponent returns null and the
            // following call throws.
            RuntimeHandle handle = go.GetComponent<RuntimeHandle>();
            handle.SetNewScreenPosition( Vector2.zero );
            handle.IsSelected = shouldSelect;

            return handle;
        }

        public RuntimeHandleWithRotation AddGate( bool shouldSelect = true )
        {
            GameObject go = Instantiate( m_buoyGatePrefab );
            go.name = m_buoyGatePrefab.name;
            go.transform.SetParent( m_objectsContainerRectTransform, worldPositionStays: false );
            go.SetActive( true );

            RuntimeHandleWithRotation handle = go.GetComponent<RuntimeHandleWithRotation>();
            handle.SetNewScreenPosition( Vector2.zero );
            handle.IsSelected = shouldSelect;

            return handle;
        }

        public RuntimeHandleWithRotation AddStartLine( bool shouldSelect = true )
        {
            GameObject go = Instantiate( m_startLinePrefab );
            go.name = m_startLinePrefab.name;
            go.transform.SetParent( m_objectsContainerRectTransform, worldPositionStays: false );
            go.SetActive( true );

            RuntimeHandleWithRotation handle = go.GetComponent<RuntimeHandleWithRotation>();
            handle.SetNewScreenPosition( Vector2.zero );
            handle.IsSelected = shouldSelect;

            // Disabling the button blocks adding a second start line from the UI until
            // OnStartLineRemoval re-enables it.
            m_btnAddStartLine.IsEnabled = false;

            StartLineGo = go;

            return handle;
        }

        public void ToggleStartPointVisibility()
        {
            m_startPointGameObject.SetActive( !m_startPointGameObject.activeSelf );
        }

        /// <summary>
        /// Each branch returns after its action, and a button matching none of the four does
        /// nothing.
        /// </summary>
        private void _OnAdd( SpriteSwapButton button )
        {
            if( button == m_btnAddSimpleBuoy )
            {
                AddSingleBuoy();
                return;
            }
            if( button == m_btnAddBuoysGate )
            {
                AddGate();
                return;
            }
            if( button == m_btnAddStartLine )
            {
                AddStartLine();
                return;
            }
            if( button == m_btnAddStartPoint )
            {
                ToggleStartPointVisibility();
                return;
            }
        }
    }
}
