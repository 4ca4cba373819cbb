/*
 * Previews sail motion for a test true wind angle set in the Inspector. Update derives a signed
 * size and a yaw, sets targetTransform to that rotation at once and eases this object toward it.
 */
using UnityEngine;

public class TestSail : MonoBehaviour
{

	[Header("Test data")]
	[Range(-180, 180)]
	public float testTwa;
	public bool testIsSpi;
	public float testSize;
	public float testY;

	[Header("Sail config")]
	[SerializeField]
	private float rotationAngleMax = 20;

	[SerializeField]
	private float maxTwaAngleForRotation = 150;

	private Quaternion originalLocalRotation;

	public Transform targetTransform;


	// Use this for initialization
	void Start () {
		originalLocalRotation = transform.rotation;
		testTwa = 0;
	}

	// Update is called once per frame
	void Update () {
		// Update size
		float twa = testTwa;
		// Example: twa -50 gives 0.5, then -0.5; twa 20 is raised to 0.3.
		float size = Mathf.Abs(twa) / 100;
		size = Mathf.Max (size, 0.3f);
		size = Mathf.Min (size, 1);
		size *= Mathf.Sign (twa);
		testSize = size;

		// Update y rotation
		float twaRatio = Mathf.Min(1f, Mathf.Abs(twa) / maxTwaAngleForRotation);
		// With the defaults, twa 75 gives ratio 0.5 and testY 10 degrees; any twa of 150 or more
		// gives the full 20.
		testY = Mathf.Lerp(0f, rotationAngleMax, twaRatio) * Mathf.Sign(twa);
		Quaternion targetRot = originalLocalRotation*Quaternion.Euler(testY*Vector3.up);
		targetTransform.rotation = targetRot;
		float angle = Quaternion.Angle (originalLocalRotation, targetRot);
		Debug.Log ("Angle difference: " + angle);
		if (angle > 0) {
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRot,Time.deltaTime * 1f);


		}

	}
}
