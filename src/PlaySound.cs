/*
 * Plays the configured sound through the SoundsManager singleton unless Mute has been set.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour 
{
    [SerializeField]
	private SoundAction sound = SoundAction.Countdown5s;


    public void Play()
    {
        if (!Mute)
        {
			Singleton<SoundsManager>.Instance.PlaySound(this.sound);
        }
    }

    public bool Mute { get; set; }
}
