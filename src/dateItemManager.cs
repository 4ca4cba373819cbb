/*
 * Writes a month header as TimeUtils' name for the month index, a space and the year. A height
 * above 0 overrides the layout's preferred height.
 */
using System;

public class dateItemManager : UnityEngine.MonoBehaviour
{
	public dateItemManager()
	{
	}

	public void Init(DateTime dt, float height = 0f)
	{
		this.dateName.text = TimeUtils._GetMonthNameByIndex(dt.Month) + " " + dt.Year.ToString();
		if (height > 0f)
		{
			UnityEngine.UI.LayoutElement component = base.GetComponent<UnityEngine.UI.LayoutElement>();
			if (component != null)
			{
				component.preferredHeight = height;
			}
		}
	}

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI dateName;
}
