using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Window carousel with one bullet per window; the window list depends on the game mode and player
/// count.
/// </summary>
public class WindowsScrollController : MonoBehaviour
{
	[SerializeField]
	private GameObject circle;              // a reference to the GameObject to build circles

	private GameObject[] circles;                      // an array of GameObject references representing the scroll bullets 
														//  or circles

	public int m_currWindowIndex;             // the index of the current active window
	public float m_transitionProgress;        // a float referencing the progress of the transition between the 
												//  current window and the new target window, will prove useful when
												//  adding effects to the scroll transition animation
	public int m_scrollDirection;             // an integer that will reference the scroll direction when scrolling 
												//  from circle to circle

	/*
	 * solo mode windows
	 */
	[SerializeField] private List<RectTransform> windowsListSolo = new List<RectTransform>();

	/*
	 * 2/3 player mode windows
	 */
	[SerializeField] private List<RectTransform> windowsListMulti = new List<RectTransform>();

	/*
	 * cross/coop mode windows
	 */
	[SerializeField] private List<RectTransform> windowsListMultiPrivate = new List<RectTransform>();

	/*
	 * observation mode windows
	 */
	[SerializeField] private List<RectTransform> windowsListSpec = new List<RectTransform>();

	/*
	 * current windows list
	 */
	private List<RectTransform> windowsList = new List<RectTransform>();

	/*
	 * transition animation type
	 */
	public Transitions.Type transitionType = Transitions.Type.easeIn;

	[SerializeField] private float transitionSpeed = 3.0f; // the speed that the transition from window to window will animate, i.e. slide

	[SerializeField] private float maxOffset = 1920.0f;
	/*
	 * Delay between each window display
	 * if disabled (<=0), the user has to hit the windows' circle/bullet to a browse different windows
	 * else, the windows will be displayed successively with a tranision animation between each one
	 */
	public float automaticScrollDelay = 0f;

	public int m_nextWindowIndex = -1;              // the index of the new destination window, initial index is the first window


