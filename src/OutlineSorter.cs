/*
 * Orders 2D vectors by direction: -1 when v2 lies 0–180° counterclockwise of v1, 0 when aligned,
 * otherwise 1; the non-generic overload unboxes to Vector2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OutlineSorter : IComparer, IComparer<Vector2>
{
    public OutlineSorter()
    {
    }

    public int Compare(Vector2 v1, Vector2 v2)
    {
        float angle = Vector2.SignedAngle(v1.normalized, v2.normalized);
        if (angle == 0)
            return 0;
        else
            return (angle > 0 && angle < 180) ? -1 : 1;
    }

    int IComparer.Compare(System.Object data1, System.Object data2)
    {
        return Compare((Vector2) data1, (Vector2) data2);
    }
}
