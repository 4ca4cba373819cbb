/*
 * A serializable 3D float vector with construction that turns NaN into zero, distance, length,
 * normalization, addition, subtraction, scaling by a float, conversion to Unity's Vector3, and
 * loading from a string-keyed dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct Vector3D
{
    public float x;
    public float y;
    public float z;

    /// <summary>
    /// NaN components become 0. The +, - and * operators build through this constructor, so their
    /// results get the same treatment.
    /// </summary>
    public Vector3D(float x, float y, float z)
    {
        this.x = float.IsNaN(x) ? 0f : x;
        this.y = float.IsNaN(y) ? 0f : y;
        this.z = float.IsNaN(z) ? 0f : z;
    }

    public Vector3D(Vector3D baseVector)
    {
        x = baseVector.x;
        y = baseVector.y;
        z = baseVector.z;
    }

    /// <summary>
    /// Unlike the float constructor, this one copies NaN components as they are.
    /// </summary>
    public Vector3D(Vector3 baseVector)
    {
        x = baseVector.x;
        y = baseVector.y;
        z = baseVector.z;
    }

    public static Vector3D zero
    {
        get
        {
            return new Vector3D(0f, 0f, 0f);
        }
    }

    public static float Distance(Vector3D v1, Vector3D v2)
    {
        float dx = v1.x - v2.x;
        float dy = v1.y - v2.y;
        float dz = v1.z - v2.z;
        float sqrDist = dx * dx + dy * dy + dz * dz;
        return (float)System.Math.Sqrt(sqrDist);
    }

    public static Vector3D operator +(Vector3D v1, Vector3D v2)
    {
        return new Vector3D(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
    }

    public static Vector3D operator -(Vector3D v1, Vector3D v2)
    {
        return new Vector3D(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
    }

    /// <summary>
    /// For example, (1, 2, 3) * 2 gives (2, 4, 6).
    /// </summary>
    public static Vector3D operator *(Vector3D v, float factor)
    {
        return new Vector3D(v.x * factor, v.y * factor, v.z * factor);
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, y, z);
    }

    public float Length()
    {
        return (float)System.Math.Sqrt(x * x + y * y + z * z);
    }

    /// <summary>
    /// Scales in place to unit length; for example, (3, 0, 4) becomes (0.6, 0, 0.8).
    /// </summary>
    public void Normalize()
    {
        float length = Length();
        x /= length;
        y /= length;
        z /= length;
    }

    /// <summary>
    /// Zeros this instance and returns a copy of it. Because this is a struct, the zeroing is
    /// visible only on a variable or through the returned value.
    /// </summary>
    public Vector3D FromDefault()
    {
        x = 0f;
        y = 0f;
        z = 0f;
        return this;
    }

    /// <summary>
    /// A null dictionary gives zero. Each of x, y and z is read with float.TryParse on the value's
    /// ToString, using the current culture, and a missing, null or unparsable entry becomes 0.
    /// </summary>
    public Vector3D FromJsonDict(Dictionary<string, object> dict)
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
        if (!dict.TryGetValue("z", out value) || value == null || !float.TryParse(value.ToString(), out z))
        {
            z = 0f;
        }
        return this;
    }

    public override string ToString()
    {
        return string.Concat("{ x : ", x, ", y : ", y, ", z : ", z, " }");
    }
}
