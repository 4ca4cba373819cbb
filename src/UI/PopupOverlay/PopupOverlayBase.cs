/*
 * Base popup behaviour: a popup moves between Hidden, Loading and Showing, and carries an
 * inspector priority and type that the lobby manager uses to queue it. Show starts the _Init
 * coroutine, which subclasses may override. Hide runs the stored hide callback once, then resets
 * the popup to Hidden with its container off.
 */
using System;
using System.Collections;
using UnityEngine;


namespace UI.PopupOverlay
{
    public class PopupOverlayBase : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// Clamps at High; GetLowerPriority clamps at 0.
        /// </summary>
        public static PopupPriority GetHigherPriority(PopupPriority priority)
        {
            return (priority == PopupPriority.High) ? priority : (PopupPriority)((int)priority + 1);
        }

        public static PopupPriority GetLowerPriority(PopupPriority priority)
        {
            return ((int)priority == 0) ? priority : (PopupPriority)((int)priority - 1);
        }


        public static PopupPriority HighestPriority
        {
            get
            {
                return PopupPriority.High;
            }
        }

        public bool IsInit { get; protected set; }

        public PopupPriority Priority
        {
            get
            {
                return m_priority;
            }
        }

        public PopupType Type
        {
            get
            {
                return m_type;
            }
        }

        public PopupState State { get; protected set; }
        #endregion


        #region Lifecycle
        private void Awake()
        {
            _Reset();
        }
        #endregion


        #region Core
        /// <summary>
        /// A popup that is already Showing only swaps its hide callback; otherwise any running
        /// _Init is stopped and restarted with the new data.
        /// </summary>
        public virtual void Show(Action hideCallback = null, object data = null)
        {
            if (State == PopupState.Showing)
            {
                m_hideCallback = hideCallback;
                return;
            }

            StopAllCoroutines();
            StartCoroutine(_Init(data, hideCallback));
        }

        /// <summary>
        /// Without force, hiding an already Hidden popup does nothing, so its callback doesn't run
        /// twice. The callback runs before the coroutines stop and the reset, and is cleared right
        /// after it runs.
        /// </summary>
        public void Hide(bool shouldForce)
        {
            if (!shouldForce && State == PopupState.Hidden)
            {
                return;
            }

            if (m_hideCallback != null)
            {
                m_hideCallback();
                m_hideCallback = null;
            }
            StopAllCoroutines();
            _Reset();
        }

        public void Hide()
        {
            Hide(false);
        }
        #endregion





        #region Controls
#pragma warning disable


        [SerializeField]
        protected GameObject m_container;
        [SerializeField]
        protected PopupPriority m_priority;
        [SerializeField]
        protected PopupType m_type;
#pragma warning restore
        #endregion


        #region Methods
        protected Action m_hideCallback;

        /// <summary>
        /// Overrides must end with IsInit true, the container active and State set to Showing, as
        /// here; the one-frame yield keeps State at Loading for at least one frame.
        /// </summary>
        protected virtual IEnumerator _Init(object data, Action hideCallback = null)
        {
            _Reset();

            m_hideCallback = hideCallback;

            State = PopupState.Loading;

            yield return null;

            IsInit = true;

            m_container.SetActive(true);
            State = PopupState.Showing;
        }

        /// <summary>
        /// Also called from Awake, so each popup starts Hidden with its container off.
        /// </summary>
        protected virtual void _Reset()
        {
            m_hideCallback = null;

            IsInit = false;

            m_container.SetActive(false);
            State = PopupState.Hidden;
        }
        #endregion
    }
}
