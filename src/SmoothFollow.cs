using UnityEngine;
using AlvaRen.Common.Primitives;

public class SmoothFollow : MonoBehaviour
{

    [SerializeField]
    private Transform targetTransform;

    [SerializeField]
    private bool hardLock = false;

    [SerializeField]
    private Vector3 positionOffset = Vector3.zero;

    /// <summary>
    /// Curve describing speed according to distance
    /// X:distance,Y:Speed
    /// </summary>
    [Tooltip("X:distance,Y:Speed")]
    [SerializeField]
    private AnimationCurve speedDistanceCurve;

    /// <summary>
    /// Use Lerp in place of LerpTowards
    /// </summary>
    [SerializeField]
    private bool shouldUseLerp = false;

    private Transform currentTransform;
    private float currentSpeed;
    private Vector3 positionTargeted = Vector3.zero;
    private Vector3 upVector = Vector3.up;

    // use this for initialization
    void Start()
    {
        // Initialize to prevent bug
        if (targetTransform == null)
        {
            enabled = false;
            return;
        }

        currentTransform = transform;
        if (currentTransform.parent != null)
        {
            currentTransform.position = currentTransform.parent.position;
            // Detaching from the parent keeps the parent's movement from adding to the follow
            // motion. The start position is taken from the parent first.
            currentTransform.SetParent(null);
        }
    }

    public void Init(Transform newTarget)
    {
        enabled = true;
        targetTransform = newTarget;
        // upVector is also set in Init. Hard lock used without Init uses its default up vector, so
        // the offset height still applies.
        upVector = Vector3.up;
        this.Start();
    }
					
	// Update is called once per frame
	void LateUpdate ()
    {
        if (currentTransform && targetTransform)
        {
            // Follow speed comes from the curve using the current distance, so far targets can be
            // chased faster than near ones.
            currentSpeed = speedDistanceCurve.Evaluate(Vector3.Distance(currentTransform.position, targetTransform.position));
            if (hardLock)
            {
                currentTransform.position = targetTransform.position + (upVector * positionOffset.y);
            }
            else
            {

                positionTargeted = (shouldUseLerp) ? Vector3.Lerp(currentTransform.position, targetTransform.position, Time.deltaTime * currentSpeed) : Vector3.MoveTowards(currentTransform.position, targetTransform.position, Time.deltaTime * currentSpeed);

                // Keep the y height
                if (positionOffset.y > 0)
                {
                    positionTargeted.y = positionOffset.y;
                }

                currentTransform.position = positionTargeted;
            }
        }
	}
}
