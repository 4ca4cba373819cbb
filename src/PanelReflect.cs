/*
 * Sweeps a reflection image across a panel by tweening the RectTransform's anchored position from
 * m_startPosition to the position it had at Awake, after m_animationDelayTimeS. While the tween
 * runs, Update sets the image alpha to sin(percent × π) × m_overrallAlpha so it fades in and out,
 * or holds it at m_overrallAlpha when m_updateAlpha is off. At the end alpha drops to 0, and the
 * sweep either restarts when looping or is cleared back to the start position.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent ( typeof ( RectTransform ) )]
public class PanelReflect : MonoBehaviour 
{
	#region Serialized fields
	[SerializeField]
	private bool m_shouldLoop = false;
	
	[SerializeField]
	private Image m_reflectImage = null;

	[SerializeField]
	private Vector2 m_startPosition = new Vector2 ();

	[SerializeField]
	private float m_animationTimeS = 1f;

	[SerializeField]
	private float m_animationDelayTimeS = 0.5f;

	[SerializeField]
	private bool m_updateAlpha = true;

	[SerializeField]
	private float m_overrallAlpha = 0.8f;

	[SerializeField]
	private Transitions.Type m_transitionType = Transitions.Type.easeOutIn;

	[SerializeField]
	private bool m_isEnabled = true;
	#endregion

	private Tween m_tween = null;
	private RectTransform m_rectTransform = null;
	private Vector2 m_targetPosition = new Vector2 ();
	private Color m_currentColor = new Color ( 1f, 1f, 1f, 0f );

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="PanelReflect"/> is enable.
	/// </summary>
	/// <value><c>true</c> if enable; otherwise, <c>false</c>.</value>
	public bool IsEnabled
	{
		get { return m_isEnabled; }
		set 
		{ 
			if ( m_isEnabled == value )
			{
				return;
			}
			
			m_isEnabled = value; 
			if ( value )
			{
				if ( gameObject.activeInHierarchy )
				{
					_resetTween ();
				}
			}
			else
			{
				_Clear ();
			}
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake ()
	{
		m_rectTransform = GetComponent<RectTransform> ();
		// The position set in the scene becomes the end point of every sweep.
		m_targetPosition = m_rectTransform.anchoredPosition;
	}
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
	{
		if ( m_isEnabled )
		{
			_resetTween ();
		}
		else
		{
			_Clear ();
		}
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable ()
	{
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		if ( m_tween == null )
		{
			return;
		}
		
		if ( m_tween.Update () )
		{
			// Percent 0.5 gives sin(π/2) × 0.8 = 0.8; at 0 and 1 the alpha is 0.
			m_currentColor.a = m_updateAlpha ? Mathf.Sin( m_tween.Percent * Mathf.PI ) * m_overrallAlpha : m_overrallAlpha;
		}
		else
		{
			m_currentColor.a = 0f;
			if ( m_shouldLoop )
			{
				_resetTween ();
			}
			else
			{
				_Clear ();
			}
		}
		m_reflectImage.color = m_currentColor;
	}
	
	private void _Clear ( )
	{
		if ( m_tween != null )
		{
			m_tween.Destroy ();
			m_tween = null;
		}

		if ( m_rectTransform != null )
		{
			m_rectTransform.anchoredPosition = m_startPosition;
		}
	}

	private void _resetTween ()
	{
		// Hiding the image and moving it to the start before the new tween keeps it from showing
		// at its old place.
		m_currentColor.a = 0f;
		m_reflectImage.color = m_currentColor;
		m_rectTransform.anchoredPosition = m_startPosition;
		m_tween = new Tween( gameObject );
		m_tween.TweenPos( m_targetPosition, m_transitionType, m_animationTimeS, m_animationDelayTimeS, true );
	}
}
