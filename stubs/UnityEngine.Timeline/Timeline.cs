// Stand-in for UnityEngine.Playables and UnityEngine.Timeline (engine packages, not rebuilt): timelines keep
// their tracks and a director keeps its asset; nothing is animated or played.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
	public abstract class PlayableAsset : ScriptableObject { }

	public class PlayableDirector : Behaviour
	{
		[SerializeField] PlayableAsset m_PlayableAsset;

		public PlayableAsset playableAsset { get { return m_PlayableAsset; } set { m_PlayableAsset = value; } }
		public void Play() { }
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
	}
}
