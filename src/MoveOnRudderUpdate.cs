/*
 * Each frame, places this object halfway between two linked transforms and points its forward axis
 * from the left link toward the right one. Update drives this, not BoatUpdater.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/MoveOnRudderUpdate")]
[DisallowMultipleComponent]
public class MoveOnRudderUpdate : MonoBehaviour {
    [SerializeField]
    Transform leftRudderLink;
    [SerializeField]
    Transform rightRudderLink;

    Transform mainTransform;

    Vector3 targetVector;
    Vector3 targetPosition;

	// Use this for initialization
	void Start () {
        mainTransform = GetComponent<Transform>();
	}
	
	// Update is called once per frame
	public void Update() {
        targetVector = rightRudderLink.position - leftRudderLink.position;
        // Left at (0,0,0) and right at (2,0,0) give a position of (1,0,0) facing +x.
        targetPosition = leftRudderLink.position + targetVector / 2;
        mainTransform.position = targetPosition;
        mainTransform.forward = targetVector;
	}
}
