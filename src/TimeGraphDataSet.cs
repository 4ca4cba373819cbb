/*
 * A colored, serializable series of float samples for a time graph, capped so that the oldest
 * samples are dropped once maxEntries is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimeGraphDataSet
{
    public Color displayColor;
    public List<float> data = new List<float>();
    
    private int maxEntries = 10000;

    public TimeGraphDataSet()
    {
    }

    public TimeGraphDataSet(Color color)
    {
        this.displayColor = color;
    }

    public void PushData(float y)
    {
        // A loop, not a single removal, so lowering the cap through SetMaxEntries trims the
        // surplus on the next push.
        while (data.Count >= maxEntries)
        {
            data.RemoveAt(0);
        }

        data.Add(y);
    }

    public void SetMaxEntries(int maxEntries)
    {
        this.maxEntries = maxEntries;
    }
}
