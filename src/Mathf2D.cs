using UnityEngine;

public static class Mathf2D
{
	////////////////////////////////////////////////////////////////////////////////
	public static bool IsPointInCircleSqr(Vector2 point, Vector2 center, float radiusSqr)
	{
		Vector2 fromCenterToPoint = center - point;
		return fromCenterToPoint.sqrMagnitude < radiusSqr;
	}

	////////////////////////////////////////////////////////////////////////////////
	public static bool IsPointInCircle(Vector2 point, Vector2 center, float radius)
	{
		Vector2 fromCenterToPoint = center - point;
		return fromCenterToPoint.magnitude < radius;
	}

	////////////////////////////////////////////////////////////////////////////////
	public static Vector2 Rotate(Vector2 point, float angleRad)
	{
		float sin = Mathf.Sin(angleRad);
		float cos = Mathf.Cos(angleRad);
		return new Vector2(cos * point.x - sin * point.y, sin * point.x + cos * point.y);
	}

	/// <summary>
	/// Segment intersection using perp products; touching endpoints count as intersecting.
	/// </summary>
	public static bool AreLinesIntersecting(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2)
	{
		Vector2 u = end1 - start1;
		Vector2 v = end2 - start2;
		Vector2 w = start1 - start2;

		float D = Mathf2D.Perp(u, v);
		
		// Near-zero D means parallel segments; the tolerance avoids dividing by a tiny number
		// below.
		if ( Mathf.Abs( D ) < 1e-5f)
		{
			if (Mathf2D.Perp(u, w) != 0 || Mathf2D.Perp(v, w) != 0)
				return false;                    // they are NOT collinear

			// they are collinear or degenerate
			// check if they are degenerate points
			float t0, t1;                   // endpoints as parameters
			Vector2 w2;
			float du = Vector2.Dot(u, u);           // u'*u
			float dv = Vector2.Dot(v, v);           // v'*v
			if (du == 0 && dv == 0)
			{            
				// both degenerate tests are identical
				if (start1 != start2)         // u.P0 == v.P0 ?
					return false;	// 2 distinct points
				return true;		// the same point
			}
			
			if (du == 0)	// u is a single point: called 2nd to simplify code
			{
				// v(0) == u(0) ?
				if ( !InSegment( start1, start2, end2 ) )
					return false;
				return true;
			}
			else if (dv == 0)	   // v is a single point: called 1st to simplify code
			{
				// u(0) == v(0) ?
				if ( !InSegment( start2, start1, end1 ) )
					return false;
				return true;
			}

			// they are collinear segments - get overlap (or not)
			// endpoints of S1 in eqn for S2       
			w2 = end1 - start2;
			// For collinear segments, S1's endpoints are projected onto S2 as parameters along it;
			// the x axis is used unless S2 is vertical.
			if (v.x != 0)
			{
				t0 = w.x / v.x;
				t1 = w2.x / v.x;
			}
			else
			{
				t0 = w.y / v.y;
				t1 = w2.y / v.y;
			}

			if (t0 > t1)                  // must have t0 smaller than t1
			{      
				// swap if not
				float t = t0;
				t0 = t1;
				t1 = t;
			}
			// The segments overlap when the parameter range [t0, t1] meets [0, 1].
			if (t0 > 1 || t1 < 0)
			{
				return false;                     // NO overlap
			}
			return true;								// they overlap in 1 segment
		}

		float sI = Perp(v, w) / D;
		if (sI < 0 || sI > 1)
			return false;                    // no intersect with S0
		
		float tI = Perp(u, w) / D;
		if (tI < 0 || tI > 1)
			return false;                    // no intersect with S1
		
		return true;
	}

	////////////////////////////////////////////////////////////////////////////////
	private static bool InSegment( Vector2 point, Vector2 start, Vector2 end )
	{
		// Assumes the point is already collinear with the segment; only one axis is tested.
		if (start.x != end.x)
		{
			// S is not vertical
			if (start.x <= point.x && point.x <= end.x)
				return true;
			if (start.x >= point.x && point.x >= end.x)
				return true;
		}
		else
		{
			// S is vertical, so test y-coordinate
			if (start.y <= point.y && point.y <= end.y)
				return true;
			if (start.y >= point.y && point.y >= end.y)
				return true;
		}
		return false;
	}

	////////////////////////////////////////////////////////////////////////////////
	private static float Perp(Vector2 u, Vector2 v)
	{
		// 2D cross product: zero when the vectors are parallel.
		return u.x * v.y - u.y * v.x;
	}

	////////////////////////////////////////////////////////////////////////////////
	public static Vector2 ToVector2(Vector3 point)
	{
		// Maps world XZ to 2D, dropping the height.
		return new Vector2(point.x, point.z);
	}
}