	/// <summary>
	/// Must run before any scrolling, since circles and windowsList are built here.
	/// </summary>
	public void Init()
	{
		// set windowsList
		if (NetworkManager.Instance != null && NetworkManager.Instance.GameMode != NetworkManager.Mode.Observation)
		{
			if (UsersManager.Instance == null || UsersManager.Instance.AllUsersCount <= 1)
			{
				this.windowsList = this.windowsListSolo;
			}
			else
			{
				PlayerManager playerManager = PlayerManager.Instance;
				// Private races and duels use their own window list.
				this.windowsList = playerManager != null && (playerManager.LastIsPrivateRace || playerManager.LastIsDuel) ? this.windowsListMultiPrivate : this.windowsListMulti;
			}
		}
		else
		{
			this.windowsList = this.windowsListSpec;
		}

		int i;
		// destroy previously created circles
		if (this.circles != null && this.circles.Length > 0)
		{
			// Starting at 0 with a pre-increment skips index 0, the template circle, which is
			// reused instead of destroyed.
			i = 0;
			while (++i < this.circles.Length)
			{
				Destroy(this.circles[i]);
			}
		}

		// instanciate circles
		this.circles = new GameObject[this.windowsList.Count];
		// Slot 0 reuses the template, so an empty window list fails here with an out-of-range
		// index.
		this.circles[0] = this.circle;
		i = 0;
		while (++i < this.circles.Length)
		{
			this.circles[i] = Instantiate(this.circle, this.circle.transform.parent);
		}

		// reset
		this.SetCircleState(0);
		if (this.windowsList.Count > 0 && this.windowsList[0])
		{
			this.windowsList[0].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Automatic scrolling starts only on enable, so changing automaticScrollDelay while enabled
	/// has no effect until re-enabled.
	/// </summary>
	private void OnEnable()
	{
		if (this.windowsList.Count > 0 && this.windowsList[0])
		{
			this.windowsList[0].gameObject.SetActive(true);
		}

		if (this.automaticScrollDelay > 0f)
		{
			InvokeRepeating(nameof(this._Next), this.automaticScrollDelay, this.automaticScrollDelay);
		}
	}

	private void OnDisable()
	{
		// The position reset only happens in automatic mode; in manual mode the carousel keeps its
		// index across disable.
		if (this.automaticScrollDelay > 0f)
		{
			CancelInvoke(nameof(this._Next));

			// reset
			if (this.windowsList != null && this.windowsList.Count > 0)
			{
				// Index 0 is excluded from this check because window 0 is reactivated just below.
				if (this.m_currWindowIndex > 0 && this.m_currWindowIndex < this.windowsList.Count)
				{
					this.windowsList[this.m_currWindowIndex].gameObject.SetActive(false);
				}
				this.m_currWindowIndex = 0;
				this.m_nextWindowIndex = -1;
				this.windowsList[0].localPosition = Vector3.zero;
				this.windowsList[0].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Slides the current window out and the next one in, over roughly 1/transitionSpeed seconds;
	/// at 3.0 that is about 0.33 s.
	/// </summary>
	private void Update()
	{
		// if the next window index is set to something other than -1
		//  we're telling the scroller to begin animating to that window
		if (this.m_nextWindowIndex >= 0)
		{
			// increment the progress of our animation, once the progress
			//  has exceeded 1, we know that the transition is complete
			this.m_transitionProgress += this.transitionSpeed * Time.deltaTime;

			if (this.m_transitionProgress > 1f)
			{
				this.m_transitionProgress = 1f;
			}

			// get our transition progress based on our transition type
			float t = Transitions.getTransition(transitionType, m_transitionProgress);

			if (this.windowsList[this.m_currWindowIndex])
			{
				// Direction 1 moves the current window from 0 to -maxOffset while the next one
				// moves from +maxOffset to 0; direction -1 mirrors both.
				this.windowsList[this.m_currWindowIndex].localPosition = new Vector3(-this.maxOffset * this.m_scrollDirection * t, 0f, 0f);
			}

			if (this.windowsList[this.m_nextWindowIndex])
			{
				this.windowsList[this.m_nextWindowIndex].localPosition = new Vector3(this.maxOffset * this.m_scrollDirection * (1f - t), 0f, 0f);
			}

			// check to see if the window transition has completed
			if (this.m_transitionProgress >= 1f)
			{
				if (this.windowsList[this.m_currWindowIndex])
				{
					this.windowsList[this.m_currWindowIndex].gameObject.SetActive(false);
				}
				// After the swap, m_nextWindowIndex of -1 marks the carousel as idle again.
				this.m_currWindowIndex = this.m_nextWindowIndex;
				this.m_nextWindowIndex = -1;
				this.m_transitionProgress = 1f;
			}
		}
	}

	private void SetCircleState(int windowIndex)
	{
		int i = -1;
		while (++i < this.circles.Length)
		{
			if (i == windowIndex)
			{
				this.circles[i].GetComponent<CircleSelector>().SetActivated(true);
			}
			else
			{
				this.circles[i].GetComponent<CircleSelector>().SetActivated(false);
			}
		}
	}

	private void GoToWindow(int windowIndex, int scrollDirection)
	{
		// Requests made during a transition are ignored rather than queued.
		if (this.m_nextWindowIndex < 0)
		{
			this.SetCircleState(windowIndex);
			this.m_nextWindowIndex = windowIndex;
			this.m_transitionProgress = 0f;
			if (this.windowsList[this.m_nextWindowIndex])
			{
				this.windowsList[this.m_nextWindowIndex].gameObject.SetActive(true);
			}
			this.m_scrollDirection = scrollDirection;
		}
	}

	/// <summary>
	/// Scrolls to a new window at a given index
	/// </summary>
	public void ClickOnCircle(int index)
	{
		CancelInvoke(nameof(this._Next));
		// Clicking the current bullet keeps the current window in place.
		if (index == this.m_currWindowIndex)
		{
			return;
		}
		// Direction is chosen from the index only.
		GoToWindow(index, index > this.m_currWindowIndex ? 1 : -1);
	}

	/// <summary>
	/// Goes to the next window
	/// </summary>
	public void GoToNext()
	{
		// Manual navigation cancels automatic scrolling for good, until the next enable.
		CancelInvoke(nameof(this._Next));
		this._Next();
	}

	/// <summary>
	/// Goes to the previous window
	/// </summary>
	public void GoToPrevious()
	{
		CancelInvoke(nameof(this._Next));
		this._Previous();
	}

	private void _Next()
	{
		// Wraps to the first window, e.g. with 4 windows, index 3 goes to 0.
		int targetWindowIndex = (m_currWindowIndex + 1) % this.windowsList.Count;
		this.GoToWindow(targetWindowIndex, 1);
	}

	private void _Previous()
	{
		int targetWindowIndex = m_currWindowIndex - 1;

		// Wraps to the last window, e.g. with 4 windows, index 0 goes to 3.
		if (targetWindowIndex < 0)
		{
			targetWindowIndex = this.windowsList.Count - 1;
		}

		this.GoToWindow(targetWindowIndex, -1);
	}
}
