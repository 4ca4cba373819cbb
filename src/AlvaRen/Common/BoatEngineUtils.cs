/*
 * Angle helpers for the engine: Evaluate linearly interpolates a per-degree table by |TWA|, and
 * GetSignedAngleDegreesDiff returns the shortest signed turn in degrees.
 */
using UnityEngine;
using AlvaRen.Common.Config;

namespace AlvaRen.Common
{
	public class BoatEngineUtils
	{
		public static float Evaluate(float twa, float[] valuesOverTwa)
		{
			int last = valuesOverTwa.Length - 1;
			if (last < 0)
			{
				return 0f;
			}

			if (twa < 0)
			{
				twa = -twa;
			}
			int k = Mathf.FloorToInt(twa);
			int j = Mathf.CeilToInt(twa);
			if (j > last)
			{
				j = last;
			}
			if (k > last)
			{
				k = last;
			}

			if (j == k) return valuesOverTwa[k];
			// Indices are whole degrees: TWA -45.5 reads halfway between entries 45 and 46, and
			// angles beyond the table use the last entry.
			return valuesOverTwa[k] + (valuesOverTwa[j] - valuesOverTwa[k]) * (twa - k) / (j - k);
		}

		public static float GetSignedAngleDegreesDiff(float origAngleDegrees, float targetAngleDegrees)
		{
			float diff = targetAngleDegrees - origAngleDegrees + 180;
			while (diff >= 360)
			{
				diff -= 360;
			}
			while (diff < 0)
			{
				diff = diff + 360;
			}
			diff -= 180;
			return diff;
		}
	}
}
