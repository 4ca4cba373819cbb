/*
 * Slides an arrow sideways from its spawn position as a target boat comes near, further the closer
 * the boat gets; nothing moves until GetMessageOtherBoat supplies a boat.
 */
using UnityEngine;

public class MovingArrow : MonoBehaviour
{
    [SerializeField]
    private GameObject targetBoat;

    private Vector3 originalPos;

    [SerializeField]
    private TypeDirection direction;

    [SerializeField]
    private float distanceToTargetrefresh = 25;

    [SerializeField]
    private float distanceLateralrefresh = 10;

    private float firstValue;

    private void Start()
    {
        originalPos = transform.position;
    }

    private void Update()
    {
        if (targetBoat)
        {
            // With refresh distance 25 and the boat 10 away, 1 - 10/25 = 0.6, so the arrow sits 6
            // of 10 lateral units along its up axis, negated for LEFT; a refresh under 1 in
            // magnitude becomes 1, and Lerp clamps, so beyond 25 it stays home.
            firstValue = 1 - Vector3.Distance(targetBoat.transform.position, transform.position) / (Mathf.Abs(distanceToTargetrefresh) < 1 ? 1 : distanceToTargetrefresh);
            transform.position = Vector3.Lerp(originalPos, originalPos + (transform.up * distanceLateralrefresh * ((direction == TypeDirection.LEFT ? -1 : 1))), firstValue);

        }
    }

    public void GetMessageOtherBoat(GameObject targetBoat)
    {
        this.targetBoat = targetBoat;
    }

    private enum TypeDirection
    {
        LEFT,
        RIGHT
    }
}
