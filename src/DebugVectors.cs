/*
 * Collects colored line segments, each tagged with an int, for debug drawing. Callers Add
 * segments, read them through the vectors property, and Clear them by tag or all at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugVectors
{
	public DebugVectors()
	{
		vectors = new List<DebugVector>();
	}

	////////////////////////////////////////////////////////////////////////////////
	public struct DebugVector
	{
		public DebugVector(Vector3 startPos, Vector3 endPos, Color color, int tag)
		{
			this.startPos = startPos;
			this.endPos = endPos;
			this.color = color;
			this.tag = tag;
		}

		public Vector3 startPos;
		public Vector3 endPos;
		public Color color;
		public int tag;
	}

	public List<DebugVector> vectors { get; private set; }

	////////////////////////////////////////////////////////////////////////////////
	public void Add(Vector3 startPos, Vector3 endPos, Color? color, int tag)
	{
		// A null color falls back to white.
		if (color == null)
			color = Color.white;

		vectors.Add(new DebugVector(startPos, endPos, color.Value, tag));
	}

	////////////////////////////////////////////////////////////////////////////////
	public void Clear(int tag = -1)
	{
		// Only tags above zero clear selectively. The default -1, zero or any negative tag empties
		// the whole list.
		if (tag > 0)
			vectors.RemoveAll(v => v.tag == tag);
		else
			vectors.Clear();
	}
}
