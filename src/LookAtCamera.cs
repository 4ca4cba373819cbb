/*
 * Turns this object every frame to face the main camera.
 */
using UnityEngine;
public class LookAtCamera : MonoBehaviour
{
   private Transform currentTransform;

	void Start()
    {
        currentTransform = transform;
    }

	void Update()
	{
		currentTransform.LookAt(Camera.main.transform);
    }
}
