/*
 * Slides a board along one local axis to a raised or lowered offset from its starting position.
 * The offset is chosen from the sign of the true wind angle and the side the board is on.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/LiftBoardOnTackUpdate")]
public class LiftBoardOnTackUpdate : MonoBehaviour
{
    public enum Tack {
        PORT,
        STARBOARD
    };

    [SerializeField]
    float liftMin;
    [SerializeField]
    float liftMax = 1f;
    [SerializeField]
    float liftSpeed = 1f;
    [SerializeField]
    Tack side = Tack.STARBOARD;
    public BoatUpdater.Axis liftAxis = BoatUpdater.Axis.y;
    Vector3 liftVector = Vector3.up;

    Transform boardTransform;
    Vector3 originalLift;

    void Start()
    {
        boardTransform = GetComponent<Transform>();
        originalLift = boardTransform.localPosition;

        switch (liftAxis)
        {
            case BoatUpdater.Axis.x:
                liftVector = Vector3.right;
                break;
            case BoatUpdater.Axis.y:
                liftVector = Vector3.up;
                break;
            case BoatUpdater.Axis.z:
                liftVector = Vector3.forward;
                break;
        }
    }

    public void OnBoardsUpdate(float twa)
    {
        float newLiftValue = 0f;
        // A port board takes liftMin when twa is positive and liftMax otherwise, and a starboard
        // board takes the opposite, so a port/starboard pair always differs. A twa of exactly 0
        // counts as non-positive.
        if (twa > 0f && side == Tack.PORT)
        {
            newLiftValue = liftMin;
        } else if (twa > 0f)
        {
            newLiftValue = liftMax;
        } else if (side == Tack.PORT)
        {
            newLiftValue = liftMax;
        } else
        {
            newLiftValue = liftMin;
        }

        // The offset is added to the position captured in Start. For example, liftMax 1 on the y
        // axis from (0, 2, 0) targets (0, 3, 0).
        Vector3 newLift = newLiftValue * liftVector + originalLift;

        // Lerp with t = deltaTime * liftSpeed closes that fraction of the remaining gap on each
        // call, with t clamped at 1. A speed of 0 snaps straight to the target.
        if (liftSpeed != 0f)
        {
            boardTransform.localPosition = Vector3.Lerp(boardTransform.localPosition, newLift, Time.deltaTime * liftSpeed);
        } else
        {
            boardTransform.localPosition = newLift;
        }
    }
}
