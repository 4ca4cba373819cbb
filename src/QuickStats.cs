/*
 * Each frame, writes the quality level (with " (Auto)" when auto-adjust is on), the frame rate and
 * the network round-trip time into whichever labels are assigned.
 */
using UnityEngine;
using TMPro;

public class QuickStats : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI settings;
	[SerializeField]
	private TextMeshProUGUI fps;
	[SerializeField]
	private TextMeshProUGUI ping;

	void Update()
	{
		if (settings)
		{
			settings.text = string.Format("{0}{1}", Singleton<QualityManager>.Instance.Level.ToString(),
				Singleton<QualityManager>.Instance.AutoAdjust ? " (Auto)" : string.Empty);
		}
		if (fps)
		{
			// The "0." format gives a whole number with no decimals, so 59.6 shows as 60.
			fps.text = string.Format("{0:0.}", Singleton<QualityManager>.Instance.Fps);
		}
		if (ping)
		{
			ping.text = string.Format("{0}[+/-{1}]ms", Singleton<NetworkManager>.Instance.RoundTripTimeMs, Singleton<NetworkManager>.Instance.RoundTripVarianceTimeMs);
		}
	}
}
