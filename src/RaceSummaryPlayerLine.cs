/*
 * One row of a race summary: a settable start name plus a finish line showing position and name, a
 * colour square, and a background bar that can be hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceSummaryPlayerLine : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI uiStartName;
	[SerializeField] private TextMeshProUGUI uiFinishName;
	[SerializeField] private Image uiColorSquare;
	[SerializeField] private GameObject backgroundBar;

	private void Awake()
	{
	}

	public string StartName { set { if (uiStartName) uiStartName.text = value; } }

	public void Init(string finishName, string posSubString, Color color, bool hideBar)
	{
		if (uiFinishName)
			uiFinishName.text = string.Format("<b>{0}</b> - {1}", posSubString, finishName);
		if (uiColorSquare)
			uiColorSquare.color = color;
		// Init only ever turns the bar off; a false hideBar leaves it in whatever state it already
		// has.
		if (backgroundBar && hideBar)
			backgroundBar.SetActive(false);
	}
}
