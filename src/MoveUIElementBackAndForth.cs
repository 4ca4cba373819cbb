/*
 * Moves a RectTransform back and forth between its starting anchored position and a target
 * position, and optionally fades a CanvasGroup in while playing and out when stopping. Play and
 * Stop set the m_isRunning and m_shouldPlay flags and call Update at once. Update drives a fade
 * tween and a move tween, and reverses the move each time the move tween reports it has finished.
 * Running ends only when stopping completes, which runs StopCallback. Tweened alpha passes through
 * _UpdateAlpha, which multiplies in OverrideAlpha.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MoveUIElementBackAndForth : MonoBehaviour
{
	[System.Serializable]
	public struct FadeSettings
	{
		public bool ShouldFadeIn;
		public bool ShouldFadeOut;
		public float FadeInTimeS;
		public float FadeOutTimeS;
		public Transitions.Type TransitionFadeIn;
		public Transitions.Type TransitionFadeOut;
		[Range(0.1f, 1f)] public float TargetAlpha;

		public FadeSettings(bool shouldFadeIn, bool shouldFadeOut, float fadeInTimeS, float fadeOutTimeS, float targetAlpha, Transitions.Type transitionFadeIn=Transitions.Type.easeOut, Transitions.Type transitionFadeOut=Transitions.Type.easeOut)
		{
			FadeInTimeS = fadeInTimeS;
			FadeOutTimeS = fadeOutTimeS;
			// A fade with a time of 0 or less is switched off, and TargetAlpha is raised to at
			// least 0.1, matching the Range attribute.
			ShouldFadeIn = shouldFadeIn && FadeInTimeS > 0;
			ShouldFadeOut = shouldFadeOut && FadeOutTimeS > 0;
			TargetAlpha = targetAlpha >= 0.1f ? targetAlpha : 0.1f;
			TransitionFadeIn = transitionFadeIn;
			TransitionFadeOut = transitionFadeOut;
		}
	}

	[System.Serializable]
	public struct MoveSettings
	{
		public Vector2 TargetPosition;
		public Transitions.Type TransitionTypeForth;
		public Transitions.Type TransitionTypeBack;
		[Range(0, 10)] public float MoveTimeS;

		public MoveSettings(Vector2 targetPosition, Transitions.Type transitionTypeForth, Transitions.Type transitionTypeBack, float moveTimeS)
		{
			TargetPosition = targetPosition;
			TransitionTypeForth = transitionTypeForth;
			TransitionTypeBack = transitionTypeBack;
			MoveTimeS = moveTimeS;
		}
	}

	[SerializeField] private bool m_autoPlay;
	[SerializeField] private FadeSettings m_fadeSettings = new FadeSettings(true, true, 0.3f, 0.3f, 1f);
	[SerializeField] private MoveSettings m_moveSettings;

	[SerializeField] private CanvasGroup m_canvasGroup;

	private Tween m_tweenMove;
	private Tween m_tweenFade;
	private Vector2 m_origPosition;
	private RectTransform m_rectTransform;
	private bool m_isRunning;
	private bool m_shouldPlay;
	private bool m_forth;

	private float m_alpha = 1;
	private float m_overrideAlpha = 1;

	public float OverrideAlpha
	{
		get { return m_overrideAlpha; }
		set
		{
			if (m_overrideAlpha == value) { return; }
			m_overrideAlpha = value;
			_UpdateAlpha(m_alpha);
		}
	}

	public System.Action StopCallback;

	void Awake()
	{
		m_tweenMove = new Tween(this.gameObject);
		if (m_fadeSettings.ShouldFadeIn || m_fadeSettings.ShouldFadeOut)
		{
			// The fade tween exists only when some fade is on, and Update uses it only under those
			// same flags.
			m_tweenFade = new Tween(this.gameObject);
		}
		m_origPosition = (m_rectTransform = GetComponent<RectTransform>()).anchoredPosition;
		_Reset();
	}

	void OnEnable()
	{
		if (m_autoPlay)
		{
			Play();
		}
	}

	void OnDisable()
	{
		_Reset();
	}

	void Update()
	{
		if (m_isRunning)
		{
			if (m_canvasGroup != null)
			{
				if (m_shouldPlay)
				{
					if (m_fadeSettings.ShouldFadeIn)
					{
						// Play sets alpha to 0, so the first update after it starts the fade-in
						// tween from 0 to TargetAlpha.
						if (m_canvasGroup.alpha <= 0)
						{
							m_tweenFade.TweenFunctionFloat(_UpdateAlpha, 0, m_fadeSettings.TargetAlpha, m_fadeSettings.TransitionFadeIn, m_fadeSettings.FadeInTimeS, 0);
						}
						m_tweenFade.Update();
					}
					else if (m_canvasGroup.alpha != m_fadeSettings.TargetAlpha)
					{
						m_canvasGroup.alpha = m_fadeSettings.TargetAlpha;
					}
				}
				else if (m_fadeSettings.ShouldFadeOut)
				{
					// Stop sets alpha to TargetAlpha, so this starts the fade-out tween. A false
					// return from the tween's Update is taken to mean the fade has ended.
					if (m_canvasGroup.alpha >= m_fadeSettings.TargetAlpha)
					{
						m_tweenFade.TweenFunctionFloat(_UpdateAlpha, m_fadeSettings.TargetAlpha, 0, m_fadeSettings.TransitionFadeOut, m_fadeSettings.FadeOutTimeS, 0);
					}
					if (!m_tweenFade.Update())
					{
						_OnStopped();
					}
				}
				else
				{
					m_canvasGroup.alpha = 0;
					_OnStopped();
				}
			}
			else if (!m_shouldPlay)
			{
				_OnStopped();
			}
			// The move keeps advancing even on the frame that stopping completes.
			if (!m_tweenMove.Update())
			{
				// Each finished leg flips direction: a forth leg goes to TargetPosition, and a
				// back leg returns to the original position.
				m_forth = !m_forth;
				if (m_forth)
				{
					m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS, 0, false);
				}
				else
				{
					m_tweenMove.TweenPos(m_origPosition, m_moveSettings.TransitionTypeBack, m_moveSettings.MoveTimeS, 0, false);
				}
			}
		}
	}

	public void Play()
	{
		// Calling Play while a stop is fading out restarts the fade-in from 0.
		if (m_isRunning && m_shouldPlay)
		{
			return;
		}
		m_isRunning = true;
		m_shouldPlay = true;
		if (m_canvasGroup != null)
		{
			m_canvasGroup.alpha = 0;
		}
		this.Update();
	}

	public void Stop(System.Action callback = null)
	{
		if (callback != null)
		{
			// This replaces any earlier callback.
			StopCallback = callback;
		}
		if (m_isRunning && !m_shouldPlay)
		{
			return;
		}
		m_isRunning = true;
		m_shouldPlay = false;
		if (m_canvasGroup != null)
		{
			m_canvasGroup.alpha = m_fadeSettings.TargetAlpha;
		}
		this.Update();
	}

	public void ForceStop()
	{
		this._Reset();
		this._OnStopped();
	}

	private void _UpdateAlpha(float value)
	{
		this.m_alpha = value;
		if (m_canvasGroup == null)
		{
			return;
		}
		// m_alpha keeps the tweened value so that OverrideAlpha can be reapplied later: 0.8 with
		// an override of 0.5 gives 0.4.
		m_canvasGroup.alpha = value * this.m_overrideAlpha;
	}

	private void _Reset()
	{
		this._UpdateAlpha(m_fadeSettings.ShouldFadeIn ? 0f : m_fadeSettings.TargetAlpha);
		m_rectTransform.anchoredPosition = this.m_origPosition;
		m_forth = true;
		// Primes the first forth leg so that the first Update has a move tween to run.
		m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS, 0, false);
	}

	private void _OnStopped()
	{
		m_isRunning = false;
		if (StopCallback != null)
		{
			StopCallback();
		}
	}
}
