/*
 * Water quality levels; declared High first, but the numeric order runs from Low 0 to High 2.
 */
using UnityEngine;


namespace UnityStandardAssets.Water
{
    public enum WaterQuality
    {
        High = 2,
        Medium = 1,
        Low = 0
    }
}
