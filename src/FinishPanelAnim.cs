/*
 * Plays a one-time reveal the first time the object is enabled. Each panel fades in and slides in
 * from 100 units to the left with an elastic ease, one after another. Then, if the real bidon's
 * parent is active, a highlight steps through the fake bidon images with growing delays before the
 * real bidon is shown. OnDisable snaps everything to its final state, so an interrupted reveal
 * never leaves panels half-faded.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class FinishPanelAnim : MonoBehaviour {
	private bool hasDoneAnim;
	[SerializeField] private GameObject[] panels;
	[SerializeField] private Image[] fakeBidon;
	[SerializeField] private Image realBidon;

	private Vector2[] posOriginal;
	private Vector2[] posBefore;

	private bool hasBidon;
	
	private void OnEnable() {
		if(!hasDoneAnim) {
			posOriginal = new Vector2[panels.Length];
			posBefore = new Vector2[panels.Length];
			for(int i = 0; i < panels.Length; ++i) {
				posOriginal[i] = panels[i].GetComponent<RectTransform>().anchoredPosition;
				posBefore[i] = panels[i].GetComponent<RectTransform>().anchoredPosition + Vector2.left * 100.0f;
			}
			StartCoroutine(Anim());

			hasDoneAnim = true;
			// With at least one panel the coroutine yields before it reads this, so the value is
			// set by then.
			hasBidon = realBidon.transform.parent.gameObject.activeInHierarchy;
		}
	}

	private void OnDisable() {
		// In case the animation is not finished.
		if(hasDoneAnim) {
			for(int i = 0; i < panels.Length; ++i) {
				panels[i].GetComponent<CanvasGroup>().alpha = 1.0f;
				panels[i].GetComponent<RectTransform>().anchoredPosition = posOriginal[i];
			}
			if(hasBidon) {
				for(int i = 0; i < fakeBidon.Length; ++i) {
					fakeBidon[i].enabled = false;
				}
				realBidon.enabled = true;
			}
		}
	}

	private IEnumerator Anim() {
		for(int i = 0; i < fakeBidon.Length; ++i) {
			fakeBidon[i].enabled = false;
		}
		realBidon.enabled = false;

		float timer = 0.0f;

		for(int i = 0; i < panels.Length; ++i) {
			panels[i].GetComponent<CanvasGroup>().alpha = 0.0f;
		}
		
		for(int i = 0; i < panels.Length; ++i) {
			yield return new WaitForSeconds(0.1f);
			timer = 0.0f;
			Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Shiny);

			while(timer < 1.0f) {
				timer += Time.deltaTime;
				// Holding any key jumps the current panel to the end of its ease.
				if(Input.anyKey) {
					timer = 1.0f;
				}
				float ratio = Transitions.getTransition(Transitions.Type.easeOutElastic, timer);
				panels[i].GetComponent<CanvasGroup>().alpha = ratio;
				// LerpUnclamped lets the elastic overshoot carry the panel past its resting
				// position.
				panels[i].GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(posBefore[i], posOriginal[i], ratio);
				yield return null;
			}

			panels[i].GetComponent<CanvasGroup>().alpha = 1.0f;
			panels[i].GetComponent<RectTransform>().anchoredPosition = posOriginal[i];
		}
		if(hasBidon) {
			// The delay is multiplied by 1.25 before each wait, so the first wait is 0.05s and the
			// highlight slows down.
			timer = 0.04f;

			int i = 1;
			int turn = 0;

			// Starting at index 1, the highlight goes 2,3,0 and then two more full rounds, 11
			// steps in all, and ends on index 0. fakeBidon needs at least four images.
			while(turn < 3) {
				int lastI = i;
				i = (i+1)%4;
				if(i == 0) {
					turn++;
				}
				fakeBidon[lastI].enabled = false;
				fakeBidon[i].enabled = true;
				timer *= 1.25f; 
				Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Ping);
				yield return new WaitForSeconds(timer);
			}
			fakeBidon[i].enabled = false;
			realBidon.enabled = true;
			Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Ding);
		}
		yield return null;
	}
}
