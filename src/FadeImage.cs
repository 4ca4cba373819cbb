/*
 * Fades the required Image from the alpha it had at Awake toward a set target whenever StartFade
 * is called, and snaps the Image to transparent on OnEnable. StartFade ignores any call made
 * before fade time plus delay has passed since the last accepted call.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FadeImage : MonoBehaviour {
	[SerializeField]
	private float targetAlpha;
	[SerializeField]
	private float fadeDuration = 1.0f;
	[SerializeField]
	private float delayAfterFade = 1.0f;

	private Image currentImage;

	private float lastFade;

	private float originalAlpha = -1.0f;

	void Awake() {
		if (currentImage == null) {
			currentImage = GetComponent<Image>();
			originalAlpha = currentImage.color.a;
		}
	}

	void OnEnable() {
		if (currentImage != null) {
			currentImage.CrossFadeAlpha(0.0f, 0.0f, false);
		}
	}

	public void StartFade() {
		// With the default 1 s fade and 1 s delay, a call within 2 s of the last accepted one does
		// nothing.
		if (currentImage != null && lastFade < (Time.time - (fadeDuration + delayAfterFade))) {
			lastFade = Time.time;

			//set it to what it originally was first real quick so we don't stay transparent
			currentImage.CrossFadeAlpha(originalAlpha, 0.0f, false);
			currentImage.CrossFadeAlpha(targetAlpha, fadeDuration, true);
		}
	}
}
