/*
 * Keeps a vertical ScrollRect, an optional Slider and top and bottom shadows in step. Update
 * watches the content's child count and height, and when either changes it re-enables scrolling
 * and may snap to m_defaultnormalizedValue. Otherwise it turns scrolling off while the content
 * fits the viewport and back on once the content outgrows it. The slider and ScrollRect drive each
 * other through the listeners added in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBehavior : MonoBehaviour
{
  [SerializeField]
  private ScrollRect m_scrollRect;

  [SerializeField]
  private Slider m_slider;

  [SerializeField]
  private GameObject m_shadowBot;

  [SerializeField]
  private GameObject m_shadowTop;

  [SerializeField]
  private GameObject m_deactivatableContainer;

  [SerializeField]
  private bool m_deactivateOnDisable;

  [SerializeField]
  private bool m_canResetIfWasInDefaultNormalizedValue;

  [SerializeField]
  private bool m_shouldResetOnEnabled;

  private bool m_isEnabled = true;

  [SerializeField]
  private bool m_canDisable = true;

  [SerializeField]
  private bool m_resetOnDisable = true;

  /// <summary>
  /// NaN here and -1 below force the first Update into the layout-change branch.
  /// </summary>
  private float m_contentRectHeight = float.NaN;

  private int m_numChildren = -1;

  [SerializeField]
  private float m_defaultnormalizedValue = 1;

  [SerializeField]
  private bool m_canResetToDefaultNormalizedValue = true;

  private float m_previousNormalizedPosition = float.NaN;

  /// <summary>
  /// This is true if m_canResetToDefaultNormalizedValue is set, or if the previous position was
  /// within 0.001 of the default end. For a default of 1, a previous position of 0.9995 resets but
  /// 0.8 does not.
  /// </summary>
  private bool _ShouldResetToDefaultNormalizedValue
  {
    get
    {
      if (m_canResetIfWasInDefaultNormalizedValue)
      {
        if (m_defaultnormalizedValue < 0.5f)
        {
          if (m_previousNormalizedPosition <= m_defaultnormalizedValue + 0.001f)
            return true;
        }
        else if (m_previousNormalizedPosition >= m_defaultnormalizedValue - 0.001f)
          return true;
      }
      return m_canResetToDefaultNormalizedValue;
    }
  }

  void Start()
  {
    m_scrollRect.onValueChanged.AddListener(OnScrollValueChange);
    
    if (m_slider != null)
      m_slider.onValueChanged.AddListener(OnSliderMoved);
  }

  void OnEnable()
  {
    if(m_shouldResetOnEnabled)
      ResetToDefaultNormalizedPosition();
    else
      m_previousNormalizedPosition = m_scrollRect.verticalNormalizedPosition;
    // Updates state, slider and shadows at once rather than waiting a frame.
    Update();
  }

  void OnDisable()
  {
    if (m_resetOnDisable)
      ResetToDefaultNormalizedPosition();
    else
      m_previousNormalizedPosition = m_scrollRect.verticalNormalizedPosition;
  }

  void Update()
  {
    // Deactivating this object itself also stops further Updates.
    if (m_deactivateOnDisable && !m_isEnabled)
    {
      if (m_deactivatableContainer != null)
        m_deactivatableContainer.SetActive(false);
      else
        gameObject.SetActive(false);
      return;
    }

    int childCount = m_scrollRect.content.childCount;
    if ((m_numChildren != childCount) || float.IsNaN(m_contentRectHeight) || m_contentRectHeight != m_scrollRect.content.rect.height)
    {
      m_numChildren = childCount;
      m_contentRectHeight = m_scrollRect.content.rect.height;
      m_isEnabled = true;

      m_scrollRect.enabled = true;
      LayoutRebuilder.ForceRebuildLayoutImmediate(m_scrollRect.GetComponent<RectTransform>());

      bool shouldResetToDefaultNormalizedValue = _ShouldResetToDefaultNormalizedValue;

      if (shouldResetToDefaultNormalizedValue)
        m_scrollRect.verticalNormalizedPosition = m_defaultnormalizedValue;

      if (m_slider != null)
      {
        m_slider.interactable = true;
        if(shouldResetToDefaultNormalizedValue)
          m_slider.normalizedValue = m_defaultnormalizedValue;
      }
      m_previousNormalizedPosition = m_scrollRect.verticalNormalizedPosition;
      return;
    }
    // This is recorded every frame, so a layout change sees the position from just before it.
    m_previousNormalizedPosition = m_scrollRect.verticalNormalizedPosition;
    if (m_isEnabled && m_canDisable)
    {
      // When the content fits, the view snaps to the default, the ScrollRect and slider are
      // disabled and both shadows are hidden.
      if (m_contentRectHeight <= m_scrollRect.viewport.rect.height)
      {
        if (m_slider != null)
        {
          m_slider.normalizedValue = m_defaultnormalizedValue;
          m_slider.interactable = false;
        }
        m_scrollRect.verticalNormalizedPosition = m_defaultnormalizedValue;
        m_scrollRect.enabled = false;
        m_isEnabled = false;
        _RefreshShadows(true);
      }
      else
      {
        _RefreshShadows(false);
      }
    }
    else
    {
      // With m_canDisable false this runs every frame and hides the shadows while the content
      // fits, without disabling scrolling.
      if (m_contentRectHeight > m_scrollRect.viewport.rect.height)
      {
        if (m_slider != null)
          m_slider.interactable = true;

        m_scrollRect.enabled = true;
        m_isEnabled = true;
        _RefreshShadows();
      }
      else
        _RefreshShadows(true);
    }
  }

  public void ResetToDefaultNormalizedPosition()
  {
    if (!gameObject.activeInHierarchy)
      return;

      if (m_slider != null)
      m_slider.normalizedValue = m_defaultnormalizedValue;
    if (m_scrollRect != null)
      m_scrollRect.verticalNormalizedPosition = m_defaultnormalizedValue;
    _RefreshShadows();
    m_previousNormalizedPosition = m_defaultnormalizedValue;
  }

  private void _RefreshShadows(bool shouldDeactivate = false)
  {
    if (shouldDeactivate)
    {
      if (m_shadowTop != null && m_shadowTop.activeSelf)
        m_shadowTop.SetActive(false);
      if (m_shadowBot != null && m_shadowBot.activeSelf)
        m_shadowBot.SetActive(false);
      return;
    }
    bool show;
    // 1 is the top. SetActive is called only when a shadow's state changes.
    if (m_shadowTop != null && (show = m_scrollRect.verticalNormalizedPosition < 0.99f) != m_shadowTop.activeSelf)
      m_shadowTop.SetActive(show);
    if (m_shadowBot != null && (show = m_scrollRect.verticalNormalizedPosition > 0.01f) != m_shadowBot.activeSelf)
      m_shadowBot.SetActive(show);
  }

  public float GetValueSlider()
  {
    if (m_slider == null)
      return m_scrollRect.verticalNormalizedPosition;
    return m_slider.value;
  }

  /// <summary>
  /// This sets both the ScrollRect and the slider to value directly.
  /// </summary>
  public void ForceValue(float value)
  {
    OnSliderMoved(value);
    OnScrollValueChange(value);
  }

  public void OnSliderMoved(float value)
  {
    m_scrollRect.verticalNormalizedPosition = value;
  }

  public void OnScrollValueChange(Vector2 value)
  {
    if (m_slider == null)
      return;
    if (float.IsNaN(value.y))
      m_slider.normalizedValue = m_scrollRect.verticalNormalizedPosition;
    else
      m_slider.normalizedValue = value.y;
  }

  public void OnScrollValueChange(float value = float.NaN)
  {
    if (m_slider == null)
      return;
    if(float.IsNaN(value))
      m_slider.normalizedValue = m_scrollRect.verticalNormalizedPosition;
    else
      m_slider.normalizedValue = value;
  }
}
