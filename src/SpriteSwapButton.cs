using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Wraps a Unity UI Button, adding sprite swap, per-state colours, alpha handling and a press
/// offset for child graphics. State is tracked here rather than through the Button's own
/// transitions, and visuals are reapplied only when that state changes.
/// </summary>
[RequireComponent(typeof(Button))]
public class SpriteSwapButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Remembers a child's anchored position at capture time, so offsets are always applied from
	/// that origin and never accumulate.
	/// </summary>
	[Serializable]
	public struct GraphicChild
	{
		[SerializeField]
		private RectTransform m_rectTransform;
		[SerializeField]
		private Vector2 m_origPosition;

		public GraphicChild(GameObject gameObject)
		{
			m_rectTransform = gameObject.GetComponent<RectTransform>();
			m_origPosition = m_rectTransform.anchoredPosition;
		}

		public void ApplyOffset(Vector2 offset)
		{
			m_rectTransform.anchoredPosition = m_origPosition + offset;
		}

		/// <summary>
		/// Hashing by the RectTransform lets the Contains check during init spot the same child
		/// twice, as long as equality agrees with the hash.
		/// </summary>
		public override int GetHashCode()
		{
			return m_rectTransform == null ? base.GetHashCode() : m_rectTransform.GetHashCode();
		}
	}

	[Serializable]
	public struct PointerStatus
	{
		public bool Over;
		public bool Down;
	}

	[Serializable]
	public struct Sprites
	{
		public Sprite Down;
		public Sprite Over;
	}

	[Serializable]
	public struct SpriteColor
	{
		public Color Color;
		public bool ShouldOverride;
		public bool ShouldOnlyUserAlpha;
	}

	[Serializable]
	public struct SpriteColors
	{
		public SpriteColor Up;
		public SpriteColor Down;
		public SpriteColor Over;
		public SpriteColor Disable;
	}

	// Button.
	public Action<SpriteSwapButton> ClickListener;

	// These are our main values - Enability is obvious - User can click even if he can't
	[Header("Setup")]
	[SerializeField]
	public bool m_canClickIfDisabled;
	[SerializeField]
	private bool m_startAsEnabled = true;
	[SerializeField]
	private bool m_shouldSwapSprite = true;
	[SerializeField]
	[Range(0.1f, 1000f)]
	private float m_alphaSpeed = 10;
	[SerializeField]
	private RectTransform m_offsetContainer;
	[SerializeField]
	private bool m_shouldAnimateAlpha;
	/// <summary>
	/// NaN means no target has been set yet; Update skips the alpha animation until _ApplyColor
	/// sets both targets.
	/// </summary>
	private float m_currentTargetAlphaButton = float.NaN;
	private float m_currentTargetAlphaCanvas = float.NaN;
	[SerializeField]
	private bool m_canApplyAlphaToContent = true;

	[Header("Graphics")]
	[SerializeField]
	protected Button m_button = null;
	[SerializeField]
	private Sprites m_sprites = new Sprites();
	[SerializeField]
	private float m_biColorShaderTresholdsOffset = 0.008f;
	/// <summary>
	/// Set only when the button material exposes both threshold properties; null turns off the
	/// pressed threshold shift.
	/// </summary>
	private Vector2? m_biColorShaderTresholds = null;
	private Material m_buttonMaterial = null;

	[Header("Colors")]
	[SerializeField]
	protected SpriteColors m_spriteColors = new SpriteColors();
	[SerializeField]
	protected float m_alphaMultiplierOnDisable = 0.5f;
	protected Color m_mainColor = Color.white;
	[SerializeField]
	private bool disableColorSwap = false;

	[Header("Position")]
	[SerializeField]
	private Vector2 m_pressChildrenOffset = Vector2.zero;

	// Status
	private bool m_isEnabled = true;
	/// <summary>
	/// Holds the last enability applied through IsEnabled, so Update can tell an outside change to
	/// Button.interactable from one this class made.
	/// </summary>
	private bool m_lastIsEnabled = true;
	protected PointerStatus m_pointerStatus = new PointerStatus();
	protected PointerStatus m_prevPointerStatus = new PointerStatus();
	protected bool m_isInit = false;
	protected int m_currentDownTouchId = -1;
	private CanvasGroup m_canvasGroup;
	[SerializeField]
	private List<GraphicChild> m_graphicChildren = new List<GraphicChild>();

	public int CurrentDownTouchId { get { return m_currentDownTouchId; } }
	public bool IsDown { get { return m_pointerStatus.Down; } }
	public bool IsOver { get { return m_pointerStatus.Over; } }
	public bool CanClickIfDisabled
	{
		get { return m_canClickIfDisabled; }
		set
		{
			m_canClickIfDisabled = value;
			// Re-runs the setter so interactable and the pointer state reflect the new flag at
			// once.
			IsEnabled = m_isEnabled;
		}
	}
	public virtual bool IsEnabled
	{
		get { return m_isEnabled; }
		set
		{
			m_isEnabled = value;
			m_lastIsEnabled = value;

			// If this is turned off, we still want to be able to receive button clicks. So we just set it active 
			// and set the interactable.
			Button.enabled = true;

			// Cache the status for init
			if (!m_isInit)
			{
				m_startAsEnabled = value;
				return;
			}

			if (!value)
			{
				// We set this according to the flag
				Button.interactable = m_canClickIfDisabled;
				_CanvasGroup.interactable = m_canClickIfDisabled;

				// If we can't click, we need to make sure the we remove any status we have acquired while we were disabled 
				// as we might start out already hovered, but we won't receive an exit event, can'r receive click events 
				// or change the colors.
				if (!m_canClickIfDisabled)
				{
					m_pointerStatus.Down = false;
					m_pointerStatus.Over = false;
					m_prevPointerStatus.Down = false;
					m_prevPointerStatus.Over = false;
					m_currentDownTouchId = -1;
				}
			}
			else
			{
				// Then we do not care about anything and just set the opposite of our flag.
				Button.interactable = true;
				_CanvasGroup.interactable = true;
			}

			// We might want to do some visual changes, so lets make sure we swap the status.
			_ApplyStatusChange();
		}
	}
	public Color MainColor
	{
		get { return m_mainColor; }
		set
		{
			m_mainColor = value;
			_SetupColors();
			_ApplyColor();
		}
	}
	public Button Button
	{
		get
		{
			if (m_button == null)
			{
				m_button = this.GetComponent<Button>();
			}

			return m_button;
		}
	}
	protected CanvasGroup _CanvasGroup
	{
		get
		{
			if (m_canvasGroup == null)
			{
				// Added on demand, because interactability and content alpha are both driven
				// through a CanvasGroup.
				m_canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
				if (m_canvasGroup == null)
				{
					m_canvasGroup = this.gameObject.AddComponent<CanvasGroup>();
				}
			}

			return m_canvasGroup;
		}
	}

	// Completely override this so we wont get the default pointer events
	public void OnPointerEnter(PointerEventData eventData) { if (!m_canClickIfDisabled && !m_isEnabled) return; _OnEnter(eventData); }
	public void OnPointerExit(PointerEventData eventData) { if (!m_canClickIfDisabled && !m_isEnabled) return; _OnExit(eventData); }
	public void OnPointerDown(PointerEventData eventData) { if (!m_canClickIfDisabled && !m_isEnabled) return; _OnDown(eventData); }
	public void OnPointerUp(PointerEventData eventData) { if (!m_canClickIfDisabled && !m_isEnabled) return; _OnUp(eventData); }

	protected void _Init()
	{
		// Setup the core functionality
		Button.onClick.AddListener(_OnClick);

		// Set the default status
		m_pointerStatus.Over = false;
		m_pointerStatus.Down = false;
		m_prevPointerStatus.Over = false;
		m_prevPointerStatus.Down = false;

		// Setup the offset container if we have one
		if (m_offsetContainer == null)
		{
			m_offsetContainer = Button.GetComponent<RectTransform>();
		}

		// Get the offset children and store their default values
		if (m_graphicChildren == null || m_graphicChildren.Count == 0)
		{
			int count = m_offsetContainer.childCount;
			for (int i = 0; i < count; i++)
			{
				var child = m_offsetContainer.GetChild(i);
				if (child == null)
					continue;

				var childGo = child.gameObject;
				if (childGo == null)
					continue;

				GraphicChild childObj = new GraphicChild(childGo);

				if (!m_graphicChildren.Contains(childObj))
				{
					m_graphicChildren.Add(childObj);
				}
			}
		}

		// If we want to override the main color we set it now
		MainColor = m_spriteColors.Up.ShouldOverride && !m_spriteColors.Up.ShouldOnlyUserAlpha ? m_spriteColors.Up.Color : Button.image.color;

		// Set the material, if any
		m_buttonMaterial = Button.image != null ? Button.image.material : null;
		if (m_buttonMaterial != null && m_buttonMaterial.HasProperty("_ColorMinTresholdRatio") && m_buttonMaterial.HasProperty("_ColorMaxTresholdRatio"))
		{
			// Use a private copy so threshold changes affect only this button.
			m_buttonMaterial = new Material(m_buttonMaterial);
			Button.image.material = m_buttonMaterial;
			m_biColorShaderTresholds = new Vector2(m_buttonMaterial.GetFloat("_ColorMinTresholdRatio"), m_buttonMaterial.GetFloat("_ColorMaxTresholdRatio"));
		}
		else
		{
			m_biColorShaderTresholds = null;
		}

		// Setup the sprite swap functionality
		if (m_shouldSwapSprite)
		{
			Button.transition = Selectable.Transition.SpriteSwap;
			SpriteState state = new SpriteState();
			if (m_sprites.Down != null)
			{
				state.pressedSprite = m_sprites.Down;
			}
			if (m_sprites.Over != null)
			{
				state.highlightedSprite = m_sprites.Over;
			}
			Button.spriteState = state;

			Button.enabled = true;
		}

		// Remember that this is a gameobject and it might be disabled in inspector. 
		// So OnEnable might not get called at all, so we do the initialization here.
		m_isInit = true;

		// Set enability again, this time through the property.
		IsEnabled = m_startAsEnabled;
	}

	protected virtual void OnEnable()
	{
		// Reset this to a default value always
		m_currentDownTouchId = -1;

		if (!m_isInit)
		{
			_Init();
		}

		// If we are enabling, this will reset it to the up state. If we are disabling and coming back, this will reset it to 
		// the "enabled" state.
		_ApplyStatusChange();
	}

	protected virtual void OnDisable()
	{
		// Reset this to a default value always
		m_currentDownTouchId = -1;

		// We switched off, so lets reset the status.
		m_pointerStatus.Over = false;
		m_pointerStatus.Down = false;
		m_prevPointerStatus.Over = false;
		m_prevPointerStatus.Down = false;

		// We might have to reset the alpha value
		Button.enabled = true;

		// This will reset us.
		_ApplyStatusChange();
	}

    protected virtual void Update()
    {
        // If we weren't initialized, init ourselves now. This can happen when we are disabled by default.
        if (!m_isInit)
        {
            _Init();
            return;
        }

		// If we should use the alpha animation and it doesn't have an invalid value
		if (m_shouldAnimateAlpha && !float.IsNaN(m_currentTargetAlphaButton) && !float.IsNaN(m_currentTargetAlphaCanvas))
		{
			// Just local variable for caching
			Color color;
			float colorAlpha;

			// Update the button alpha
			color = Button.image.color;
			if (color.a != m_currentTargetAlphaButton)
			{
				colorAlpha = Mathf.Lerp(color.a, m_currentTargetAlphaButton, Time.deltaTime * m_alphaSpeed);
				if (Mathf.Abs(colorAlpha - m_currentTargetAlphaButton) < 0.01f)
				{
					colorAlpha = m_currentTargetAlphaButton;
				}

				color.a = colorAlpha;
				Button.image.color = color;
			}

			// Update the content alpha
			colorAlpha = _CanvasGroup.alpha;
			if (colorAlpha != m_currentTargetAlphaCanvas)
			{
				colorAlpha = Mathf.Lerp(colorAlpha, m_currentTargetAlphaCanvas, Time.deltaTime * m_alphaSpeed);
				if (Mathf.Abs(colorAlpha - m_currentTargetAlphaCanvas) < 0.01f)
				{
					colorAlpha = m_currentTargetAlphaCanvas;
				}

				_CanvasGroup.alpha = colorAlpha;
			}
		}

		// We need to support an alternative way of "enablity", we can control the interactability of the button from 
		// outside of this script. So the problem is how to differentiate between an actual IsEnabled change and a change 
		// circumstantial to can click if disabled flag being true or false. So we do the following. If the last IsEnabled 
		// value was false, but interactable is true, that means we just triggered an event so we need to set enability 
		// accordingly. If the last IsEnabled value was true and we needed to set to false, IsEnabled will get called to change 
		// the interactable value, so it's already in the right state, we don't have to do anything.
		if ((Button.interactable && !m_canClickIfDisabled) != m_lastIsEnabled)
		{
			IsEnabled = Button.interactable;
		}

		// If the status didn't change, then we are done.
		if (m_prevPointerStatus.Over == m_pointerStatus.Over && m_prevPointerStatus.Down == m_pointerStatus.Down)
		{
			return;
		}

		// If the status changed, then we set the change.
		m_prevPointerStatus.Over = m_pointerStatus.Over;
		m_prevPointerStatus.Down = m_pointerStatus.Down;

		// We might want to do some visual changes, so lets make sure we swap the status.
		_ApplyStatusChange();
	}

	private void OnDestroy()
	{
		if (m_biColorShaderTresholds.HasValue && m_buttonMaterial != null)
		{
			Destroy(m_buttonMaterial);
		}
	}

	public void SetEnability(bool canEnable, bool canClickIfDisabled)
	{
		m_canClickIfDisabled = canClickIfDisabled;
		IsEnabled = canEnable;
	}

	/// <summary>
	/// Any state without its own override falls back to the main colour.
	/// </summary>
	private void _SetupColors()
	{
		if (!m_spriteColors.Up.ShouldOverride)
		{
			m_spriteColors.Up.Color = m_mainColor;
		}
		if (!m_spriteColors.Down.ShouldOverride)
		{
			m_spriteColors.Down.Color = m_mainColor;
		}
		if (!m_spriteColors.Over.ShouldOverride)
		{
			m_spriteColors.Over.Color = m_mainColor;
		}
		if (!m_spriteColors.Disable.ShouldOverride)
		{
			m_spriteColors.Disable.Color = m_mainColor;
		}
	}

	protected void _ApplyStatusChange()
	{
		// We have to apply the offset in case we are using it to the children, besides the sprite change if we support it.
		_ApplyOffsetToChildren();

		// We have to apply the color if we support it, if we don't we are done.
		_ApplyColor();
	}

	private void _ApplyOffsetToChildren()
	{
		// Check if we have to apply the offset - We need to be "interactable" and need to be pressed
		var isPressed = (m_isEnabled || m_canClickIfDisabled) && m_pointerStatus.Over && m_pointerStatus.Down;
		var offset = isPressed ? m_pressChildrenOffset : Vector2.zero;

		int count = m_graphicChildren != null ? m_graphicChildren.Count : 0;
		for (int i = 0; i < count; i++)
		{
			m_graphicChildren[i].ApplyOffset(offset);
		}

		if (!m_biColorShaderTresholds.HasValue)
			return;

		// Update the shader treshold (kind of a hacky way of doing this)
		if (isPressed)
		{
			m_buttonMaterial.SetFloat("_ColorMinTresholdRatio", m_biColorShaderTresholds.Value.x + m_biColorShaderTresholdsOffset);
			m_buttonMaterial.SetFloat("_ColorMaxTresholdRatio", m_biColorShaderTresholds.Value.y + m_biColorShaderTresholdsOffset);
		}
		else
		{
			m_buttonMaterial.SetFloat("_ColorMinTresholdRatio", m_biColorShaderTresholds.Value.x);
			m_buttonMaterial.SetFloat("_ColorMaxTresholdRatio", m_biColorShaderTresholds.Value.y);
		}
	}

	protected virtual void _ApplyColor()
	{
		if (disableColorSwap)
			return;

		// This is what we are going to set the color to
		var color = m_mainColor;
		var shouldOverrideColor = false;

		// If we are enabled
		if (m_isEnabled)
		{
			// If we are over
			if (m_pointerStatus.Over)
			{
				// If we are down
				if (m_pointerStatus.Down)
				{
					// If we are overriding the color
					if (m_spriteColors.Down.ShouldOnlyUserAlpha)
					{
						color.a = m_spriteColors.Down.Color.a;
					}
					else
					{
						color = m_spriteColors.Down.Color;
					}
					if (m_spriteColors.Down.ShouldOverride)
					{
						shouldOverrideColor = true;
					}
				}
				else
				{
					// If we are overriding the color
					if (m_spriteColors.Over.ShouldOnlyUserAlpha)
					{
						color.a = m_spriteColors.Over.Color.a;
					}
					else
					{
						color = m_spriteColors.Over.Color;
					}
					if (m_spriteColors.Over.ShouldOverride)
					{
						shouldOverrideColor = true;
					}
				}
			}
			else
			{
				// We are just over
				if (m_pointerStatus.Down)
				{
					// If we are down
					// If we are overriding the color
					if (m_spriteColors.Down.ShouldOnlyUserAlpha)
					{
						color.a = m_spriteColors.Down.Color.a;
					}
					else
					{
						color = m_spriteColors.Down.Color;
					}
					if (m_spriteColors.Down.ShouldOverride)
					{
						shouldOverrideColor = true;
					}
				}
			}
		}
		else
		{
			// If we are overriding the color
			if (m_spriteColors.Disable.ShouldOnlyUserAlpha)
			{
				color.a = m_spriteColors.Disable.Color.a;
			}
			else
			{
				color = m_spriteColors.Disable.Color;
			}
			if (m_spriteColors.Disable.ShouldOverride)
			{
				shouldOverrideColor = true;
			}
		}

		// With an overriding colour, its alpha goes to the whole content through the CanvasGroup
		// and the image stays opaque. For example, alpha 0.8 while disabled with multiplier 0.5
		// gives a group alpha of 0.4.
		if (m_canApplyAlphaToContent && shouldOverrideColor)
		{
			// Cache the target - We can't just cache different targets due to the way SetEnability works. This should be fine
			// as long as the animation duration is less than a frame.
			float alpha = color.a;
			m_currentTargetAlphaButton = 1f;
			m_currentTargetAlphaCanvas = IsEnabled ? alpha : (alpha * m_alphaMultiplierOnDisable);

			// If we don't want to lerp the alpha, then we just set the values immediately
			if (!m_shouldAnimateAlpha)
			{
				_CanvasGroup.alpha = m_currentTargetAlphaCanvas;
				color.a = 1f;
			}
			else
			{
				// While animating, the image keeps its current alpha and Update lerps it toward
				// the target.
				color.a = Button.image.color.a;
			}

			// In this case we are using the content alpha
			Button.image.color = color;
		}
		else
		{
			// Cache the target
			m_currentTargetAlphaButton = color.a;
			// Here the image carries the colour's own alpha, and the group only dims disabled
			// content by the multiplier.
			m_currentTargetAlphaCanvas = IsEnabled ? 1f : m_alphaMultiplierOnDisable;

			// If we don't want to lerp the alpha, then we just set the values immediately
			if (m_shouldAnimateAlpha)
			{
				color.a = Button.image.color.a;
				Button.image.color = color;
			}
			else
			{
				// In this case we are using the button's alpha and it is on by default
				Button.image.color = color;
				_CanvasGroup.alpha = m_currentTargetAlphaCanvas;
			}
		}
	}

	protected virtual void _OnUp(BaseEventData eventData)
	{
		m_prevPointerStatus.Over = m_pointerStatus.Over;
		m_prevPointerStatus.Down = m_pointerStatus.Down;
		m_pointerStatus.Down = false;
		m_currentDownTouchId = -1;
	}

	protected virtual void _OnDown(BaseEventData eventData)
	{
		m_prevPointerStatus.Over = m_pointerStatus.Over;
		m_prevPointerStatus.Down = m_pointerStatus.Down;
		m_pointerStatus.Down = true;

		// Matches the event position to a touch within 0.01 pixels to record its finger id. It
		// stays -1 with mouse input or when no touch matches.
		m_currentDownTouchId = -1;
		Touch[] touches = Input.touches;
		int touchCount = touches != null ? touches.Length : 0;
		for (int i = 0; i < touchCount; i++)
		{
			Touch touch = touches[i];
			Vector2 dif = touch.position - ((PointerEventData)eventData).position;
			if (dif.x <= 0.01f && dif.x >= -0.01f && dif.y <= 0.01f && dif.y >= -0.01f)
			{
				m_currentDownTouchId = touch.fingerId;
				break;
			}
		}
	}

	protected virtual void _OnEnter(BaseEventData eventData)
	{
		m_prevPointerStatus.Over = m_pointerStatus.Over;
		m_prevPointerStatus.Down = m_pointerStatus.Down;
		m_pointerStatus.Over = true;
	}

	protected virtual void _OnExit(BaseEventData eventData)
	{
		m_prevPointerStatus.Over = m_pointerStatus.Over;
		m_prevPointerStatus.Down = m_pointerStatus.Down;
		m_pointerStatus.Over = false;
	}

	protected virtual void _OnClick()
	{
		m_currentDownTouchId = -1;
		// The click sound plays only when the sound manager exists, then the listener is called.
		if (Singleton<SoundsManager>.Instance != null)
		{
			Singleton<SoundsManager>.Instance.PlaySound(SoundAction.LobbyClick, null, true, 1f);
		}
		if (ClickListener != null)
			ClickListener(this);
	}
}
