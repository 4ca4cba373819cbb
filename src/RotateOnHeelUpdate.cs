/*
 * Rolls this object about one local axis by a scaled heel angle, averaged over the last twelve
 * heel updates and applied relative to its starting rotation, optionally at a limited angular
 * speed. The averaged value stays public so HeightOnHeelUpdate can read it.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/RotateOnHeelUpdate")]
[DisallowMultipleComponent]
public class RotateOnHeelUpdate : MonoBehaviour {
    [SerializeField]
	float rotationSpeed;
    [SerializeField]
	float rotationRatio = 1F;
    [SerializeField]
    BoatUpdater.Axis        rotationAxis;

    Vector3 rotationVector = Vector3.right;
    Quaternion originalRotation;
	Transform axisTransform;
    public float smoothedHeel = 0f;
    /// <summary>
    /// Ring buffer of the latest scaled heel values. It starts as zeros, so early averages are
    /// pulled toward zero.
    /// </summary>
    const int dampingValuesSize = 12;
    int currentDampingIdx;
    float[] dampingValues;

	// Use this for initialization
	void Start () {
        axisTransform = transform;
        originalRotation = axisTransform.localRotation;
        dampingValues = new float[dampingValuesSize];

        switch (rotationAxis)
        {
            case BoatUpdater.Axis.x:
                rotationVector = Vector3.right;
                break;
            case BoatUpdater.Axis.y:
                rotationVector = Vector3.up;
                break;
            case BoatUpdater.Axis.z:
                rotationVector = Vector3.forward;
                break;
        }
	}

    public void OnHeelUpdate(float newHeel, bool flying = false)
	{
        // Flying cuts the heel to a quarter before it enters the average.
        smoothedHeel = newHeel * rotationRatio * (flying ? 0.25f : 1f);

		dampingValues [currentDampingIdx++] = smoothedHeel;
		if (currentDampingIdx > dampingValuesSize - 1)
			currentDampingIdx = 0;

		float sum = 0f;
		for (int i = 0; i < dampingValuesSize; i++)
		{
			sum += dampingValues[i];
		}

		// For example, from an empty buffer, one heel of 24 with ratio 1 averages to 24 / 12 = 2.
		// Twelve equal updates reach the full 24.
		smoothedHeel = sum / (float) dampingValuesSize;

		Quaternion wantedRotation = originalRotation * Quaternion.Euler (smoothedHeel * rotationVector);
        // rotationSpeed is in degrees per second, and 0 applies the target at once.
        axisTransform.localRotation = ((rotationSpeed != 0f) ? Quaternion.RotateTowards(axisTransform.localRotation, wantedRotation, Time.deltaTime * rotationSpeed) : wantedRotation);
	}
}
