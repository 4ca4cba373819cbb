/*
 * Plays its AudioSource on request, starting the clip at the end of the current frame. With
 * autoDestruct set, it deactivates its own GameObject once stopped. m_isPlaying is set only by
 * Play and cleared only by Stop, which OnDisable also calls.
 */
using UnityEngine;
using System.Collections;


public class SoundPlayer : AudioSourceHelper 
{
	/************************************************************************************/
	/*------------------------------------ MEMBERS -------------------------------------*/
	/************************************************************************************/
	[SerializeField]
	private SoundAction soundAction = SoundAction.RaceStart;
	public SoundAction SoundAction { get { return this.soundAction; } }

	public bool IsPlaying { get { return AudioSource != null && AudioSource.isPlaying; } }

	[SerializeField][Range(0,1)]
	private float maxVolume = 1.0f;
	public float MaxVolume{ get{ return this.maxVolume; } set { this.maxVolume = value; } }

	[SerializeField]
	private bool autoDestruct = true;
	private bool m_isPlaying = false;

	void OnDisable()
	{
		Stop();
	}

	void Update()
	{
		if( autoDestruct && !m_isPlaying )
		{
			gameObject.SetActive(false);
		}
	}


	public void Play() 
	{
		Stop();

		m_isPlaying = true;
		// The object is activated before the coroutine starts, since Unity cannot start coroutines
		// on an inactive object; the preceding Stop cancels any pending start.
		gameObject.SetActive(true);		
		this.StartCoroutine(_DoPlay());
	}

	public void Stop() 
	{
		m_isPlaying = false;
		AudioSource.Stop();
		this.StopAllCoroutines();
	}

	IEnumerator _DoPlay()
	{
		yield return new WaitForEndOfFrame();
		AudioSource.Play();
	}
}
