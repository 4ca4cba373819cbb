using UnityEngine;

/// <summary>
/// Spins about the world Y axis at 100 degrees per second.
/// </summary>
public class Rotate : MonoBehaviour
{
    Vector3 angle;

	// Use this for initialization
	void Start ()
    {
        angle = transform.eulerAngles;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Scaled by frame time, so the spin speed does not depend on frame rate.
        angle.y += Time.deltaTime * 100;
        transform.eulerAngles = angle;
	}
}
