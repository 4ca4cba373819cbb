/*
 * Formats times for a text label. SetTime shows minutes and seconds with milliseconds, with an
 * optional sign. FormatTime shows whole seconds and skips the redraw when the value has not
 * changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TextTimeHelper : TextHelper {

    int lastTimeSaved = -1;

	public void SetTime(float time, bool isTimeDiff = false)
	{
		// For 125.5 this gives min 2 and sec 5.5, shown as "2:05.500". With isTimeDiff a sign is
		// added, and zero counts as "+".
		var min = Mathf.FloorToInt(Mathf.Abs(time) / 60);
		var sec = Mathf.Abs(time) - min * 60;
		var text =
			(isTimeDiff ? (time < 0 ? "-" : "+") : string.Empty) +
			string.Format("{0}:{1}", min.ToString(), string.Format("{0:00.000}", sec));
		TextMeshProUGUI.text = text;
	}

    public void FormatTime(int time)
    {
        if(time == lastTimeSaved)
        {
            return;
        }
        if(time == 0)
        {
            // Zero clears the label and is stored, so the next non-zero value always
            // redraws.
            lastTimeSaved = 0;
            TextMeshProUGUI.text = string.Empty;
            return;
        }
		lastTimeSaved = time;
		string negative = string.Empty;
        // Only negative values reach this point, since zero returned above; the sign goes into the
        // text and the math uses the absolute value.
        if(time <= 0)
        {
            negative = "-";
            time = -time;
        }
        TimeSpan t = new TimeSpan(0, 0, time);
        // Minutes are not capped at 59: 125 gives "2:05", -125 gives "-2:05", and 3700 gives
        // "61:40".
        string text = string.Format("{0}{1}:{2:00}", negative, ((int)t.TotalMinutes), t.Seconds);
        TextMeshProUGUI.text = text;
    }
}
