/*
 * On start, moves the director's GameObject to the position of each animation track on its
 * timeline, ending at the last one, and plays the timeline whenever Space is pressed.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

public class DebugLaunchTimeline : MonoBehaviour
{
    public PlayableDirector playable;

    void Start()
    {
        if (playable == null)
            return;

        TimelineAsset ta = playable.playableAsset as TimelineAsset;
        if (ta == null)
            return;

        foreach (TrackAsset ha in ta.GetOutputTracks())
        {
            AnimationTrack at = ha as AnimationTrack;
            if (at == null)
                continue;

            playable.transform.position = at.position;

        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
            playable.Play();
    }
}
