/*
 * Defines colour pools as assets and a ColorRange that joins several pools into one flat index
 * space. GetColor picks a colour inside the pool that a flat index falls in, shifted by a seed, so
 * the same index and seed always give the same colour. The flat list and the index-to-pool map are
 * built lazily on the first call.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorPool.asset", menuName = ("Color Pool"), order = 522)]
public class ColorPool : ScriptableObject
{
	public List<Color> colors;
}
[System.Serializable]
public class ColorRange
{
	public ColorPool[] pools;

	public List<Color> allColors = new List<Color>();

	// Key = idx, value = which color pool index to apply that idx
	// if a color is not present, apply the default one
	public SortedList<int, int> ranges = new SortedList<int, int>();

	public Color GetColor(int idx, int seed)
	{
		if (SetColors())
		{
			int range = GetRange(idx);
			if (range >= 0)
			{
				// Example: pools of sizes 2 and 3 give 5 colours. GetColor(3, 7) gives gSeed = 7 %
				// 5 = 2 and pool 1, then (2 + 3) % 3 = 2, which returns pools[1].colors[2].
				int gSeed = Mathf.Abs(seed) % allColors.Count;
				int localSeed = (gSeed + idx) % pools[range].colors.Count;
				return pools[range].colors[localSeed];
			}
		}
		// An index outside the flat range, or no colours at all, gives white.
		return Color.white;
	}
	int GetRange(int idx)
	{
		if (ranges.ContainsKey(idx))
			return ranges[idx];
		return -1;
	}
	bool SetColors()
	{
		// Built only while allColors is empty, so entries already present in the serialized lists
		// stop the rebuild. ranges maps each flat index to the pool it came from.
		if (allColors.Count == 0)
		{
			int counter = 0;
			for (int i = 0; i < pools.Length; i++)
			{
				for (int j = 0; j < pools[i].colors.Count; j++)
				{
					allColors.Add(pools[i].colors[j]);
					ranges.Add(counter++, i);
				}
			}
		}
		return allColors.Count > 0;
	}
}
