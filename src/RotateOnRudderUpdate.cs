/*
 * Turns this object about one local axis in proportion to the rudder angle, relative to its
 * rotation at Start, either instantly or at a capped angular speed.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/RotateOnRudderUpdate")]
[DisallowMultipleComponent]
public class RotateOnRudderUpdate : MonoBehaviour {
    [SerializeField]
    bool isWheel = false;
    [SerializeField]
	float ratio = 1F;
    [SerializeField]
    float rotationSpeed = 50;
    public BoatUpdater.Axis rotationAxis = BoatUpdater.Axis.y;
    Vector3 rotationVector = Vector3.up;
    public float rotationValue;
    Quaternion originalRotation = Quaternion.identity;
    Transform rudderTransform;

	// Use this for initialization
	void Start () {
        rudderTransform = GetComponent<Transform>();
        originalRotation = rudderTransform.localRotation;
        // The axis is read only here, so changing rotationAxis later has no effect.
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

    public void OnRudderUpdate(float rudderAngle)
	{
        // With ratio 3, a rudder angle of 10 gives 30 degrees, and isWheel negates it to -30.
        rotationValue = rudderAngle * ratio;
        if (isWheel)
        {
            rotationValue *= -1;
        }
		Quaternion wantedRotation = Quaternion.identity;

		wantedRotation = originalRotation * Quaternion.Euler (rotationValue * rotationVector);
        // RotateTowards moves at most rotationSpeed degrees per second, 50 by default. A speed of
        // 0 snaps to the target.
        if (rotationSpeed != 0f)
        {
            rudderTransform.localRotation = Quaternion.RotateTowards(rudderTransform.localRotation, wantedRotation, Time.deltaTime * rotationSpeed);
        } else
        {
            rudderTransform.localRotation = wantedRotation;
        }
	}
}
