/*
 * Fades a CanvasGroup, and optionally the colour alpha of listed materials, from 0 up to
 * m_maxAlpha each time the component is enabled, after an optional delay, and snaps back to 0 when
 * disabled or hidden. Show and Hide set the state, and Update advances the fade each frame. Every
 * alpha change goes through SetAlpha. A forced Show jumps to full alpha and makes OnEnable skip
 * the restart until Hide or ForceReset clears it. After OnApplicationQuit, Show and Hide do
 * nothing.
 */
using UnityEngine;

public class FadeInOnEnable : MonoBehaviour {
	// Editor fields.
	[SerializeField] protected CanvasGroup m_targetCanvasGroup = null;
	[SerializeField] public bool ShouldActivateOnShow = true;
	[SerializeField] protected float m_fadeSpeed = 5.0f;
	[SerializeField] protected float m_fadeDelayS = 0;
	[SerializeField, Range(0.0f, 1.0f)] protected float m_maxAlpha = 1.0f;
	[SerializeField] protected bool m_shouldHideOnDisable = true;
	[SerializeField] protected bool m_shouldDisableOnHide = false;
	[SerializeField] protected Material[] m_targetMaterials = null;

	// Internal variables.
	protected bool m_isShowing;
	protected bool m_isForcedShown;
	protected float m_currentDelayS;
	protected float m_alphaValue = 0;
	protected bool m_isQuiting;

	// Public properties.
	public float TotalAnimTimeS => m_fadeDelayS + 1f / m_fadeSpeed;
	public float Alpha => m_alphaValue;
	public Material[] TargetMaterials => m_targetMaterials;

	public bool IsEnabled
	{
		get { return enabled; }
		// If the object is inactive, enabling does not raise OnEnable, so it is called directly to
		// start the fade-in.
		set
		{
			enabled = value;
			if (value)
			{
				if (!isActiveAndEnabled)
				{
					OnEnable();
				}
			}
			else
			{
				if (isActiveAndEnabled)
				{
					OnDisable();
				}
			}
		}
	}
	protected CanvasGroup _TargetCanvasGroup
	{
		get
		{
			// Searches this object and its children first, and adds a CanvasGroup to this object
			// only when none is found.
			if (m_targetCanvasGroup == null)
			{
				m_targetCanvasGroup = GetComponentInChildren<CanvasGroup>();
				if (m_targetCanvasGroup == null)
				{
					m_targetCanvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
			}
			return m_targetCanvasGroup;
		}
	}

	protected virtual void OnEnable()
	{
		if (m_isForcedShown)
		{
			return;
		}
		// Cleared so that the Show below takes its non-reshow branch and restarts the fade from 0.
		m_isShowing = false;
		Show();
	}

	protected virtual void OnDisable()
	{
		if (!m_shouldHideOnDisable)
		{
			return;
		}
		// Set so that Hide does not return early.
		m_isShowing = true;
		Hide();
	}

	protected virtual void OnDestroy() { }

	protected virtual void Update()
	{
		if (!m_isShowing)
		{
			return;
		}
		if (m_currentDelayS > 0)
		{
			if ((m_currentDelayS -= Time.deltaTime) > 0)
			{
				return;
			}
		}
		// m_alphaValue can pass 1 here. SetAlpha clamps it and stores the clamped value, which
		// ends the fade; at speed 5 this takes 0.2 s.
		if (m_alphaValue < 1)
		{
			m_alphaValue += Time.deltaTime * m_fadeSpeed;
			SetAlpha(m_alphaValue);
		}
	}

	public void Show(bool shouldForce=false)
	{
		Show(false, shouldForce);
	}

	public void ShowOrReshow()
	{
		Show(true, false);
	}

	public void Show(bool canReshow, bool shouldForce)
	{
		if (m_isQuiting)
		{
			return;
		}
		if (shouldForce)
		{
			m_isForcedShown = true;
			m_isShowing = true;
			SetAlpha(1.0f);
			if (ShouldActivateOnShow && _TargetCanvasGroup != null)
			{
				_TargetCanvasGroup.gameObject.SetActive(true);
			}
		}
		else if (!m_isShowing || canReshow)
		{
			m_isShowing = true;
			m_currentDelayS = m_fadeDelayS;
			SetAlpha(0);
			if (ShouldActivateOnShow && _TargetCanvasGroup != null)
			{
				_TargetCanvasGroup.gameObject.SetActive(true);
			}
		}
	}

	public void Hide()
	{
		Hide(false);
	}

	public void Hide(bool shouldForce)
	{
		if (m_isQuiting)
		{
			return;
		}
		m_isForcedShown = false;
		if (!shouldForce && !m_isShowing)
		{
			return;
		}

		m_isShowing = false;
		m_currentDelayS = m_fadeDelayS;
		// Hiding is instant; there is no fade-out.
		SetAlpha(0);
		if (_TargetCanvasGroup != null && m_shouldDisableOnHide)
		{
			_TargetCanvasGroup.gameObject.SetActive(false);
		}
	}

	public void SetAlpha(float value)
	{
		// m_alphaValue keeps the unscaled value, and the applied value is scaled: 0.5 with
		// m_maxAlpha 0.8 gives 0.4.
		m_alphaValue = value = Mathf.Clamp01(value);
		value *= m_maxAlpha;
		if (_TargetCanvasGroup != null)
		{
			_TargetCanvasGroup.alpha = value;
		}
		var length = m_targetMaterials != null ? m_targetMaterials.Length : 0;
		for (var i = 0; i < length; i++)
		{
			var material = m_targetMaterials[i];
			if (material == null)
			{
				continue;
			}
			var color = material.color;
			color.a = value;
			material.color = color;
		}
	}

	public void ForceReset(float alphaValue=1.0f, bool isShowing=false)
	{
		// Sets the fade state directly without activating or deactivating any object.
		SetAlpha(alphaValue);
		m_isShowing = isShowing;
		m_isForcedShown = false;
		m_currentDelayS = m_fadeDelayS;
	}

	void OnApplicationQuit()
	{
		// Leaves full alpha applied, and the flag makes the Hide that OnDisable runs during
		// shutdown return before it can set alpha back to 0.
		SetAlpha(1f);
		m_isQuiting = true;
	}
}
