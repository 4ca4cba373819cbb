/*
 * Turns this object on wind updates in one of two modes. It either follows the true wind direction
 * in world space from its first world rotation, or turns locally by an angle derived from the true
 * wind angle. Initialisation runs lazily and once, so calls that arrive before Start, or in edit
 * mode, still capture the starting rotations first.
 */
using UnityEngine;

[AddComponentMenu("BoatAnimation/RotateOnWindUpdate")]
[DisallowMultipleComponent]
[ExecuteInEditMode]
public class RotateOnWindUpdate : MonoBehaviour {
    public float maxTwaAngleForRotation = 150f;
    public float minAxisAngleRotation = 15f;
    public float maxAxisAngleRotation = 40f;
    public float rotationSpeed = 50f;
    public float deadAngle = 45f;
    public BoatUpdater.Axis rotationAxis = BoatUpdater.Axis.y;
    Vector3 rotationVector = Vector3.up;

    [Header("When trimmed")]
    public float maxTrimmedAxisAngleRotation = 75f;
    [Tooltip("Independant from boat")]
    public bool useTrueWindDirection;

    public AnimationCurve rotationCurve;

	Transform axisTransform;
    
	Quaternion originalRotation;
    Quaternion originalWorldRotation;

    public float rotationValue;

    /// <summary>
    /// Set by _Init so the starting rotations are captured only once. Later calls then cannot
    /// replace them with an already rotated pose.
    /// </summary>
    bool m_isInit;

	// Use this for initialization
	void Start () {
        _Init();
	}

    public void OnWindUpdate(float twa, bool trimmed = true, float twd = 0f)
    {
        _Init();
        // BoatUpdater also wires handlers on inactive objects, so those are skipped here.
        if (gameObject.activeInHierarchy)
        {
            if (useTrueWindDirection)
            {
                // twd is used as-is as degrees about the axis, applied in world space, so the
                // heading does not follow the boat's own turning.
                rotationValue = twd;
                Quaternion wantedRotation = Quaternion.identity;
                wantedRotation = originalWorldRotation * Quaternion.Euler(rotationValue * rotationVector);
                axisTransform.rotation =
                    ((rotationSpeed != 0f) ? Quaternion.RotateTowards(axisTransform.rotation, wantedRotation, Time.deltaTime * rotationSpeed) : wantedRotation);
            }
            else
            {
                rotationValue = CalculateAngle(twa, trimmed);
                Quaternion wantedRotation = Quaternion.identity;
                wantedRotation = originalRotation * Quaternion.Euler(rotationValue * rotationVector);
                if (rotationSpeed != 0f)
                {
                    axisTransform.localRotation = Quaternion.RotateTowards(axisTransform.localRotation, wantedRotation, Time.deltaTime * rotationSpeed);
                }
                else
                {
                    axisTransform.localRotation = wantedRotation;
                }
            }
        }
    }

    private void _Init()
    {
        if (m_isInit)
        {
            return;
        }
        axisTransform = GetComponent<Transform>();
        originalRotation = axisTransform.localRotation;
        originalWorldRotation = axisTransform.rotation;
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
        m_isInit = true;
    }

    float CalculateAngle(float twa, bool trimmed = true)
    {
        if (trimmed)
        {
            // Trimmed: |twa| is capped at maxTrimmedAxisAngleRotation and keeps its sign. With the
            // cap at 75, twa -100 gives -75 and 30 stays 30.
            return Mathf.Min(Mathf.Abs(twa), maxTrimmedAxisAngleRotation) * Mathf.Sign(twa);
        }
        float ratio = 0f;
        // Untrimmed: inside deadAngle the ratio stays 0, and beyond it rises linearly to 1 at
        // maxTwaAngleForRotation. With 45 and 150, twa 97.5 gives (97.5 - 45) / 105 = 0.5, so the
        // angle is 27.5.
        if (Mathf.Abs(twa) > deadAngle)
        {
            ratio = Mathf.Min(1f, (Mathf.Abs(twa) - deadAngle) / (maxTwaAngleForRotation - deadAngle));
        }
        // Mathf.Sign returns 1 for 0, so twa 0 yields +minAxisAngleRotation.
        return Mathf.Lerp(minAxisAngleRotation, maxAxisAngleRotation, ratio) * Mathf.Sign(twa);
    }

    void CalculateCurves()
    {
        string result = string.Empty;
        // Samples the trimmed mapping at every whole degree from -180 to 180 into rotationCurve
        // and logs the pairs as semicolon-separated lines.
        for (int as_int = -180; as_int <= 180; as_int++)
        {
            float angle = CalculateAngle(as_int, true);
            rotationCurve.AddKey((float)as_int, angle);
            result += as_int + ";" + angle + "\n";
        }

        Debug.LogWarning(result);
    }

    // Update is called once per frame
    void Update () {
	}

}
