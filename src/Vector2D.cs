/*
 * A serializable 2D float vector with construction that turns NaN into zero, distance, addition,
 * subtraction, conversion to Unity's Vector2, and loading from a string-keyed dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct Vector2D
{
    public float x;
    public float y;

    /// <summary>
    /// NaN components become 0. The + and - operators build through this constructor, so their
    /// results get the same treatment.
    /// </summary>
    public Vector2D(float x, float y)
    {
        this.x = float.IsNaN(x) ? 0f : x;
        this.y = float.IsNaN(y) ? 0f : y;
    }

    public Vector2D(Vector2D baseVector)
    {
        x = baseVector.x;
        y = baseVector.y;
    }

    /// <summary>
    /// Unlike the float constructor, this one copies NaN components as they are.
    /// </summary>
    public Vector2D(Vector2 baseVector)
    {
        x = baseVector.x;
        y = baseVector.y;
    }

    public static Vector2D zero
    {
        get
        {
            return new Vector2D(0f, 0f);
        }
    }

    public static float Distance(Vector2D v1, Vector2D v2)
    {
        float dx = v1.x - v2.x;
        float dy = v1.y - v2.y;
        float sqrDist = dx * dx + dy * dy;
        return (float)System.Math.Sqrt(sqrDist);
    }

    public static Vector2D operator +(Vector2D v1, Vector2D v2)
    {
        return new Vector2D(v1.x + v2.x, v1.y + v2.y);
    }

    public static Vector2D operator -(Vector2D v1, Vector2D v2)
    {
        return new Vector2D(v1.x - v2.x, v1.y - v2.y);
    }

    public Vector2 ToVector2()
    {
        return new Vector2(x, y);
    }

    /// <summary>
    /// Zeros this instance and returns a copy of it. Because this is a struct, the zeroing is
    /// visible only on a variable or through the returned value.
    /// </summary>
    public Vector2D FromDefault()
    {
        x = 0f;
        y = 0f;
        return this;
    }

    /// <summary>
    /// A null dictionary gives zero. Each component is read with float.TryParse on the value's
    /// ToString, using the current culture, and a missing, null or unparsable entry becomes 0.
    /// </summary>
    public Vector2D FromJsonDict(Dictionary<string, object> dict)
    {
        if (dict == null)
        {
            return FromDefault();
        }

        object value;
        if (!dict.TryGetValue("x", out value) || value == null || !float.TryParse(value.ToString(), out x))
        {
            x = 0f;
        }
        if (!dict.TryGetValue("y", out value) || value == null || !float.TryParse(value.ToString(), out y))
        {
            y = 0f;
        }
        return this;
    }

    public override string ToString()
    {
        return string.Concat("{ x : ", x, ", y : ", y, " }");
    }
}
