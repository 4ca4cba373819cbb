using System;

/// <summary>
/// One row of the challenge history: title, start day, rank, races run over the races needed and
/// average points. Odd rows are shaded.
/// </summary>
public class challengeItemManager : UnityEngine.MonoBehaviour
{
	public challengeItemManager()
	{
	}

	public void Init(ChallengesHistory owner, Services.GameSparks.ChallengeResult result, bool isOddRow)
	{
		this.title.text = result.challenge.title;
		DateTime dateTime = TimeUtils.UnixTimeToDateTime(result.challenge.date.start);
		this.day.text = dateTime.Day.ToString();
		// A rank of 0 means not ranked.
		this.rank.text = (result.rank > 0) ? result.rank.ToString() : "-";
		this.races.text = result.nbRace.ToString() + " / " + result.minRaces.ToString();
		this.points.text = StringUtils.FloatToString(result.avgPoints, 1, 1);
		if (this.talririxIcon != null)
		{
			this.talririxIcon.SetActive(result.challenge.isTALRIRIX);
		}
		if (this.background != null)
		{
			this.background.enabled = isOddRow;
		}
	}

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI title;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI day;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI rank;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI races;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI points;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject talririxIcon;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image background;
}
