/*
 * Keeps thirty wind arrows around a target boat. GetMessageTargetBoat spawns thirty within 40
 * units on x and z, then pseudoUpdate replaces the arrows that WindArrow removes from listOfArrow.
 * Disabling the component stops the refill.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WindArrowMain : MonoBehaviour
{
    GameObject targetBoat;
    public bool clearTargetForEditor;
    public bool RotateLeft5Degree;
    public bool RotateRight5Degree;
    public bool MoveFront;
    Object WindArrowPrefab;
    public float distMovingFront = 5f;
    public Color MyColor = Color.white;

    /// <summary>
    /// Shared with each WindArrow, which removes itself from this list before it is destroyed.
    /// </summary>
    public List<GameObject> listOfArrow = new List<GameObject>();

    IEnumerator pseudoUpdate()
    {
        while (enabled)
        {
            // Waits only at exactly thirty; below that, arrows are added within one frame until
            // the count is back at thirty.
            while (listOfArrow.Count == 30)
                yield return new WaitForEndOfFrame();
            WindArrowPrefab = Resources.Load("Prefabs/Tutorial/WindArrow");
            // Replacements appear 40 units ahead on z and at a random x within 40, so they drift
            // through the boat's area.
            GameObject BuildingNeeded = (GameObject)Instantiate(WindArrowPrefab, new Vector3(targetBoat.transform.position.x + Random.Range(-40f, 40f), 0.15f, targetBoat.transform.position.z + 40), Quaternion.Euler(new Vector3(90f, 0f, 0f)));
            BuildingNeeded.GetComponent<WindArrow>().GetMessageTargetBoat(targetBoat);
            BuildingNeeded.GetComponent<WindArrow>().SetMainScript(this);

            listOfArrow.Add(BuildingNeeded);
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public void GetMessageTargetBoat(GameObject targetBoat)
    {
        this.targetBoat = targetBoat;

        WindArrowPrefab = Resources.Load("Prefabs/Tutorial/WindArrow");
        for (int i = 0; i < 30; i++)
        {
            GameObject BuildingNeeded = (GameObject)Instantiate(WindArrowPrefab, new Vector3(targetBoat.transform.position.x + Random.Range(-40f, 40f), 0.15f, targetBoat.transform.position.z + Random.Range(-40f, 40f)), Quaternion.Euler(new Vector3(90f, 0f, 0f)));
            BuildingNeeded.GetComponent<WindArrow>().GetMessageTargetBoat(targetBoat);
            BuildingNeeded.GetComponent<WindArrow>().SetMainScript(this);

            listOfArrow.Add(BuildingNeeded);
        }
        // The refill starts only after the first thirty arrows exist.
        StartCoroutine(pseudoUpdate());
    }

}
