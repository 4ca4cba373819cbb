/*
 * Gives a UI element press-and-hover feedback and click dispatch. Pointer handlers only record
 * hover and press flags and pick a target scale. Update then eases the target RectTransform's
 * scale, and optionally an anchored content offset, toward that target each frame. Awake must run
 * before the first Update, because it resolves the target transform and turns the serialized
 * offsets into absolute positions. Enabled state is shown through a CanvasGroup. Clicks go to the
 * normal listeners, or only to the override ones while any override is registered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//========================================
public class ButtonScaleOnMouse : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public object Data;

    /// <summary>
    /// These are the scales the target eases toward while hovered, while pressed and at rest.
    /// OnEnable and OnDisable snap straight to m_scaleUp.
    /// </summary>
    [SerializeField] public Vector3 m_scaleOver = new Vector3(1.05f, 1.05f, 1f);
    [SerializeField] public Vector3 m_scaleDown = new Vector3(0.95f, 0.95f, 1f);
    [SerializeField] public Vector3 m_scaleUp = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// This is the fraction of the remaining gap covered per second of frame time; see Update for
    /// the per-frame ratio.
    /// </summary>
    [SerializeField] protected float m_scaleSpeed = 15f;
    [SerializeField] protected RectTransform m_targetRectTransform;
    [SerializeField] protected bool m_isEnabled = true;
    [SerializeField] protected CanvasGroup m_canvasGroup;
    [SerializeField] protected float m_alphaOnDisable = 0.5f;
    /// <summary>
    /// When set, a disabled button keeps its CanvasGroup interactable and raycast-blocking, so it
    /// still receives clicks while drawn at m_alphaOnDisable.
    /// </summary>
    [SerializeField] protected bool m_isClickableIfDisable;
    [SerializeField] protected GameObject m_contentContainer;
    
    [SerializeField] protected Image m_targetImage;
    [SerializeField] protected RectTransform m_contentOffsetTransform;
    [SerializeField] protected bool m_shouldApplyOffset;
    /// <summary>
    /// These are entered as offsets from the content's starting anchored position, and Awake adds
    /// that position, so afterwards they hold absolute targets. Example: a start of (0, 10) and a
    /// down offset of (0, -4) give a pressed position of (0, 6).
    /// </summary>
    [SerializeField] protected Vector2 m_contentOffsetDown = Vector2.zero;
    [SerializeField] protected Vector2 m_contentOffsetOver = Vector2.zero;
    protected Vector2 m_contentOffsetOrigPosition;
    
    protected Vector3 m_targetScale;
    /// <summary>
    /// This is the snap threshold for both scale and content offset. Once the remaining x and y
    /// gaps are each within it, the value is set exactly to its target.
    /// </summary>
    protected Vector3 m_epislonScale = new Vector3(0.01f, 0.01f, 1f);
    protected bool m_isOver;
    protected bool m_isDown;

    //===========================================
    [SerializeField] protected UnityEvent m_onClickListener = new UnityEvent();
    [SerializeField] protected ButtonScaleOnMouseClickEvent m_onClickListenerThis = new ButtonScaleOnMouseClickEvent();

    /// <summary>
    /// Override listeners replace the serialized ones for as long as m_overrideListenerHashCodes is
    /// non-empty.
    /// </summary>
    protected UnityEvent m_onClickListenerOverride = new UnityEvent();
    protected ButtonScaleOnMouseClickEvent m_onClickListenerThisOverride = new ButtonScaleOnMouseClickEvent();
    /// <summary>
    /// The list holds one entry per registered override listener. OnPointerClick checks its count,
    /// not the events, to choose which set to fire.
    /// </summary>
    protected List<int> m_overrideListenerHashCodes = new List<int>();

    //===========================================
    protected CanvasGroup _CanvasGroup
    {
        get
        {
            // Uses the assigned group, else one already on this object, else adds a new one, so
            // IsEnabled can always write alpha and interactivity.
            if (m_canvasGroup == null)
            {
                if ((m_canvasGroup = GetComponent<CanvasGroup>()) == null)
                {
                    m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }

            return m_canvasGroup;
        }
    }

    //===========================================
    public virtual bool IsEnabled
    {
        get { return m_isEnabled; }
        set
        {
            m_isEnabled = value;

            if (_CanvasGroup != null)
            {
                // Example: with the default m_alphaOnDisable of 0.5, disabling halves the opacity.
                // blocksRaycasts follows interactable, so a disabled, non-clickable button lets
                // pointer events fall through to whatever lies behind it.
                _CanvasGroup.alpha = value ? 1f : m_alphaOnDisable;
                _CanvasGroup.interactable = value || m_isClickableIfDisable;
                _CanvasGroup.blocksRaycasts = _CanvasGroup.interactable;
            }
        }
    }

    public bool IsDown
    {
        get { return m_isDown; }
    }

    public bool IsOver
    {
        get { return m_isOver; }
    }

    public GameObject ContentContainer
    {
        get
        {
            // Falls back to the button's own object when no container is assigned.
            if (m_contentContainer == null)
            {
                m_contentContainer = gameObject;
            }

            return m_contentContainer;
        }
    }

    public Image TargetImage
    {
        get
        {
            if (m_targetImage == null)
            {
                // GetComponentInChildren checks this object before its children, so an Image on
                // the button itself is chosen first.
                m_targetImage = GetComponentInChildren<Image>();
            }

            return m_targetImage;
        }
    }

    //===========================================
    protected virtual void Awake()
    {
        if (m_targetRectTransform == null)
        {
            // With the same search order, the button's own RectTransform is chosen when it has
            // one.
            m_targetRectTransform = GetComponentInChildren<RectTransform>();
        }

        if (m_contentOffsetTransform == null)
        {
            m_contentOffsetTransform = m_targetRectTransform;
        }

        // The additions below turn relative offsets into absolute positions, and they rely on
        // running once per instance.
        m_contentOffsetOrigPosition = m_contentOffsetTransform.anchoredPosition;
        m_contentOffsetDown += m_contentOffsetOrigPosition;
        m_contentOffsetOver += m_contentOffsetOrigPosition;

        // Re-applies the serialized flag through the setter so the CanvasGroup matches it from the
        // start.
        IsEnabled = m_isEnabled;
    }

    //===========================================
    public virtual void OnEnable()
    {
        // Each enable starts at rest scale; hover and press state are rebuilt from later pointer
        // events.
        m_targetRectTransform.localScale = m_targetScale = m_scaleUp;
    }

    //===========================================
    private void OnDisable()
    {
        m_targetRectTransform.localScale = m_targetScale = m_scaleUp;
        // Clearing the flags keeps a hover or press that was in progress when the object was
        // disabled from carrying into the next enable.
        m_isOver = false;
        m_isDown = false;
    }

    //===========================================
    protected virtual void OnDestroy()
    {
        // Drops both listener sets, including the override hash-code list.
        RemoveAllClickListeners();
        RemoveAllOverrideClickListeners();
    }

    //===========================================
    void Update()
    {
        // Example: at 60 fps, 0.0167 s times 15 is about 0.25, so each frame closes a quarter of
        // the remaining gap. A frame longer than 1/15 s gives a ratio above 1, which Lerp clamps,
        // so the value snaps to the target.
        var speedRatio = Time.deltaTime * m_scaleSpeed;

        _UpdateScale(speedRatio);
        _UpdateOffset(speedRatio);
    }

    //===========================================
    public void OnPointerEnter(PointerEventData eventData)
    {
        m_isOver = true;
        // A pointer that re-enters while still pressed keeps the pressed scale.
        m_targetScale = m_isDown ? m_scaleDown : m_scaleOver;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_isOver = false;
        // Leaving while pressed also keeps the pressed scale, so dragging out of the button still
        // shows it as held.
        m_targetScale = m_isDown ? m_scaleDown : m_scaleUp;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_isDown = true;
        m_targetScale = m_scaleDown;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_isDown = false;
        // Release returns to the hover scale only if the pointer is still over the button.
        m_targetScale = m_isOver ? m_scaleOver : m_scaleUp;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Any registered override silences the normal listeners entirely. In either branch the
        // parameterless event fires before the one that receives this button.
        if (m_overrideListenerHashCodes.Count > 0)
        {
            if (m_onClickListenerOverride != null)
            {
                m_onClickListenerOverride.Invoke();
            }

            if (m_onClickListenerThisOverride != null)
            {
                m_onClickListenerThisOverride.Invoke(this);
            }
        }
        else
        {
            if (m_onClickListener != null)
            {
                m_onClickListener.Invoke();
            }

            if (m_onClickListenerThis != null)
            {
                m_onClickListenerThis.Invoke(this);
            }
        }
    }

    //===========================================
    public void AddClickListener(UnityAction listener)
    {
        if (listener != null)
        {
            m_onClickListener.AddListener(listener);
        }
    }

    public void AddClickListener(UnityAction<ButtonScaleOnMouse> listener)
    {
        if (listener != null)
        {
            m_onClickListenerThis.AddListener(listener);
        }
    }

    public void AddOverrideClickListener(UnityAction listener)
    {
        if (listener != null)
        {
            m_onClickListenerOverride.AddListener(listener);
            // Adding the same listener twice stores two hash codes, and a removal takes out
            // all of them, as the event drops every copy.
            m_overrideListenerHashCodes.Add(listener.GetHashCode());
        }
    }

    public void AddOverrideClickListener(UnityAction<ButtonScaleOnMouse> listener)
    {
        if (listener != null)
        {
            m_onClickListenerThisOverride.AddListener(listener);
            m_overrideListenerHashCodes.Add(listener.GetHashCode());
        }
    }

    //===========================================
    public void RemoveClickListener(UnityAction listener)
    {
        if (listener != null)
        {
            m_onClickListener.RemoveListener(listener);
        }
    }

    public void RemoveClickListener(UnityAction<ButtonScaleOnMouse> listener)
    {
        if (listener != null)
        {
            m_onClickListenerThis.RemoveListener(listener);
        }
    }

    public void RemoveClickListenerOverride(UnityAction listener)
    {
        if (listener != null)
        {
            m_onClickListenerOverride.RemoveListener(listener);
            m_overrideListenerHashCodes.RemoveAll(h => h == listener.GetHashCode());
        }
    }

    public void RemoveClickListenerOverride(UnityAction<ButtonScaleOnMouse> listener)
    {
        if (listener != null)
        {
            m_onClickListenerThisOverride.RemoveListener(listener);
            m_overrideListenerHashCodes.RemoveAll(h => h == listener.GetHashCode());
        }
    }

    public virtual void RemoveAllClickListeners()
    {
        m_onClickListener.RemoveAllListeners();
        m_onClickListenerThis.RemoveAllListeners();
    }

    /// <summary>
    /// Emptying the hash-code list is what hands clicks back to the normal listeners.
    /// </summary>
    public void RemoveAllOverrideClickListeners()
    {
        m_onClickListenerOverride.RemoveAllListeners();
        m_onClickListenerThisOverride.RemoveAllListeners();
        m_overrideListenerHashCodes.Clear();
    }

    //===========================================
    private void _UpdateScale(float speedRatio)
    {
        var currentScale = m_targetRectTransform.localScale;

        // An exact match means an earlier snap already landed, so the transform is not rewritten
        // every frame.
        if (currentScale == m_targetScale)
        {
            return;
        }

        m_targetRectTransform.localScale = Vector3.Lerp(currentScale, m_targetScale, speedRatio);

        // The gap is measured before this frame's step, and z is not compared. Example: current
        // 1.0, target 1.05 and ratio 0.25 give 1.0125 with a gap of 0.05, so there is no snap.
        // Later frames shrink the gap until it is within 0.01, and then the target is set exactly.
        var diff = m_targetScale - currentScale;
        if (Mathf.Abs(diff.x) <= m_epislonScale.x && Mathf.Abs(diff.y) <= m_epislonScale.y)
        {
            m_targetRectTransform.localScale = m_targetScale;
        }
    }

    private void _UpdateOffset(float speedRatio)
    {
        if (!m_shouldApplyOffset)
        {
            return;
        }

        var currentPosition = m_contentOffsetTransform.anchoredPosition;
        // Press takes priority over hover, and hover over rest. The positions are the absolute
        // ones prepared in Awake.
        var targetPosition = m_isDown ? m_contentOffsetDown : (m_isOver ? m_contentOffsetOver : m_contentOffsetOrigPosition);

        if (currentPosition == targetPosition)
        {
            return;
        }

        m_contentOffsetTransform.anchoredPosition = Vector2.Lerp(currentPosition, targetPosition, speedRatio);

        var diff = targetPosition - currentPosition;
        if (Mathf.Abs(diff.x) <= m_epislonScale.x && Mathf.Abs(diff.y) <= m_epislonScale.y)
        {
            m_contentOffsetTransform.anchoredPosition = targetPosition;
        }
    }
}
