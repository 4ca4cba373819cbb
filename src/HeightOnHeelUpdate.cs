/*
 * Raises or lowers this object's local y with the absolute heel angle. It moves at a capped speed
 * toward a height between two limits, plus an extra offset while flying.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/HeightOnHeelUpdate")]
[DisallowMultipleComponent]
public class HeightOnHeelUpdate : MonoBehaviour {
    [SerializeField]
    float heightMin;
    [SerializeField]
    float heightMax = .8f;
    [SerializeField]
    float flyingHeight;
    [SerializeField]
	float heightMaxHeelAngle = 15F;
    [SerializeField]
	float heightSpeed = 15F;

    Transform heightTransform;
    RotateOnHeelUpdate rotateOnHeel;

    public float wantedHeight = 0F;

	// Use this for initialization
	void Start() {
        heightTransform = GetComponent<Transform>();
        rotateOnHeel = GetComponent<RotateOnHeelUpdate>();
	}

    public void OnHeelUpdate(float heel, bool flying = false)
    {
        // When a RotateOnHeelUpdate is on the same object, its smoothed heel replaces the raw
        // value. BoatUpdater adds that handler after this one, so the value read here is from the
        // previous heel update.
        if (rotateOnHeel != null)
        {
            heel = rotateOnHeel.smoothedHeel;
        }
        if (heel < 0F)
        {
            heel = -heel;
        }

        // Mathf.Lerp clamps the ratio to 0..1. With heightMin 0, heightMax 0.8 and an angle of 15,
        // a heel of -7.5 gives 0.4, and any heel past 15 gives 0.8.
        float heelRatio = heel / heightMaxHeelAngle;

        wantedHeight = Mathf.Lerp(heightMin, heightMax, heelRatio) + (flying ? flyingHeight : 0f);
        float newHeight = Mathf.MoveTowards(heightTransform.localPosition.y, wantedHeight, heightSpeed *Time.deltaTime);
        heightTransform.localPosition = new Vector3(heightTransform.localPosition.x, newHeight, heightTransform.localPosition.z);
    }
}
