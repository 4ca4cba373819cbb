/*
 * Shows the player's challenge history one page at a time under month headers. Opening resets to
 * page 1 with the filter off. Opening, paging and toggling the filter all go through
 * InitCurrentPage, which clears the list, shows the loading panel and requests the page from
 * GameSparksManager. OnGetHistory passes a valid reply to FillCurrentPage, which builds the rows
 * and sets the pager buttons. While IsLoading is true, paging and filter input is ignored.
 */
using System;

/// <summary>
/// Paged history of the player's challenges, grouped under month headers, with an optional filter
/// that keeps only TALRIRIX challenges.
/// </summary>
public class ChallengesHistory : UnityEngine.MonoBehaviour
{
	public ChallengesHistory()
	{
	}

	private void OnEnable()
	{
		PlayerInfoHelper instance = Singleton<PlayerInfoHelper>.Instance;
		if (instance != null)
		{
			// The player info panel is hidden while this screen is up, and OnDisable shows it
			// again.
			instance.gameObject.SetActive(false);
		}
		currentPage = 1;
		IsLoading = false;
		onlyTALRIRIX = false;
		switchImage.color = new UnityEngine.Color(0.27058825f, 0.27058825f, 0.27058825f);
		InitCurrentPage();
	}

	public void OnPageNext()
	{
		if (IsLoading)
		{
			return;
		}
		currentPage++;
		InitCurrentPage();
	}

	public void OnPagePrevious()
	{
		if (IsLoading)
		{
			return;
		}
		if (currentPage > 1)
		{
			currentPage--;
			InitCurrentPage();
		}
	}

	public void SwitchFilter()
	{
		if (!IsLoading)
		{
			onlyTALRIRIX = !onlyTALRIRIX;
			if (onlyTALRIRIX)
			{
				switchImage.color = new UnityEngine.Color(0.050980393f, 0.5803922f, 0.28235295f);
			}
			else
			{
				switchImage.color = new UnityEngine.Color(0.27058825f, 0.27058825f, 0.27058825f);
			}
			InitCurrentPage();
		}
	}

	private void InitCurrentPage()
	{
		IsLoading = true;
		this.pageNumber.text = currentPage.ToString();
		// Destroy takes effect after the current frame, so removing children while iterating does
		// not upset the loop. The pager container is kept and reused.
		foreach (UnityEngine.Transform transform in this.scrollListRoot)
		{
			if (transform != this.pageSwitchContainer)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
		}
		// 51 rows are requested although at most 50 are drawn. A full 51-row reply is how
		// FillCurrentPage learns that a next page exists.
		Singleton<GameSparksManager>.Instance.GetHistory(delegate(Services.GameSparks.ResponseUserGetHistory response)
		{
			this.OnGetHistory(response);
		}, 51, currentPage, null, null);
	}

	private void OnGetHistory(Services.GameSparks.ResponseUserGetHistory response)
	{
		// A reply that arrives after the screen was closed is dropped, and OnEnable resets
		// IsLoading on the next open.
		if (!base.isActiveAndEnabled)
		{
			return;
		}
		if (response == null || !response.IsValid)
		{
			IsLoading = false;
			// This must come after the IsLoading assignment, because that setter makes the list
			// active again.
			scrollListRoot.gameObject.SetActive(false);
			return;
		}
		FillCurrentPage(response.challengesResult);
	}

	private void FillCurrentPage(Services.GameSparks.ChallengeResult[] challenges)
	{
		int lastMonth = -1;
		int rowIndex = 0;
		int count = challenges.Length;
		// The filter only thins the rows already fetched, so a filtered page can show fewer than
		// 50 rows, or none, while next stays enabled.
		for (int i = 0; i < count && i < 50; i++)
		{
			if (!onlyTALRIRIX || challenges[i].challenge.isTALRIRIX)
			{
				DateTime dateTime = TimeUtils.UnixTimeToDateTime(challenges[i].challenge.date.start);
				// A header is added whenever the month differs from the previous kept row, and the
				// stripe counter restarts under it. For example, kept rows in March, March,
				// February give header, row(false), row(true), header, row(false).
				if (dateTime.Month != lastMonth)
				{
					lastMonth = dateTime.Month;
					UnityEngine.GameObject dateItem = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.datePrefab, this.scrollListRoot);
					dateItem.GetComponent<dateItemManager>().Init(dateTime, 0f);
					rowIndex = 0;
				}
				UnityEngine.GameObject challengeItem = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.challengePrefab, this.scrollListRoot);
				challengeItem.GetComponent<challengeItemManager>().Init(this, challenges[i], rowIndex % 2 == 1);
				rowIndex++;
			}
		}
		this.pageSwitchContainer.SetAsLastSibling();
		this.scroll.ForceValue(0f);
		// Exactly 51 results means the lookahead row came back. For example, 51 enables next,
		// while 37 marks the last page.
		this.pageNext.IsEnabled = (challenges.Length == 51);
		this.pagePrevious.IsEnabled = (currentPage > 1);
		IsLoading = false;
	}

	private void OnDisable()
	{
		PlayerInfoHelper instance = Singleton<PlayerInfoHelper>.Instance;
		if (instance != null)
		{
			instance.Show();
		}
	}

	public void ShowBubble(UnityEngine.Vector2 pos, string boatName)
	{
		if (this.bubbleDown.IsShowing || this.bubbleUp.IsShowing)
		{
			this.bubbleDown.Hide(false, null, true);
			this.bubbleUp.Hide(false, null, true);
			return;
		}
		this._ShowHelpBubble(pos, boatName);
	}

	private void _ShowHelpBubble(UnityEngine.Vector2 pos, string boatName)
	{
		UnityEngine.RectTransform component = this.bubbleDown.GetComponent<UnityEngine.RectTransform>();
		// Setting a world position under a parent can leave a nonzero local z, so local z is
		// forced to 0 after each placement.
		pos = new UnityEngine.Vector3(pos.x, pos.y, 0f);
		component.position = pos;
		component.localPosition = new UnityEngine.Vector3(component.localPosition.x, component.localPosition.y, 0f);
		if (component.position.y < -0.8)
		{
			component = this.bubbleUp.GetComponent<UnityEngine.RectTransform>();
			component.position = pos;
			component.localPosition = new UnityEngine.Vector3(component.localPosition.x, component.localPosition.y, 0f);
			this.bubbleUp.Show(string.Empty, boatName, null, null, null);
		}
		else
		{
			this.bubbleDown.Show(string.Empty, boatName, null, null, null);
		}
	}

	private bool IsLoading
	{
		get
		{
			return this.isLoading;
		}
		set
		{
			this.isLoading = value;
			this.loadingContainer.SetActive(this.isLoading);
			this.scrollListRoot.gameObject.SetActive(!this.isLoading);
		}
	}

	private int currentPage;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject datePrefab;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject challengePrefab;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform scrollListRoot;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform pageSwitchContainer;

	[UnityEngine.SerializeField]
	private SpriteSwapButton pageNext;

	[UnityEngine.SerializeField]
	private SpriteSwapButton pagePrevious;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI pageNumber;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image switchImage;

	[UnityEngine.SerializeField]
	private ScrollBehavior scroll;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject loadingContainer;

	[UnityEngine.SerializeField]
	private Bubble bubbleDown;

	[UnityEngine.SerializeField]
	private Bubble bubbleUp;

	private bool onlyTALRIRIX;

	private bool isLoading;
}
