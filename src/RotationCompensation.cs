/*
 * Counter-rotates this RectTransform against a reference one, even in edit mode. Its z angle
 * becomes the reference's negated z plus m_angleOffset, flipped in sign when its own y scale is
 * negative; for example, reference z 30 with offset 10 gives -20.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class RotationCompensation : MonoBehaviour {
	[SerializeField] private RectTransform m_referenceRectTransform;
	[SerializeField, Range(-180f, 180f)] private float m_angleOffset;
	private RectTransform m_selfRectTransform;
	private Vector3 m_currentEuler;

	void Start () {
		m_selfRectTransform = GetComponent<RectTransform> ();
		m_currentEuler = m_selfRectTransform.localEulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
		if (m_referenceRectTransform == null) {
			return;
		}

		var euler = m_currentEuler;
		euler.z = Mathf.Sign (m_selfRectTransform.localScale.y) * (-m_referenceRectTransform.localEulerAngles.z + m_angleOffset);
		// Writes only when the angle changes, keeping the x and y angles captured in Start.
		if (m_currentEuler.z != euler.z) {
			m_selfRectTransform.localEulerAngles = m_currentEuler = euler;
		}
	}
}
