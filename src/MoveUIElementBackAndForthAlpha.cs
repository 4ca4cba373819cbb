/*
 * Moves a RectTransform back and forth between its start and a target position, and fades a
 * CanvasGroup in on Play and out on Stop. Update drives a fade tween and a move tween from the
 * m_isRunning and m_shouldPlay flags that Play and Stop set. MoveAlphaMode adds a factor taken
 * from the move's progress, a delay can hold the back leg, and Stop can queue one-shot callbacks
 * alongside the persistent StopCallback. The applied alpha is the tweened value times
 * OverrideAlpha times that move factor.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MoveUIElementBackAndForthAlpha : MonoBehaviour
{
	/// <summary>
	/// Chooses how the move's progress scales alpha. None leaves the factor at its current value,
	/// which starts at 1.
	/// </summary>
	public enum MoveAlphaMode
	{
		None,
		OpaqueOnStart,
		OpaqueOnEnd,
		OpaqueOnForth,
		OpaqueOnBack
	}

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
		public MoveAlphaMode MoveAlphaMode;

		public FadeSettings(bool shouldFadeIn, bool shouldFadeOut, float fadeInTimeS, float fadeOutTimeS, float targetAlpha, Transitions.Type transitionFadeIn=Transitions.Type.easeOut, Transitions.Type transitionFadeOut=Transitions.Type.easeOut, MoveAlphaMode moveAlphaMode=MoveAlphaMode.None)
		{
			FadeInTimeS = fadeInTimeS;
			FadeOutTimeS = fadeOutTimeS;
			// A fade with no positive time is switched off, and TargetAlpha is held at 0.1 or
			// more.
			ShouldFadeIn = shouldFadeIn && FadeInTimeS > 0;
			ShouldFadeOut = shouldFadeOut && FadeOutTimeS > 0;
			TargetAlpha = targetAlpha >= 0.1f ? targetAlpha : 0.1f;
			TransitionFadeIn = transitionFadeIn;
			TransitionFadeOut = transitionFadeOut;
			MoveAlphaMode = moveAlphaMode;
		}
	}

	[System.Serializable]
	public struct MoveSettings
	{
		public Vector2 TargetPosition;
		public Transitions.Type TransitionTypeForth;
		public Transitions.Type TransitionTypeBack;
		[Range(0, 10)] public float MoveTimeS;
		/// <summary>
		/// Delay before each back leg, or only before the first one when
		/// ShouldApplyDelayOnlyTheFirstTime is set; Play reloads it.
		/// </summary>
		public float DelayTimeS;
		public bool ShouldApplyDelayOnlyTheFirstTime;

		public MoveSettings(Vector2 targetPosition, Transitions.Type transitionTypeForth, Transitions.Type transitionTypeBack, float moveTimeS, float delayTimeS=0, bool shouldApplyDelayOnlyTheFirstTime=true)
		{
			TargetPosition = targetPosition;
			TransitionTypeForth = transitionTypeForth;
			TransitionTypeBack = transitionTypeBack;
			MoveTimeS = moveTimeS;
			DelayTimeS = delayTimeS;
			ShouldApplyDelayOnlyTheFirstTime = shouldApplyDelayOnlyTheFirstTime;
		}
	}
	
	[SerializeField] private MoveSettings m_moveSettings;
	[SerializeField] private FadeSettings m_fadeSettings = new FadeSettings(true, true, 0.3f, 0.3f, 1f);
	[SerializeField] private CanvasGroup m_canvasGroup;

	[SerializeField] private bool m_isAutoPlay;

	private Tween m_tweenMove;
	private Tween m_tweenFade;
	private Vector2 m_origPosition;
	private RectTransform m_rectTransform;
	private bool m_isRunning;
	private bool m_shouldPlay;
	private bool m_forth;
	private float m_moveDelay;

	private float m_alpha = 1;
	private float m_overrideAlpha = 1;
	private float m_moveAlpha = 1;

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
	private System.Action m_pendingStopCallback;

	void Awake()
	{
		m_tweenMove = new Tween(this.gameObject);
		if (m_canvasGroup != null)
		{
			// Without a CanvasGroup no fade tween is made; Update reaches the fade tween only
			// through the CanvasGroup branch.
			if (m_fadeSettings.ShouldFadeIn || m_fadeSettings.ShouldFadeOut)
			{
				m_tweenFade = new Tween(this.gameObject);
			}
		}
		m_origPosition = (m_rectTransform = GetComponent<RectTransform>()).anchoredPosition;
		_Reset();
	}

	void OnEnable()
	{
		if (m_isAutoPlay)
		{
			Play();
		}
	}

	void OnDisable()
	{
		_Reset();
		m_isRunning = false;
		// Clearing both flags lets a later Play pass its early-return check and start over.
		m_shouldPlay = false;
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
						// tween.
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
					// tween Update is taken as its end.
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
			if (!m_tweenMove.Update())
			{
				m_forth = !m_forth;
				if (m_forth)
				{
					m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS, 0, true);
				}
				else
				{
					// Only the back leg gets m_moveDelay. When the flag is set, the delay is
					// cleared after the first back leg until Play reloads it.
					m_tweenMove.TweenPos(m_origPosition, m_moveSettings.TransitionTypeBack, m_moveSettings.MoveTimeS, m_moveDelay, true);
					if (m_moveSettings.ShouldApplyDelayOnlyTheFirstTime)
					{
						m_moveDelay = 0f;
					}
				}
			}
			else
			{
				// Runs only on frames where the move tween is still going. The factor is reapplied
				// through _UpdateAlpha using the last tweened value.
				switch (m_fadeSettings.MoveAlphaMode)
				{
					case MoveAlphaMode.OpaqueOnEnd:
						// Forth legs use the progress directly and back legs use its complement:
						// with progress 0.25, forth gives 0.25 and back gives 0.75.
						m_moveAlpha = (m_forth ? m_tweenMove.RegularPercent : (1f - m_tweenMove.RegularPercent));
						_UpdateAlpha(m_alpha);
						break;

					case MoveAlphaMode.OpaqueOnStart:
						m_moveAlpha = (m_forth ? (1f - m_tweenMove.RegularPercent) : m_tweenMove.RegularPercent);
						_UpdateAlpha(m_alpha);
						break;

					case MoveAlphaMode.OpaqueOnForth:
						// sin(p·π) is 0 at p = 0 and p = 1 and peaks at 1 when p = 0.5, so the
						// element shows midway through forth legs and stays at 0 on back legs.
						m_moveAlpha = (m_forth ? Mathf.Sin(m_tweenMove.RegularPercent * Mathf.PI) : 0);
						_UpdateAlpha(m_alpha);
						break;

					case MoveAlphaMode.OpaqueOnBack:
						m_moveAlpha = (m_forth ? 0 : Mathf.Sin(m_tweenMove.RegularPercent * Mathf.PI));
						_UpdateAlpha(m_alpha);
						break;
				}
			}
		}
	}

	public void Play()
	{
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
		// Reloaded on each Play so that the back-leg delay applies again after a restart.
		m_moveDelay = m_moveSettings.DelayTimeS;
		this.Update();
	}

	public void Stop(System.Action callback=null)
	{
		if (callback != null)
		{
			// A callback passed here fires once, on the next stop, and is then cleared.
			m_pendingStopCallback += callback;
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

	private void _UpdateAlpha(float value)
	{
		this.m_alpha = value;
		if (m_canvasGroup == null)
		{
			return;
		}
		// For example, a tweened 0.8 with override 0.5 and move factor 0.5 gives 0.2.
		m_canvasGroup.alpha = value * this.m_overrideAlpha * this.m_moveAlpha;
	}

	private void _Reset()
	{
		this._UpdateAlpha(m_fadeSettings.ShouldFadeIn ? 0f : m_fadeSettings.TargetAlpha);
		m_rectTransform.anchoredPosition = this.m_origPosition;
		m_forth = true;
		m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS, 0, false);
	}

	private void _OnStopped()
	{
		m_isRunning = false;
		if (StopCallback != null)
		{
			StopCallback();
		}
		// Pending callbacks are cleared before they run, so one that calls Stop again is queued
		// for the following stop. Every callback added since the last stop runs.
		System.Action pending = m_pendingStopCallback;
		m_pendingStopCallback = null;
		if (pending != null)
		{
			pending();
		}
	}
}
