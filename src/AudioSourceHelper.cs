/*
 * Base class giving subclasses lazy, cached access to the AudioSource on the same GameObject;
 * RequireComponent makes Unity add one along with the component.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public abstract class AudioSourceHelper : MonoBehaviour {

	
	/************************************************************************************/
	/*----------------------------------- PROPERTIES -----------------------------------*/
	/************************************************************************************/
	/// <summary>
	/// Audio source object
	/// </summary>
    private AudioSource audioSource;

	/// <summary>
	/// Accessor
	/// </summary>
	protected AudioSource AudioSource
	{
		get
		{
			// The component is fetched on first access and reused afterwards.
			if (audioSource == null)
			{
				audioSource = GetComponent<AudioSource>();
			}

			return audioSource;
		}
	}
	

	protected AudioSourceHelper() { }

	
}
