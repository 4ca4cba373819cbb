/*
 * Static helpers that wrap degree angles into ranges, take signed differences between headings,
 * and round or blend floats. Each method stands alone, takes its inputs by value or by ref, and
 * keeps no shared state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlvaRen.Common
{
	public class Utils
	{
		////////////////////////////////////////////////////////////////////////////////
		public static double InRangeDeg(double value, double minValue, double maxValue)
		{
			// Out-of-range values shift by whole turns toward the range. For example, value -30
			// with range [0,360] gives Ceiling(30/360)=1, so -30+360=330. Value 400 with max 360
			// gives Ceiling(40/360)=1, so 400-360=40.
			double result = value;

			// A NaN in any argument yields 0 instead of propagating.
			if (double.IsNaN(value) || double.IsNaN(minValue) || double.IsNaN(maxValue))
				result = 0;

			else if (value >= minValue && value <= maxValue)
				result = value;

			else if (value < minValue)
				result = value + 360 * System.Math.Ceiling((minValue - value) / 360);

			else if (value > maxValue)
				result = value - 360 * System.Math.Ceiling((value - maxValue) / 360);

			else
				result = value;

			// This catches NaN produced by the arithmetic itself. For example, an infinite value
			// with a finite bound subtracts infinity from infinity.
			if (double.IsNaN(result))
				result = 0;

			return result;
		}

		/// <summary>
		/// Wraps into [0,360) by adding or removing whole turns, e.g. -370 becomes 350. The loop
		/// count grows with the magnitude of the input.
		/// </summary>
		public static void NormalizeAngleDegrees(ref float angleDegrees)
		{
			while (angleDegrees < 0f)
				angleDegrees += 360f;
			while (angleDegrees >= 360f)
				angleDegrees -= 360f;
		}

		/// <summary>
		/// Wraps into [-180,180], with both ends inclusive, so -180 and 180 are each left
		/// unchanged.
		/// </summary>
		public static void NormalizeAngleTWA(ref int angleDegrees)
		{
			while (angleDegrees < -180) angleDegrees += 360;
			while (angleDegrees > 180) angleDegrees -= 360;
		}

		public static void NormalizeAngleTWA(ref double angleDegrees)
		{
			while (angleDegrees < -180d) angleDegrees += 360d;
			while (angleDegrees > 180d) angleDegrees -= 360d;
		}

		/// <summary>
		/// Gives the shortest signed turn from A to B, in (-180,180]. For example, A=350 and B=10
		/// give -340, which wraps to 20.
		/// </summary>
		public static float DeltaAngle(float angleA, float angleB)
		{
			// record delta
			float delta = angleB - angleA;
			//normalize
			while (delta <= -180f) delta += 360f;
			while (delta > 180f) delta -= 360f;

			return delta;
		}

		/// <summary>
		/// Like DeltaAngle, but the range is [-180,180): shift by 180, wrap into [0,360), shift
		/// back. Orig 10 and target 190 give 360, then 0, then -180, where DeltaAngle would give
		/// 180.
		/// </summary>
		public static float GetSignedDeltaAngle(float origAngleDegrees, float targetAngleDegrees)
		{
			float delta = targetAngleDegrees - origAngleDegrees + 180f;

			while (delta >= 360f) delta -= 360f;
			while (delta < 0f) delta += 360f;

			delta -= 180f;

			return delta;
		}

		public static float Round(float inFloat, int nbAfterDot = 2)
		{
			float ret = inFloat;

			int mult = Mathf.RoundToInt(Mathf.Pow(10, nbAfterDot));   // nbAfterDot = 2 -> 100
			// Scales, rounds to an integer, then scales back, e.g. 1.2345 with 2 digits becomes
			// 123.45, then 123, then 1.23.
			float temp = Mathf.RoundToInt(ret * mult);
			ret = temp / mult;

			return ret;
		}

		public static Vector2 RoundPoint(float x, float y)
		{
			return new Vector2(Round(x, 2), Round(y, 2));
		}

		public static float Lerp(float a, float b, float t)
		{
			// t is not clamped, so values outside [0,1] extrapolate, e.g. a=0, b=10, t=2 gives 20.
			return (b * t) + (a * (1.0f - t));
		}
	}
}
