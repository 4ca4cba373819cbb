/*
 * Drifts one wind arrow toward negative z at 9 units per second near a target boat and fades it by
 * distance. Once the arrow is more than 60 units away, it is removed from its WindArrowMain list
 * and destroyed.
 */
using UnityEngine;

public class WindArrow : MonoBehaviour
{

    GameObject targetBoat;
    public bool clearTargetForEditor;
    public bool RotateLeft5Degree;
    public bool RotateRight5Degree;
    public bool MoveFront;
    float firstValue;
    float secondValue;
    float thirdValue;
    WindArrowMain MainArrowScript;
    public float distMovingFront = 5f;
    public Color MyColor = Color.white;
    float[] tmp = new float[2];


    void Update()
    {
        if (targetBoat)
        {
            // Alpha is min(1 - d/45, d/10): d = 5 gives 0.5, d = 30 gives 0.33, and at 45 or more
            // it is zero or below.
            firstValue = 1f - (Vector3.Distance(targetBoat.transform.position, this.transform.position) / 45f);
            secondValue = Vector3.Distance(targetBoat.transform.position, this.transform.position) / 10f;
            tmp[0] = firstValue;
            tmp[1] = secondValue;
            GetComponent<MeshRenderer>().material.color = new Color(MyColor.r, MyColor.g, MyColor.b, Mathf.Min(tmp));
            // The arrow is hidden when alpha is not positive, so it shows only at distances
            // between 0 and 45.
            GetComponent<MeshRenderer>().enabled = Mathf.Min(tmp) > 0f;

            this.transform.position -= Vector3.forward * 9f * Time.deltaTime;
            if (Vector3.Distance(targetBoat.transform.position, this.transform.position) > 60f)
            {
                if (MainArrowScript != null)
                    MainArrowScript.listOfArrow.Remove(this.gameObject);
                Destroy(this.gameObject);
            }
        }
    }

    public void SetMainScript(WindArrowMain value)
    {
        MainArrowScript = value;
    }

    public void GetMessageTargetBoat(GameObject targetBoat)
    {
        this.targetBoat = targetBoat;
        GetComponent<MeshRenderer>().enabled = false;
    }
}
