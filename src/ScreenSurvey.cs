using System;
using UnityEngine;

/// <summary>
/// Survey popup offered once before joining a race, to a player who has not answered it. The
/// survey itself is a web page, opened with the player's id; answering or skipping both go on
/// with the join. Close only hides it, without going on.
/// </summary>
public class ScreenSurvey : Singleton<ScreenSurvey>
{
	[SerializeField]
	private GameObject m_container = null;
	[SerializeField]
	private SpriteSwapButton m_buttonAnswer = null;
	[SerializeField]
	private SpriteSwapButton m_buttonSkip = null;
	/// <summary>
	/// Address of the survey; {0} is replaced by the player id.
	/// </summary>
	[SerializeField]
	private string m_surveyUrlFormat = null;

	private Action m_doneCallback = null;

	public bool ShouldShow
	{
		get
		{
			GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
			PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
			return !string.IsNullOrEmpty(m_surveyUrlFormat) && playerDetails != null && !playerDetails.IsSurveyAnswered;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		if (m_buttonAnswer != null)
		{
			m_buttonAnswer.Button.onClick.AddListener(_OnClickAnswer);
		}
		if (m_buttonSkip != null)
		{
			m_buttonSkip.Button.onClick.AddListener(_Done);
		}

		_SetVisible(false);
	}

	public void Open(Action doneCallback)
	{
		m_doneCallback = doneCallback;
		_SetVisible(true);
	}

	public void Close()
	{
		m_doneCallback = null;
		_SetVisible(false);
	}

	private void _OnClickAnswer()
	{
		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
		if (!string.IsNullOrEmpty(m_surveyUrlFormat) && playerDetails != null)
		{
			Application.OpenURL(string.Format(m_surveyUrlFormat, playerDetails.UserId));
		}
		_Done();
	}

	/// <summary>
	/// The screen is hidden before the callback runs, so the callback may open it again.
	/// </summary>
	private void _Done()
	{
		Action doneCallback = m_doneCallback;
		Close();

		if (doneCallback != null)
		{
			doneCallback();
		}
	}

	private void _SetVisible(bool isVisible)
	{
		if (m_container != null)
		{
			m_container.SetActive(isVisible);
		}
	}
}
