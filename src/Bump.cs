/*
 * Pulses a RectTransform's scale between its initial value and that value multiplied
 * component-wise by m_scaleMultiplier, with Tween objects advanced from Update. _Play waits
 * m_animationStartDelayTimeS, then _InitToForth grows the scale; when that tween ends Update
 * starts _InitToBack to shrink it, or stops at the enlarged scale when m_canBumpBack is off. Each
 * forth and back pair is one bump; after m_numBumps the run stops and clears m_isEnabled, or
 * starts over when m_shouldLoop is set. _Setup captures the initial scale once and writes it back
 * on later calls, and OnDisable restores that scale and the enabled flag captured in Awake.
 */
using UnityEngine;
using System.Collections;

[RequireComponent( typeof( RectTransform ) )]
public class Bump : MonoBehaviour
{
	#region Serialized fields
	[SerializeField]
	private bool m_shouldLoop = false;

	[SerializeField]
		private bool m_shouldSkipLoopDelayOnFirstIteration = false;

		[SerializeField]
		private Transitions.Type m_transitionForth = Transitions.Type.easeIn;
	
		[SerializeField]
		private Transitions.Type m_transitionBack = Transitions.Type.easeIn;
	
		[SerializeField]
		private float m_animationTimeS = 0.8f;
	
		[SerializeField]
		private float m_animationStartDelayTimeS = 0.8f;
	
		/// <summary>
		/// Waited before the forth step of bump index 0, so at the start of every loop, including
		/// the first unless skipped.
		/// </summary>
		[SerializeField]
		private float m_animationLoopDelayTimeS = 5f;
	
		/// <summary>
		/// Each forth and back step lasts m_animationTimeS / (m_numBumps * 2): 0.8 s with 2 bumps
		/// gives 0.2 s per step.
		/// </summary>
		[SerializeField]
		private int m_numBumps = 2;
	
		[SerializeField]
		private Vector3 m_scaleMultiplier = new Vector3( 1.5f, 1.5f, 1f );
	
		[SerializeField]
		private bool m_isEnabled = true;
		#endregion
	
		/// <summary>
		/// m_isEnabled as it was at Awake; OnDisable puts it back so a run that cleared the flag
		/// plays again on the next enable.
		/// </summary>
		private bool m_didStartEnabled = true;
		private Tween m_tween = null;
		private RectTransform m_rectTransform = null;
		private Vector3 m_initScale = Vector3.one;
		/// <summary>
		/// Bumps completed in the current loop; advanced after each back step.
		/// </summary>
		private int m_currentBumpIndex = 0;
		private bool m_isBumpingForth = false;
		private bool m_isSetup = false;
	
		/// <summary>
		/// When false the run ends after the first forth step and the scale stays enlarged.
		/// </summary>
		[SerializeField]
		private bool m_canBumpBack = true;
	
		public float AnimationStartDelayTimeS {
			get { return m_animationStartDelayTimeS; }	
			set { m_animationStartDelayTimeS = value; }	
		}
	
	/// <summary>
	/// Gets the target scale.
	/// </summary>
	/// <value>The target scale.</value>
	public Vector3 TargetScale
	{
		get
		{
			// On an instance already set up, _Setup writes the initial scale back, so reading this
			// property snaps a running animation to the initial scale.
			if ( !m_isSetup )
			{
				_Setup ();
			}
			return new Vector3 ( m_initScale.x * m_scaleMultiplier.x, m_initScale.y * m_scaleMultiplier.y, m_initScale.z * m_scaleMultiplier.z ); 
		}
	}

	/// <summary>
	/// Gets the init scale.
	/// </summary>
	/// <value>The init scale.</value>
	public Vector3 InitScale
	{
		get
		{
			if ( !m_isSetup )
			{
				_Setup ();
			}
			return m_initScale; 
		}
	}

