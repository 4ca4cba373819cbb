/*
 * Shows a value against a maximum as a horizontal cursor and a "value/max" label.
 * _ResetGaugeCursor measures the background width and sizes the cursor to match. Show then tweens
 * from the last shown value to the new one. Each tween step moves the cursor and rewrites the
 * label, and Update advances the tween until it ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MarinaGauge : MonoBehaviour
{
	#region INTERNALS
    [Header("Gauges")]
	[SerializeField]
	private RectTransform m_gaugeBackgroundTransform = null;

	[SerializeField]
	private RectTransform m_gaugeCursorTransform = null;

	[SerializeField]
	private float m_delayTimeS = 0.3f;

	[SerializeField]
	private Transitions.Type m_transitionType = Transitions.Type.easeOut;

	[SerializeField]
	private float m_animationTimeS = 1.0f;

	[Header("Label values")]
	[SerializeField]
	private TextMeshProUGUI m_labelValue = null;

	[SerializeField]
	private float m_maxValue = 60;

	[SerializeField]
	private bool m_shouldResetToMax = false;

	private float m_currentValue = 0;
	private float m_gaugeWidth = 0;
	private Tween m_tween = null;
	#endregion

	#region PROPERTIES
	#endregion

	#region METHODS
	#endregion

	#region CALLBACKS
	private void Start()
	{
		Reset(true);
	}

	private void Update()
	{
		// The tween is dropped once its Update reports it has finished.
		if (m_tween != null && !m_tween.Update())
			m_tween = null;
	}

	private void _ResetGaugeCursor()
	{
		// Layouts are rebuilt first so the background rect reports its real width before it is
		// measured.
		Canvas.ForceUpdateCanvases();
		m_gaugeBackgroundTransform.pivot = new Vector2(1, 0.5f);

		LayoutRebuilder.ForceRebuildLayoutImmediate(m_gaugeCursorTransform);
		Vector2 gaugeArrowRectSize = m_gaugeBackgroundTransform.rect.size;
		m_gaugeWidth = gaugeArrowRectSize.x;

		m_gaugeCursorTransform.sizeDelta = new Vector2(m_gaugeWidth, m_gaugeCursorTransform.sizeDelta.y);
		m_gaugeCursorTransform.pivot = new Vector2(1, 0.5f);
		// With the right pivot, x = 0 shows a full gauge and -width shows an empty one.
		m_gaugeCursorTransform.localPosition = new Vector2(m_shouldResetToMax ? 0 : -m_gaugeWidth, 0);
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_gaugeBackgroundTransform);
		m_currentValue = m_shouldResetToMax ? m_maxValue : 0;
	}
	#endregion

	#region PUBLIC METHODS
	public void Reset(bool shouldResetGauge = true)
	{
		// Dropping the tween stops any animation in progress; the label shows "-/-" until the next
		// Show.
		m_tween = null;
		m_labelValue.text = "-/-";

		if (shouldResetGauge)
			_ResetGaugeCursor();
	}

	public void Show(float value, float maxValue = float.NaN, float overrideDelayS = float.NaN)
	{
		if (!float.IsNaN(maxValue))
			m_maxValue = maxValue;

		if (m_tween == null)
			m_tween = new Tween(this);
		float tweenStart = m_currentValue;
		// The target is clamped to [0, max], and the tween starts from m_currentValue so each
		// animation continues from where the last one stopped.
		float tweenEnd = Mathf.Clamp(value, 0, m_maxValue);
		m_tween.TweenFunctionFloat(_UpdateGaugePosition, tweenStart, tweenEnd, m_transitionType, m_animationTimeS, !float.IsNaN(overrideDelayS) ? overrideDelayS : m_delayTimeS);
	}
	#endregion

	#region HELPER METHODS
	private void _UpdateGaugePosition(float value)
	{
		m_labelValue.text = string.Format("{0}/{1}", StringUtils.FloatToString(value, 0, 1, false, false, false), StringUtils.FloatToString(m_maxValue, 0, 1, false, false, false));
		m_gaugeCursorTransform.localPosition = new Vector2(_GetPositionXFromValue(value), 0);
		m_currentValue = value;
	}

	private float _GetPositionXFromValue(float targetValue)
	{
		// Example: width 200 and max 60; a value of 30 gives (0.5 - 1) * 200 = -100, a value of 60
		// gives 0 and a value of 0 gives -200.
		return (targetValue / m_maxValue - 1) * m_gaugeWidth;
	}
	#endregion
}
