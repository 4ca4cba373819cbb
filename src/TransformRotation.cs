using UnityEngine;

public class TransformRotation : MonoBehaviour
{
	[SerializeField] private Vector3 rotation = Vector3.zero;
	// Update is called once per frame

	void Update ()
	{
		// Scaling by frame time turns rotation into degrees per second, independent of frame rate.
		transform.Rotate (rotation * Time.deltaTime);
	}
}
