/*
 * Serializable weighted link from an id to a MagnetHelper target.
 */
using System;
using UnityEngine;

[Serializable]
public struct MagnetableAttributes
{
    public int id;
    public MagnetHelper target;
    public float weight;
}
