/*
 * Fades and hides a tutorial arrow mesh. Update first compares the display mode with
 * TutorialManager's current leg index and turns the renderer off when the arrow is outside its leg
 * range. Once GetMessageTargetBoat has handed in a target, Update sets the material alpha to the
 * smallest of three distance and angle scores and shows the mesh only while that minimum is
 * positive. OnValidate turns four inspector booleans into one-shot editor actions.
 */
using UnityEngine;

public class AlphaArrow : MonoBehaviour {

    GameObject targetBoat = null;

    public Color MyColor = Color.white;


    public float distMovingFront = 5;

    public bool clearTargetForEditor = false;
    public bool RotateLeft5Degree = false;
    public bool RotateRight5Degree = false;
    public bool MoveFront = false;

    public enum DisplayMode
    {
        ALWAYS,
        BEFORE,
        AFTER,
        BETWEEN,
        NEVER
    }
    public DisplayMode displayMode = DisplayMode.ALWAYS;
    public int displayBeforeTutoLegValue = 99;
    public int displayAfterTutoLegValue = 0;

    float firstValue; // with Always
    float secondValue; // with Between Engage
    float thirdValue; // angle of heading
    float[] tmp = new float[3];
    void Update()
    {


        if (displayMode == DisplayMode.NEVER)
        {
            GetComponent<MeshRenderer>().enabled = false;
            return;
        }
        else if (displayMode == DisplayMode.AFTER || displayMode == DisplayMode.BETWEEN)
        {
            // The arrow stays hidden while the leg index is still below displayAfterTutoLegValue;
            // BETWEEN applies both this lower bound and the upper bound checked next.
            if (displayAfterTutoLegValue > TutorialManager.Instance.TutoLegIndex)
            {
                GetComponent<MeshRenderer>().enabled = false;
                return;
            }
        }

        if (displayMode == DisplayMode.BEFORE || displayMode == DisplayMode.BETWEEN)
        {
            if (displayBeforeTutoLegValue < TutorialManager.Instance.TutoLegIndex)
            {
                GetComponent<MeshRenderer>().enabled = false;
                return;
            }
        }

        if (targetBoat)
        {
            // Worked example: a target 9 units away and 45 degrees off transform.right gives 1 -
            // 9/45 = 0.8, 9/10 = 0.9 and (90 - 45)/18 = 2.5, so alpha is 0.8. Beyond 45 units the
            // first score goes negative, and past 90 degrees the third does, either of which hides
            // the mesh.
            firstValue = 1 - Vector3.Distance(targetBoat.transform.position, transform.position) / 45; ;

            secondValue = (Vector3.Distance(targetBoat.transform.position, transform.position) / 10);

			thirdValue = (90 - Vector3.Angle(transform.right, targetBoat.transform.position - transform.position))/18;

			tmp[0] = firstValue;
            tmp[1] = secondValue;
            tmp[2] = thirdValue;

			GetComponent<MeshRenderer>().material.color = new Color(MyColor.r, MyColor.g, MyColor.b, Mathf.Min(tmp));
			GetComponent<MeshRenderer>().enabled = Mathf.Min(tmp) > 0;
        }
    }

    /// <summary>
    /// Each flag is cleared after its action runs, so ticking it in the inspector acts as a
    /// one-shot button; rotations turn about world up by 5 degrees, and MoveFront steps
    /// distMovingFront along negative transform.right.
    /// </summary>
    void OnValidate()
    {
        if (clearTargetForEditor)
        {
            targetBoat = null;
            GetComponent<MeshRenderer>().material.color = new Color(MyColor.r, MyColor.g, MyColor.b, 1);
            clearTargetForEditor = false;
        }

        if (RotateLeft5Degree)
        {
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles - Vector3.up * 5);
            RotateLeft5Degree = false;
        }
        if (RotateRight5Degree)
        {
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + Vector3.up * 5);
            RotateRight5Degree = false;
        }

        if (MoveFront)
        {
            transform.position -= transform.right * distMovingFront;
            MoveFront = false;
        }
    }

    public void GetMessageTargetBoat(GameObject targetBoat)
    {
        this.targetBoat = targetBoat;
    }
}
