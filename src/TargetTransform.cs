/*
 * Draws this object's local axes as debug rays, blue forward, green up and red right. At Start the
 * rays have the full rayLength and last 500 seconds; after that, each frame draws half-length rays
 * that last one frame.
 */
using UnityEngine;

public class TargetTransform : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Debug.DrawRay (transform.position, transform.forward * rayLength, Color.blue, 500);
		Debug.DrawRay (transform.position, transform.up * rayLength, Color.green, 500);
		Debug.DrawRay (transform.position, transform.right * rayLength, Color.red, 500);
	}
	
	// Update is called once per frame
	void Update () {
		Debug.DrawRay (transform.position, transform.forward * rayLength/2, Color.blue);
		Debug.DrawRay (transform.position, transform.up * rayLength/2, Color.green);
		Debug.DrawRay (transform.position, transform.right * rayLength/2, Color.red);
	}

	public float rayLength=20;
}
