/*
 * Each frame, picks random values for an Image's alpha and for the object's x/y scale within the
 * set ranges, so the object flickers.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlitteringAnimation : MonoBehaviour {
	public bool alpha;
	public Vector2 alphaFromTo;
	public bool scale;
	public Vector4 scaleFromTo;

	private Image image;
	
	private void Start() {
		image = GetComponent<Image>();
	}
	void Update () {
		if(alpha && image) {
			float ratio = Random.value;
			Color color = image.color;
			color.a = Mathf.Lerp(alphaFromTo.x, alphaFromTo.y, ratio);
			image.color = color;
		}
		if(scale) {
			float ratio = Random.value;
			// One random ratio drives both axes: x lerps from scaleFromTo.x to y, and y lerps from
			// z to w. The z scale is kept.
			transform.localScale = 
				new Vector3(
				Mathf.Lerp(scaleFromTo.x, scaleFromTo.y, ratio),
				Mathf.Lerp(scaleFromTo.z, scaleFromTo.w, ratio),
				transform.localScale.z);
		}
	}
}
