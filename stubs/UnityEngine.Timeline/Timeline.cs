// Stand-in for UnityEngine.Playables and UnityEngine.Timeline (engine packages, not rebuilt): timelines keep
// their tracks and a director keeps its asset and play state on the engine clock; nothing is animated.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }

	public abstract class PlayableAsset : ScriptableObject
	{
		public virtual double duration { get { return 0.0; } }
	}

	public class PlayableDirector : Behaviour
	{
		[SerializeField] PlayableAsset m_PlayableAsset;
		PlayState m_State;
		double m_Time;
		float m_StartClock;

		public PlayableAsset playableAsset { get { return m_PlayableAsset; } set { m_PlayableAsset = value; } }
		public double duration { get { return m_PlayableAsset != null ? m_PlayableAsset.duration : 0.0; } }
		public PlayState state { get { return m_State; } }
		/// <summary>Runs on the engine clock while playing and holds at the end.</summary>
		public double time
		{
			get { return m_State == PlayState.Playing ? System.Math.Min(duration, m_Time + (Time.time - m_StartClock)) : m_Time; }
			set { m_Time = value; m_StartClock = Time.time; }
		}

		public void Play()
		{
			if (m_State == PlayState.Playing) return;
			m_StartClock = Time.time;
			m_State = PlayState.Playing;
		}
		public void Pause()
		{
			m_Time = time;
			m_State = PlayState.Paused;
		}
		public void Stop()
		{
			m_Time = 0.0;
			m_State = PlayState.Paused;
		}
	}
}

namespace UnityEngine.Timeline
{
	public class TrackAsset : PlayableAsset { }

	public class AnimationTrack : TrackAsset
	{
		[SerializeField] Vector3 m_Position;

		public Vector3 position { get { return m_Position; } set { m_Position = value; } }
	}

	public class TimelineAsset : PlayableAsset
	{
		[SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();

		public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks.ToArray(); }

		public T CreateTrack<T>(string name) where T : TrackAsset
		{
			var track = ScriptableObject.CreateInstance<T>();
			track.name = name;
			m_Tracks.Add(track);
			return track;
		}
	}
}
