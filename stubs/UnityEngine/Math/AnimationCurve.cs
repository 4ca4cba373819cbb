// Stand-in for UnityEngine (engine, not rebuilt): AnimationCurve and Keyframe (cubic Hermite between keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		/// <summary>
		/// Unity's Keyframe also carries inWeight, outWeight and weightedMode. This stub has none
		/// of them, so Evaluate treats every segment as unweighted.
		/// </summary>
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// Returns a copy, as Unity does; assigning replaces the keys (sorted by time).
		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys.Clear();
				if (value != null) m_Keys.AddRange(value);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}
		public int length { get { return m_Keys.Count; } }

		// The new key gets smooth tangents from its neighbours; -1 when a key already sits at that time.
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index < 0) return index;
			Keyframe k = m_Keys[index];
			float tangent = 0f;
			bool hasPrev = index > 0, hasNext = index < m_Keys.Count - 1;
			if (hasPrev && hasNext)
			{
				Keyframe p = m_Keys[index - 1], n = m_Keys[index + 1];
				tangent = (n.value - p.value) / (n.time - p.time);
			}
			else if (hasPrev)
			{
				Keyframe p = m_Keys[index - 1];
				tangent = (k.value - p.value) / (k.time - p.time);
			}
			else if (hasNext)
			{
				Keyframe n = m_Keys[index + 1];
				tangent = (n.value - k.value) / (n.time - k.time);
			}
			k.inTangent = k.outTangent = tangent;
			m_Keys[index] = k;
			return index;
		}
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
			if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
			m_Keys.Insert(i, key);
			return i;
		}
		public void RemoveKey(int index) { m_Keys.RemoveAt(index); }

		// Clamped outside the keys' time range.
		public float Evaluate(float time)
		{
			// Unity also applies the curve's preWrapMode and postWrapMode, such as Loop or
			// PingPong, outside the key range. This stub has no wrap modes and always clamps to
			// the end keys.
			int n = m_Keys.Count;
			if (n == 0) return 0f;
			if (time <= m_Keys[0].time || n == 1) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 0;
			while (m_Keys[i + 1].time < time) i++;
			Keyframe a = m_Keys[i], b = m_Keys[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}
