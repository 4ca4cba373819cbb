/*
 * Keeps a scene list of hidden-door objects and turns one into a two-point line; the enabled
 * instance is published through the static Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class HiddenDoorTuto : MonoBehaviour
{
    public static HiddenDoorTuto Instance { get; private set; }

    [SerializeField] private List<GameObject> listOfHiddenDoor;

    /// <summary>
    /// Points lie along the door's right axis at ±half of bassinSize·√2, e.g. size 10 gives ±7.07;
    /// an index at or past the count returns null.
    /// </summary>
    public List<Vector3> GetHiddenDoor(int value, float bassinSize)
    {
        bassinSize = bassinSize * Mathf.Sqrt(2f);

        if (value < listOfHiddenDoor.Count)
            return new List<Vector3>()
            {
                (listOfHiddenDoor[value].transform.position + listOfHiddenDoor[value].transform.right * (bassinSize/2)),
                (listOfHiddenDoor[value].transform.position + listOfHiddenDoor[value].transform.right * -(bassinSize / 2))
            };
        else
            return null;
    }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        Instance = null;
    }
}
