/*
 * Vector helpers for a 3D world: the nearest point on a segment, and lifting a 2D point onto the
 * XZ plane at height 0.
 */
using UnityEngine;

public static class Mathf3D
{
	//Point in 3d space
	public static Vector3 ClosestPointOnLine(Vector3 start, Vector3 end, Vector3 point)
	{
		float numerator = Vector3.Distance(start, end);
		if (numerator == 0)
			return start;

		Vector3 l = end - start;
		Vector3 toPoint = point - start;

		// Projects by distance times cosine, clamped to [0,1], so a point behind start returns
		// start. For example, start (0,0,0), end (10,0,0) and point (5,5,0) give 0.707 × 0.707 =
		// 0.5, so the result is (5,0,0).
		float pos = Mathf.Clamp01(toPoint.magnitude / numerator * Mathf.Clamp01(Vector3.Dot(l.normalized, toPoint.normalized)));
		return start + l * pos;
	}

	////////////////////////////////////////////////////////////////////////////////
	public static Vector3 ToVector3(Vector2 point)
	{
		return new Vector3(point.x, 0, point.y);
	}
}
