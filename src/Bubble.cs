using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class Bubble : MonoBehaviour
{
	[Flags]
	public enum Component
	{
		/// <summary>
		/// None is 1, not 0, so it is a real bit; All leaves it out.
		/// </summary>
		None = 0b_0000_0001,
		Title = 0b_0000_0010,
		Content = 0b_0000_0100,
		BottomButton = 0b_0000_1000,
		BackgroundButton = 0b_0001_0000,
		All = 0b_0001_1110,
	}
	
	#region Inspector Variable

	[Header("Misc")]
	[SerializeField] private GameObject m_overallContainer;
	[SerializeField] private RectTransform m_touchAreaTransform;
	[SerializeField] private SetCanvasCameraHelper m_rootCanvasCameraHelper;
	[SerializeField] private FadeOutToDeactivate m_fadeOut;
	[SerializeField] private Camera m_camera;
	
	[Header("Buttons")]
	[SerializeField] private Button m_backgroundButton;
	[SerializeField] private SpriteSwapButton m_bottomButton;
	[SerializeField] private GameObject m_bottomButtonContainer;
	
	[Header("Labels")]
	[SerializeField] private TextMeshProUGUI m_labelTitle;
	[SerializeField] private TextMeshProUGUI m_labelContent;

	#endregion // Inspector Variable
	
	#region Public Variable

	public bool IsShowing { get; private set; }
	public object Data { get; private set; }
	
	#endregion // Public Variable

	#region Private Variable

	private System.Action m_hideCallback;
    
	private Bubble.Component m_components = Bubble.Component.All;

	private Vector3 nextPos;
	private bool nextPosToBeUsed;
	#endregion // Private Variable

	private Camera _Camera
	{
		get
		{
			// If the camera is not destroyed and enabled.
			if (m_camera != null && m_camera.isActiveAndEnabled)
			{
				return m_camera;
			}
			
			if (m_rootCanvasCameraHelper == null)
			{
				var cc = GetComponentInParent<Canvas>();
				var canvasCamera = cc != null ? cc.worldCamera : null;
				// A camera found here is cached, and the cache is used again as long as it stays
				// active and enabled.
				return m_camera = canvasCamera != null ? canvasCamera : Camera.main;
			}
			var helperCamera = m_rootCanvasCameraHelper.CurrentCamera;
			return m_camera = helperCamera != null ? helperCamera : Camera.main;
		}
	}
	
	#region Unity Interface
	
	private void Awake()
	{
		nextPos = Vector3.zero;
		nextPosToBeUsed = false;
		Hide(true);
	}
	
	private void OnDisable()
	{
		if (IsShowing)
		{
			Hide(true);
		}
	}
	
	private void Update()
	{
		if (!IsShowing)
		{
			return;
		}

		// A left click outside the touch area closes the bubble, using the canvas camera so the
		// rect test matches screen space.
		if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_touchAreaTransform, Input.mousePosition, _Camera))
		{
			Hide();
		}
	}
	
	#endregion // Unity Interface
	
	#region Public Interface
	
	/// <summary>
	/// Setup next show position.
	/// </summary>
	/// <param name="_nextPos"></param>
	public void SetupNextPosition(Vector3 _nextPos)
	{
		nextPos = _nextPos;
		nextPosToBeUsed = true;
	}

	public void Show(
			string titleStr = null, string contentStr = null,
			UnityAction bgBtnCallback = null, Action<SpriteSwapButton> botBtnCallback = null,
			object data = null)
	{
		// Showing always hides first, so the old content and listeners are reset before the new
		// ones are applied.
		Hide(false, () =>
			{
				Data = data;
				// Components start from None and only non-empty arguments add their bits, so any
				// part left out stays hidden.
				m_components = Bubble.Component.None;
				if (!string.IsNullOrEmpty(titleStr))
				{
					m_components |= Bubble.Component.Title;
					if (m_labelTitle != null)
					{
						m_labelTitle.text = titleStr;
					}
				}
                
				if (!string.IsNullOrEmpty(contentStr))
				{
					m_components |= Bubble.Component.Content;
					if (m_labelContent != null)
					{
						m_labelContent.text = contentStr;
					}
				}
                
				if (bgBtnCallback != null)
				{
					m_components |= Bubble.Component.BackgroundButton;
					if (m_backgroundButton != null)
					{
						// The listener is added, not replacing others; only the reset in _OnHidden
						// clears earlier ones.
						m_backgroundButton.onClick.AddListener(bgBtnCallback);
					}
				}
                
				if (botBtnCallback != null)
				{
					m_components |= Bubble.Component.BottomButton;
					if (m_bottomButton != null)
					{
						m_bottomButton.ClickListener += botBtnCallback;
					}
				}
                
				_OnShown();
			}
		);
	}

	/// <summary>
	/// Remove certain components of the bubble.
	/// If you set shouldReshow to false, you may consider customize the order of _RefreshDisplay visual.
	/// </summary>
	/// <param name="components">Components to remove</param>
	/// <param name="shouldReshow">If you would like to reshow the bubble, set to true.</param>
	public void RemoveComponents(Bubble.Component components, bool shouldReshow = true)
	{
		if(shouldReshow)
		{
			// shouldReset is false here, so texts and listeners survive the hide and only the
			// removed bits change.
			Hide(false, () =>
			{
				this.m_components &= ~components;
				_OnShown();
			}, false);
		}
		else
		{
			m_components &= ~components;
			_RefreshDisplay();
		}
	}

	/// <summary>
	/// Must NOT pass anything into arugments. - For Button Use ONLY
	/// </summary>
	public void Hide()
	{
		Hide(false);
	}

	/// <summary>
	/// Hide the bubble.
	/// </summary>
	/// <param name="shouldForce">If true, will directly hide the bubble. Else, the bubble will fade out.</param>
	/// <param name="shouldReset">If true, reset all component. Else, only set inactive in hierarchy but will not clear components.</param>
	/// <param name="callback">Excution after all the process completed.</param>
	public void Hide(bool shouldForce, System.Action callback = null, bool shouldReset = true)
	{
		// Each Hide overwrites any pending callback, so a second Hide during a fade drops the
		// first callback.
		m_hideCallback = callback;
		if(!shouldForce && m_fadeOut != null)
		{
			// With a fade component the hidden step runs only when the fade ends; without one it
			// runs at once.
			m_fadeOut.Deactivate(() => { _OnHidden(shouldReset); });
		}
		else
		{
			m_overallContainer.SetActive(false);
			_OnHidden(shouldReset);
		}
	}
	
	#endregion // Public Interface

	#region Private Methods
	
	/// <summary>
	/// When show process is completed.
	/// </summary>
	private void _OnShown()
	{
		// A queued position is used by one show only and then cleared.
		if (nextPosToBeUsed)
		{
			this.GetComponent<RectTransform>().position = nextPos;
			nextPosToBeUsed = false;
		}
		_RefreshDisplay();
		
		m_overallContainer.SetActive(true);
		IsShowing = true;
	}
	
	/// <summary>
	/// When hide process is completed.
	/// </summary>
	private void _OnHidden() { _OnHidden(true); }

	/// <summary>
	/// When hide process is completed.
	/// </summary>
	private void _OnHidden(bool shouldReset)
	{
		IsShowing = false;

		if (shouldReset)
		{
			if (m_labelContent != null)
			{
				m_labelContent.text = null;
			}

			if (m_labelTitle != null)
			{
				m_labelTitle.text = null;
			}

			if (m_backgroundButton != null)
			{
				m_backgroundButton.onClick.RemoveAllListeners();
			}

			if (m_bottomButton != null)
			{
				m_bottomButton.ClickListener = null;
			}

			// Every part is visible again after a reset, so the bubble's idle state shows all
			// parts.
			m_components = Bubble.Component.All; // Reserve all components for next time use.
			Data = null;
			
			_RefreshDisplay();
		}
		if (m_hideCallback != null)
		{
			// The callback runs after the state has been reset, so a Show callback's own changes
			// are not wiped.
			m_hideCallback();
			m_hideCallback = null;
		}
	}

	/// <summary>
	/// Update and refresh the display of the bubble.
	/// </summary>
	private void _RefreshDisplay()
	{
		if (m_labelTitle != null)
		{
			m_labelTitle.gameObject.SetActive((m_components & Bubble.Component.Title) == Bubble.Component.Title);
		}
        
		if (m_labelContent != null)
		{
			m_labelContent.gameObject.SetActive((m_components & Bubble.Component.Content) == Bubble.Component.Content);
		}

		// Without a caller's background callback, clicking the background just hides the bubble.
		if (m_backgroundButton != null
		    && (m_components & Bubble.Component.BackgroundButton) != Bubble.Component.BackgroundButton)
		{
			m_backgroundButton.onClick.RemoveAllListeners();
			m_backgroundButton.onClick.AddListener(Hide);
		}
		
		if (m_bottomButtonContainer != null)
		{
			m_bottomButtonContainer.SetActive((m_components & Bubble.Component.BottomButton) == Bubble.Component.BottomButton);
		}
	}
	
	#endregion // Private Methods
}