	/// <summary>
	/// Gets the ratio.
	/// </summary>
	/// <value>The ratio.</value>
	public float Ratio
	{
		get
		{
			// Returns Percent while growing and 1 minus Percent while shrinking, so the value
			// rises then falls across one bump.
			if ( !m_isEnabled || !m_isSetup || m_tween == null )
			{
				return 0f;
			}
			else if ( m_canBumpBack )
			{
				if( m_isBumpingForth )
				{
					return m_tween.Percent;
				}
				else
				{
					return 1f - m_tween.Percent;
				}
			}
			else
			{
				return m_tween.Percent;
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="Bump"/> is enable.
	/// </summary>
	/// <value><c>true</c> if enable; otherwise, <c>false</c>.</value>
	public bool IsEnabled
	{
		get { return m_isEnabled; }
		set 
		{ 
			// Turning on while active starts the delayed coroutine; while inactive only the scale
			// is captured and OnEnable starts play later.
			if ( m_isEnabled == value )
			{
				return;
			}

			m_isEnabled = value; 
			if ( value )
			{
				if ( gameObject.activeInHierarchy )
				{
					StartCoroutine ( _Play () );
				}
				else
				{
					_Setup ();
				}
			}
			else
			{
				_Setup ();
				_Clear ();
			}
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake ()
	{
		// Captured before any run can clear m_isEnabled.
		m_didStartEnabled = m_isEnabled;
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
	{
		// A fresh enable always starts counting bumps from zero.
		m_currentBumpIndex = 0;
		if ( m_isEnabled )
		{
			StartCoroutine ( _Play () );
		}
		else
		{
			_Setup ();
			_Clear ();
		}
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable ()
	{
		// Restoring the scale before _Clear leaves the element at rest while hidden.
		IsPaused = false;
		if ( m_isSetup )
		{
			m_rectTransform.localScale = m_initScale;
		}
		_Clear ();
		m_isEnabled = m_didStartEnabled;
	}

	public bool IsPaused = false;

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		if ( IsPaused )
			return;

		if ( m_tween == null )
		{
			return;
		}

		// A false return from Update is treated as the current step having finished.
		if ( !m_tween.Update () )
		{
			if ( m_isBumpingForth )
			{
				if ( !m_canBumpBack )
				{
					_Clear( true );
					m_isEnabled = false;
					return;
				}

				_InitToBack ();
			}
			else
			{
				m_currentBumpIndex++;
				if ( m_currentBumpIndex >= m_numBumps )
				{
					if ( !m_shouldLoop )
					{
						_Clear( true );
						m_isEnabled = false;
						return;
					}
					m_currentBumpIndex = 0;
				}
				_InitToForth ();
			}
		}
	}
	
	/// <summary>
	/// Turning the component off and on forces OnEnable, which resets the bump index and starts
	/// _Play even when it was already enabled.
	/// </summary>
	public void Play()
	{
		_Setup ();
		enabled = false;
		IsEnabled = true;
		enabled = true;
	}

	/// <summary>
	/// Plays the animation coroutine.
	/// </summary>
	private IEnumerator _Play ()
	{
		_Setup ();

		yield return new WaitForSeconds ( m_animationStartDelayTimeS );

		_InitToForth ( true );
	}

	private void _Clear ( bool shouldResetScale = false )
	{
		// Stopping coroutines also cancels a _Play still waiting out its start delay.
		StopAllCoroutines ();
		if ( m_tween != null )
		{
			m_tween.Destroy ();
			m_tween = null;
		}
		m_isBumpingForth = false;

		if ( shouldResetScale && m_rectTransform != null )
		{
			// Without a back step the resting scale is the enlarged one.
			if ( !m_canBumpBack )
			{
				Vector3 ts = new Vector3( m_initScale.x, m_initScale.y, m_initScale.z );
				ts.x *= m_scaleMultiplier.x;
				ts.y *= m_scaleMultiplier.y;
				ts.z *= m_scaleMultiplier.z;
				m_rectTransform.localScale = ts;
			}
			else
			{
				m_rectTransform.localScale = m_initScale;
			}
		}
		m_currentBumpIndex = 0;
	}

	private void _InitToForth ( bool isFirstIteration = false )
	{
		m_isBumpingForth = true;

		m_rectTransform.localScale = m_initScale;

		m_tween = new Tween( gameObject );
		Vector3 ts = new Vector3( m_initScale.x, m_initScale.y, m_initScale.z );
		ts.x *= m_scaleMultiplier.x;
		ts.y *= m_scaleMultiplier.y;
		ts.z *= m_scaleMultiplier.z;

		// First step with the skip flag or a single bump tweens explicitly from the initial scale
		// with no delay.
		if( isFirstIteration && ( m_shouldSkipLoopDelayOnFirstIteration || m_numBumps == 1 ) )
		{
				m_tween.TweenScale( m_initScale, ts, m_transitionForth, m_animationTimeS / ( m_numBumps * 2f ), 0f, true );
				return;
		}
			
		// The loop delay applies only before bump index 0.
		m_tween.TweenScale( ts, m_transitionForth, m_animationTimeS / ( m_numBumps * 2f ), m_currentBumpIndex > 0 ? 0f : m_animationLoopDelayTimeS, true );
	}

	private void _InitToBack()
	{
		m_isBumpingForth = false;

		Vector3 ts = new Vector3( m_initScale.x, m_initScale.y, m_initScale.z );
		ts.x *= m_scaleMultiplier.x;
		ts.y *= m_scaleMultiplier.y;
		ts.z *= m_scaleMultiplier.z;
		// Snapping to the enlarged scale lets the back tween start from the exact target.
		m_rectTransform.localScale = ts;

		m_tween = new Tween( gameObject );
		m_tween.TweenScale( ts, m_initScale, m_transitionBack, m_animationTimeS / ( m_numBumps * 2f ), 0f, true );
	}

	private bool _Setup ()
	{
		if ( !m_isSetup )
		{
			m_rectTransform = GetComponent<RectTransform> ();
			// First call captures the scale every later animation is measured against.
			m_initScale = m_rectTransform.localScale;
			m_isSetup = true;
			return true;
		}
		else
		{
			m_rectTransform.localScale = m_initScale;
			return false;
		}
	}
}
