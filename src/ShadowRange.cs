/*
 * Serializable pairing of a colour with an upper bound value.
 */
using System;
using UnityEngine;

[Serializable]
public struct ShadowRange
{
    public Color color;
    public float maxBound;
}
