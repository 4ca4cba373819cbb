// Stand-in for UnityEngine (engine, not rebuilt): audio. Nothing is heard; an AudioSource keeps its values
// and plays on the engine clock: it is playing from Play until Stop, or until its clip's length has passed
// (a looping source plays on).
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int m_Samples, m_Frequency = 44100;

		// blank placeholder (missing art): no samples
		AudioClip() { }

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Mute;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_PlayOnAwake = true;
		bool m_Playing;
		float m_StartTime;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Clip == null || !isActiveAndEnabled) return false;
				return m_Loop || m_Pitch == 0f || Time.time - m_StartTime < m_Clip.length / Math.Abs(m_Pitch);
			}
		}

		public void Play()
		{
			if (m_Clip == null || !isActiveAndEnabled) return;
			m_Playing = true;
			m_StartTime = Time.time;
		}
		public void Stop() { m_Playing = false; }

		// as Unity: an enabled source with playOnAwake plays its clip, a disabled one stops
		void OnEnable() { if (m_PlayOnAwake) Play(); }
		void OnDisable() { Stop(); }
	}
}
